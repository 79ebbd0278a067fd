/*
 * Declares the page identifiers and detector shape values.
 */
namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// These values are the keys in ViewModelNavigator's page registry.
    /// </summary>
    public enum NavigationPageId
    {
        FrontPage,
        UserActionDialog,
        ReportCreate,
        ReportSave,
        ReportShow,
        RejectCard
    }

    public enum DetectorShapes
    {
        Round,
        Square,
        Unknown
    }
}
