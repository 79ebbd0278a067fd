// Stand-in for SoftActivate.Licensing (commercial, not served here): the licence manager with the
// members the Lightning Registration program's Manager uses. It has no key entry, no signature check
// and no activation service, so it always refuses: Run raises LicenseValidation with an invalid
// status and never reports LKS_LICENSE_OK.
using System;
using System.Xml;

namespace SoftActivate.Licensing
{
    public enum LICENSE_STATUS
    {
        LKS_LICENSE_OK,
        LKS_LICENSE_INVALID
    }

    public delegate void LicensingEventDelegate(object sender, LicensingEventArgs args);

    /// <summary>Reads the data fields of a validated key; the stand-in never validates one.</summary>
    public class KeyValidator
    {
        public int QueryIntKeyData(string fieldName)
        {
            throw new InvalidOperationException("No licence key has been validated.");
        }
    }

    public class LicensingEventArgs : EventArgs
    {
        public LICENSE_STATUS LicenseStatus { get; set; }
        public KeyValidator KeyValidator { get; private set; }
        public string RegistrationName { get; private set; }
        public bool IsTrial { get; private set; }

        public LicensingEventArgs(LICENSE_STATUS status)
        {
            LicenseStatus = status;
            KeyValidator = new KeyValidator();
            RegistrationName = "";
        }
    }

    public class UILicenseManager
    {
        public event LicensingEventDelegate LicenseValidation;

        /// <summary>The licence template must be well-formed XML, as the real manager parses it.</summary>
        public UILicenseManager(string xmlLicenseTemplate)
        {
            new XmlDocument().LoadXml(xmlLicenseTemplate);
        }

        public void Run()
        {
            LicenseValidation?.Invoke(this, new LicensingEventArgs(LICENSE_STATUS.LKS_LICENSE_INVALID));
        }
    }
}
