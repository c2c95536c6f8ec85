namespace BelleLia
{
    /// <summary>
    /// The buttons that the designer code lays out.
    /// </summary>
    public partial class RenraRioRibbonDesigner
    {
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButton1;

        internal Microsoft.Office.Tools.Ribbon.RibbonButton BTNAboutUs;

        internal Microsoft.Office.Tools.Ribbon.RibbonButton button1;

        internal Microsoft.Office.Tools.Ribbon.RibbonButton button2;
    }
}
