/*
 * Wraps a UILicenseManager built from the embedded XML license template and records whether a key
 * is accepted. The constructor builds the template and subscribes the validation handler, and Run
 * or Verify then runs the manager. The handler stores the key's ProductId and registration name in
 * static fields and rejects trial keys and negative ids. The outcome goes into a static flag that
 * Verify returns, so every instance shares the same state.
 */
using System;
using System.Linq;
using System.Xml;
using SoftActivate.Licensing;

namespace RalteRo.LightningRegistration {
public class Manager {
  public static int ProductId = -1;
  public static string RegistrationName = "";
  /// <summary>
  /// Starts true, so Verify returns true if the handler has not yet run.
  /// </summary>
  static bool valid = true;
  
  UILicenseManager licenseManager;

  void OnLicenseValidation(object sender, LicensingEventArgs args) {
    if (args.LicenseStatus == LICENSE_STATUS.LKS_LICENSE_OK) {
      ProductId = args.KeyValidator.QueryIntKeyData("ProductId");
      // Trim removes NUL characters from both ends of the registration name.
      RegistrationName = args.RegistrationName.Trim('\0');
      // An accepted key is downgraded here: for example, a ProductId of -1 or a trial key becomes
      // LKS_LICENSE_INVALID.
      if (ProductId < 0 || args.IsTrial) {
        args.LicenseStatus = LICENSE_STATUS.LKS_LICENSE_INVALID;
      }
    }
    // Read after the downgrade, so the flag reflects it, and it is false for every status other
    // than OK.
    valid = args.LicenseStatus == LICENSE_STATUS.LKS_LICENSE_OK;
  }

  public Manager() {
    licenseManager = new UILicenseManager(xmlLicenseTemplate());
    licenseManager.LicenseValidation +=
      new LicensingEventDelegate(OnLicenseValidation);
  }

  public void Run() {
    if (licenseManager != null) {
      licenseManager.Run();
    }
  }
  
  /// <summary>
  /// Runs the manager again on each call, then returns the stored flag.
  /// </summary>
  public virtual bool Verify() {
    if (licenseManager != null) {
      licenseManager.Run();
    }
    return valid;
  }
  
  static string xmlLicenseTemplate() {
    if (!TemplateProductId.HasValue) {
      return _xmlLicenseTemplate;
    }
    XmlDocument document = new XmlDocument();
    document.LoadXml(_xmlLicenseTemplate);
    // Only the first SigningServiceTemplateId element is replaced. If none exists, the
    // reserialized document is returned unchanged.
    XmlNode templateIdNode = document.GetElementsByTagName("SigningServiceTemplateId").OfType<XmlNode>().FirstOrDefault();
    if (templateIdNode != null) {
      templateIdNode.InnerText = TemplateProductId.ToString();
    }
    return document.OuterXml;
  }
  
  static int? TemplateProductId = null;
  
  /// <summary>
  /// Declares the ProductId key field and the RegistrationName validation field that the handler
  /// queries.
  /// </summary>
  static string _xmlLicenseTemplate = @"<?xml version='1.0' encoding='utf-8'?>
<LicenseTemplate version='3'>
  <LicenseKey encoding='BASE32X' characterGroups='5' charactersPerGroup='5' groupSeparator='-' header='' footer=''>
    <Data>
      <DataFields>
        <Field name='ProductId' type='Integer' size='2' offset='0' />
        <Field name='ExpirationDate' type='Date16' size='16' offset='2' />
      </DataFields>
      <ValidationFields>
        <Field name='RegistrationName' type='String' size='800' offset='0' />
      </ValidationFields>
    </Data>
    <Signature size='107'>
      <SignaturePublicKey>AFQCCgAIVn4U1YSaa7OSAHgdoXUmli/kwFjREeZSZP3NNQA=</SignaturePublicKey>
      <SigningServiceUrl>http://activation.example/activate</SigningServiceUrl>
      <SigningServiceTemplateId>YOUR_SIGNING_TEMPLATE_ID</SigningServiceTemplateId>
    </Signature>
  </LicenseKey>
  <Properties>
    <General>
      <BuyNowUrl>www.mivovio.example/</BuyNowUrl>
      <CompanyName>Mivovio</CompanyName>
      <ProductName>Lightning Registration</ProductName>
      <ProductSupportUrl>info@mivovio.example</ProductSupportUrl>
    </General>
    <Trial>
      <TrialKeyValidationData />
      <TrialLicenseKey>XXXXX-XXXXX-XXXXX-XXXXX-XXXXX</TrialLicenseKey>
    </Trial>
    <UserInterface onlineRegistrationEnabled='1' offlineRegistrationEnabled='1' color='#ffffff' backgroundColor='#333333' buttonColor='#5C85AD' buttonHoverColor='#8BA8C5'>
      <CompanyLogoImage>data:image/png;base64,COMPANY_LOGO_PNG_BASE64</CompanyLogoImage>
      <OfflineRegistrationEmail>info@mivovio.example</OfflineRegistrationEmail>
      <OfflineRegistrationPhone>+45 00 00 00 00</OfflineRegistrationPhone>
    </UserInterface>
  </Properties>
</LicenseTemplate>";
}
}
