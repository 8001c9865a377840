using System;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LorviVio.Licensing
{
    /// <summary>
    /// The fixed Guid is the COM class id, so COM clients registered against it depend on it
    /// staying unchanged.
    /// </summary>
    [Guid("CF8B7B69-4057-463f-83E3-69EAA007EB29")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class SignatureAuthority
    {
        internal const int ProviderType = 1;
        internal const string ProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";
        private RSACryptoServiceProvider rsa;
        private bool keySet;
        
        /// <summary>
        /// Runs once per application domain before first use. Writing under HKEY_LOCAL_MACHINE
        /// needs administrative rights, and every failure is swallowed so that the type still
        /// loads.
        /// </summary>
        static SignatureAuthority()
        {
            // Register the SHA-1 OID information used by the RSA crypto provider.
            try
            {
                // CreateSubKey opens the key if it already exists, so each run rewrites the same
                // two values.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography\OID\Encoding Type 0\CryptDllFindOIDInfo\1.3.14.3.2.26!0");

                if (key != null)
                {
                    key.SetValue("Name", "1.3.14.3.2.26");
                    key.SetValue("Algid", 0x8004);
                }

                key.Close();
            }
            catch { }
        }

        /// <summary>
        /// Initializes the RSA provider using the machine key store.
        /// </summary>
        public SignatureAuthority()
        {
            try
            {
                CspParameters csp = new CspParameters(ProviderType, ProviderName);

                // The key container lives in the machine store rather than a user profile, so it
                // also works where no profile is loaded.
                csp.Flags = CspProviderFlags.UseMachineKeyStore;
                rsa = new RSACryptoServiceProvider(csp);
            }
            catch (Exception ex)
            {
                throw new Exception("SignatureAuthority cannot be initialized: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Initializes the class and insert the specified RSA
        /// key pair into the key container.
        /// </summary>
        public SignatureAuthority(string keyPair) : this()
        {
            SetKeyPair(keyPair);
        }

        /// <summary>
        /// Sets the key pair once for this instance.
        /// </summary>
        public void SetKeyPair(string rsaKeyInXmlFormat)
        {
            // Later calls are ignored, even with a different key. A failed import leaves keySet
            // false, so the import can be tried again.
            if (!keySet)
            {
                try
                {
                    rsa.FromXmlString(rsaKeyInXmlFormat);
                    keySet = true;
                }
                catch (Exception ex)
                {
                    throw new Exception("SignatureAuthority initialization key is corrupt or invalid: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Verifies the signature of the specified xml element
        /// against the key of this instance.
        /// </summary>
        public bool VerifyXml(XmlElement xml)
        {
            // The signature is checked against this instance's key, not against the key embedded
            // in the signature's KeyInfo.
            SignedXml signedXml = new SignedXml();
            signedXml.LoadXml(xml);
            bool retVal = signedXml.CheckSignature(rsa);
            return retVal;
        }

        /// <summary>
        /// Encrypts string data using the public key assigned to this
        /// instance of the signature authority, returns a Base64
        /// encoded string.
        /// </summary>
        public string Encrypt(string data)
        {
            byte[] clearData = System.Text.Encoding.UTF8.GetBytes(data);
            // Passing false selects PKCS#1 v1.5 padding, which limits input to the key size minus
            // 11 bytes, e.g. 117 bytes for a 1024-bit key. Decrypt must use the same padding.
            byte[] encryptedBytes = rsa.Encrypt(clearData, false);

            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Encrypts binary data using the public key assigned to this
        /// instance of the signature authority, returns a Base64
        /// encoded string.
        /// </summary>
        public string Encrypt(byte[] data)
        {
            byte[] encryptedBytes = rsa.Encrypt(data, false);

            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Decrypts a Base64 encoded string, returns an array
        /// of bytes.
        /// </summary>
        public byte[] Decrypt(string b64data)
        {
            byte[] encryptedBytes = Convert.FromBase64String(b64data);
            byte[] clearBytes = rsa.Decrypt(encryptedBytes, false);

            return clearBytes;
        }

        /// <summary>
        /// Hash the specified value with the SHA-256 algorithm.
        /// </summary>
        internal byte[] Hash(string value)
        {
            byte[] hash;
            // The text is encoded as UTF-16 little-endian, so "abc" hashes as 6 bytes and gives a
            // different digest than its UTF-8 form.
            UnicodeEncoding textEncoder = new UnicodeEncoding();
            byte[] data = textEncoder.GetBytes(value.ToCharArray());
            SHA256Managed sha = new SHA256Managed();
            hash = sha.ComputeHash(data);
            
            return hash;
        }

        /// <summary>
        /// Signs an array of bytes with the private key using the SHA-256 algorithm.
        /// </summary>
        internal byte[] Sign(byte[] valueToSign)
        {
            RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter(rsa);
            // The formatter does not hash, so valueToSign must already be a 32-byte SHA-256
            // digest, such as the result of Hash.
            rsaFormatter.SetHashAlgorithm("SHA256");

            return rsaFormatter.CreateSignature(valueToSign);
        }

        /// <summary>
        /// Signs the specified xml element
        /// </summary>
        internal XmlElement SignXml(XmlElement xml)
        {
            XmlElement retVal = null;

            SignedXml signedXml = new SignedXml();

            signedXml.SigningKey = rsa;

            // The id "LorviVio.SignatureAuthority" must match the "#" reference below, because
            // that reference is what puts the enveloped object under the signature.
            DataObject dataObject = new DataObject("LorviVio.SignatureAuthority", "text/xml", "utf8", xml);
            signedXml.AddObject(dataObject);

            Reference reference = new Reference("#LorviVio.SignatureAuthority");
            signedXml.AddReference(reference);
            
            KeyInfo keyInfo = new KeyInfo();
            // This embeds the public key in the signature element.
            keyInfo.AddClause(new RSAKeyValue(rsa));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();

            retVal = signedXml.GetXml();
            
            return retVal;
        }
    }
}
