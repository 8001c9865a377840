namespace LorviVio.ServiceClient.LicenseProxy {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void SendPlayerLicenseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
