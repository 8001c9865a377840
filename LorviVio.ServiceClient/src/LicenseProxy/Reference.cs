//------------------------------------------------------------------------------
// The client proxy of the PlayerLicense web service, in the form the web-service proxy
// generator gives it. The service address is the appSettings value "PlayerLicenseServiceUrl"
// of the program's configuration file (ServiceUrls).
//------------------------------------------------------------------------------

namespace LorviVio.ServiceClient.LicenseProxy {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PlayerLicenseSoap", Namespace="urn:LorviVio:PlayerLicense")]
    public partial class PlayerLicenseProxy : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public PlayerLicenseProxy() : this(ServiceUrls.PlayerLicense) {
        }
        
        private PlayerLicenseProxy(string urlSetting) {
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:LorviVio:PlayerLicense/DoesUserHaveLicense", RequestNamespace="urn:LorviVio:PlayerLicense", ResponseNamespace="urn:LorviVio:PlayerLicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool DoesUserHaveLicense(string softwareId, string email) {
            object[] results = this.Invoke("DoesUserHaveLicense", new object[] {
                        softwareId,
                        email});
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:LorviVio:PlayerLicense/GetModuleLicense", RequestNamespace="urn:LorviVio:PlayerLicense", ResponseNamespace="urn:LorviVio:PlayerLicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetModuleLicense(string email, string systemId, string softwareId) {
            object[] results = this.Invoke("GetModuleLicense", new object[] {
                        email,
                        systemId,
                        softwareId});
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:LorviVio:PlayerLicense/GetPlayerLicenseForSystem", RequestNamespace="urn:LorviVio:PlayerLicense", ResponseNamespace="urn:LorviVio:PlayerLicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetPlayerLicenseForSystem(string systemId) {
            object[] results = this.Invoke("GetPlayerLicenseForSystem", new object[] {
                        systemId});
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:LorviVio:PlayerLicense/SendModuleLicense", RequestNamespace="urn:LorviVio:PlayerLicense", ResponseNamespace="urn:LorviVio:PlayerLicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendModuleLicense(string email, string systemId, string softwareId, string drive, string directory) {
            this.Invoke("SendModuleLicense", new object[] {
                        email,
                        systemId,
                        softwareId,
                        drive,
                        directory});
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ContactCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ContactCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DoesUserHaveLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DoesUserHaveLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetModuleLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetModuleLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetPlayerLicenseForSystemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetPlayerLicenseForSystemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
