/*
 * Decides whether the player is licensed by combining the base license check with the "Registered"
 * and "email" values in a registry key. ValidateLicense runs the base check first. If that fails
 * but the key says registered, it requests a license from the license service, saves the returned
 * XML to the license directory and reloads it. If the base check passes and no email is stored, it
 * marks the key as registered. CheckLicense calls ValidateLicense and then shows an expiry notice,
 * starts registration, or offers a reregister dialog.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

using LorviVio.Common;
using LorviVio.ServiceClient;
using LorviVio.Licensing;

namespace LorviVio.Player
{
    class PlayerLicenseMgr : LicenseManager
    {
        /// <summary>
        /// Supplied by the caller; it is read for "Registered" and "email", and written when a
        /// valid license is found without a stored email.
        /// </summary>
        RegistryKey playerKey;

        public PlayerLicenseMgr(
                RegistryKey playerKey,
                IDistributed app
            ):base(app)
        {
            this.playerKey = playerKey;
        }
        public override bool CheckLicense(bool prompt) 
        {
            bool regValid = ValidateLicense();
            
            // This is read after ValidateLicense, which may just have set "Registered" to "True",
            // so a first successful validation counts as registered here.
            bool doReg = (playerKey.GetValue("Registered") != null && playerKey.GetValue("Registered").ToString().ToLower() == "true");

            // Expiry is tested first, so an expired license only gets the message and never
            // reaches registration; license can be null when nothing was loaded or fetched.
            if(license!=null && license.ErrorCode == ClientLicense.ErrorCodes.Expired )
            {
                System.Windows.Forms.MessageBox.Show(
                    (System.Windows.Forms.IWin32Window) application.TopForm,
                    "Your license has expired. Please contact "+application.SupportEmail+" for more information."
                );
            }
            else if(!regValid && !doReg)
            {
                // The prompt flag only controls the message; Register is called either way.
                if(prompt)
                {
                    System.Windows.Forms.MessageBox.Show(
                        (System.Windows.Forms.IWin32Window) application.TopForm,
                        "The LorviVio Player must be registered in order for you to access your TCOnow! software.",
                        "Please Register", System.Windows.Forms.MessageBoxButtons.OK
                    );
                }
                
                ((ILicensed)application).Register();
            }
            else if(!regValid)
            {
                if(doReg)
                {
                    // Because result starts as Cancel, without prompt the dialog is never shown
                    // and Register is not called.
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                    ReregisterDlg dlg = new ReregisterDlg(license, application as Player);
                    if(prompt)
                    {
                        result = dlg.ShowDialog(
                            (System.Windows.Forms.IWin32Window) application.TopForm
                        );                    
                    }
                    if(result == System.Windows.Forms.DialogResult.OK)
                    {
                        ((ILicensed)application).Register();
                    }
                }
            }
            // Returns the validation result, so the caller still gets false even when Register was
            // started above.
            return regValid;
        }

        public override bool ValidateLicense()
        {
            bool c = base.ValidateLicense();

            bool doReg = 
                (playerKey.GetValue("Registered") != null && 
                 playerKey.GetValue("Registered").ToString().ToLower() 
                    == "true");

            // The service is contacted only when the base check failed and the key records a
            // registration.
            if(c == false && doReg != false)
            {
                string email = playerKey.GetValue("email")==null ? null : playerKey.GetValue("email").ToString();

                string moduleLicenseTxt = null;
                
                if(email == null)
                {
                    try
                    {
                        // Any exception leaves moduleLicenseTxt null, so nothing is saved and
                        // license keeps whatever the base check left.
                        moduleLicenseTxt = ServiceClient.ServiceClient.LicenseSvc( 
                            10000, 
                            application.Proxy.Proxy
                        ).GetPlayerLicenseForSystem(SystemIdentification.Id);
                    }
                    catch
                    {
                        //ignore
                    }
                }
                else
                {
                    try
                    {
                        moduleLicenseTxt = ServiceClient.ServiceClient.LicenseSvc(
                            10000, 
                            application.Proxy.Proxy
                        ).GetModuleLicense(email, 
                            SystemIdentification.Id, 
                            PlayerId.Id.ToString()
                        );
                    }
                    catch
                    {
                    }
                }

                // A null or empty reply skips saving and reloading.
                if(moduleLicenseTxt != null && moduleLicenseTxt != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Malformed XML throws here; this call is not inside a try block.
                    xmlDoc.LoadXml(moduleLicenseTxt);
                    // The file name is the short name plus ".license.xml", e.g. "Player" gives
                    // "Player.license.xml".
                    xmlDoc.Save(
                        Path.Combine(
                            ((ILicensed)application).LicenseDirectory, 
                            ((ILicensed)application).ShortName + ".license.xml"
                        )
                    );
                    // Reloading updates license, so the fetched license decides the return value
                    // below.
                    license = ClientLicense.Load((ILicensed)application);
                }
            }
            else if(c && playerKey.GetValue("email") == null)
            {
                // Stored as "True"; the lowercase comparison above still matches it.
                playerKey.SetValue("Registered", "True");                    
                playerKey.SetValue("email", license.Email);
            }
            // Uses the license field rather than c, so a freshly fetched license can turn a failed
            // base check into success.
            return license != null && license.Valid;
        }
    }
}
