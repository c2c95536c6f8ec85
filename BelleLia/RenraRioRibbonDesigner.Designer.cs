namespace BelleLia
{
    public partial class RenraRioRibbonDesigner : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        public RenraRioRibbonDesigner()
                : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.RenraRioTab = this.Factory.CreateRibbonTab();
            this.RenraRioGroup = this.Factory.CreateRibbonGroup();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.toggleButton1 = this.Factory.CreateRibbonToggleButton();
            this.BTNAboutUs = this.Factory.CreateRibbonButton();
            this.cloudGroup = this.Factory.CreateRibbonGroup();
            this.button1 = this.Factory.CreateRibbonButton();
            this.button2 = this.Factory.CreateRibbonButton();
            this.RenraRioTab.SuspendLayout();
            this.RenraRioGroup.SuspendLayout();
            this.cloudGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // RenraRioTab
            // 
            this.RenraRioTab.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.RenraRioTab.Groups.Add(this.RenraRioGroup);
            this.RenraRioTab.Groups.Add(this.cloudGroup);
            this.RenraRioTab.Label = "RenraRio";
            this.RenraRioTab.Name = "RenraRioTab";
            // 
            // RenraRioGroup
            // 
            this.RenraRioGroup.Items.Add(this.toggleButton1);
            this.RenraRioGroup.Items.Add(this.separator1);
            this.RenraRioGroup.Items.Add(this.BTNAboutUs);
            this.RenraRioGroup.Label = "RenraRio";
            this.RenraRioGroup.Name = "RenraRioGroup";
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // toggleButton1
            // 
            this.toggleButton1.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.toggleButton1.Image = global::BelleLia.Properties.Resources.RenraRioLogo;
            this.toggleButton1.Label = "renrario ";
            this.toggleButton1.Name = "toggleButton1";
            this.toggleButton1.ShowImage = true;
            // 
            // BTNAboutUs
            // 
            this.BTNAboutUs.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.BTNAboutUs.Image = global::BelleLia.Properties.Resources.ContactUs;
            this.BTNAboutUs.Label = "About Us";
            this.BTNAboutUs.Name = "BTNAboutUs";
            this.BTNAboutUs.ShowImage = true;
            // 
            // cloudGroup
            // 
            this.cloudGroup.Items.Add(this.button1);
            this.cloudGroup.Items.Add(this.button2);
            this.cloudGroup.Label = "Cloud";
            this.cloudGroup.Name = "cloudGroup";
            // 
            // button1
            // 
            this.button1.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.button1.Label = "uplad";
            this.button1.Name = "button1";
            this.button1.ShowImage = true;
            // 
            // button2
            // 
            this.button2.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.button2.Label = "download";
            this.button2.Name = "button2";
            this.button2.ShowImage = true;
            // 
            // RenraRioRibbonDesigner
            // 
            this.Name = "RenraRioRibbonDesigner";
            this.RibbonType = "Microsoft.Outlook.Mail.Read";
            this.Tabs.Add(this.RenraRioTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RenraRioRibbonDesigner_Load);
            this.RenraRioTab.ResumeLayout(false);
            this.RenraRioTab.PerformLayout();
            this.RenraRioGroup.ResumeLayout(false);
            this.RenraRioGroup.PerformLayout();
            this.cloudGroup.ResumeLayout(false);
            this.cloudGroup.PerformLayout();
            this.ResumeLayout(false);

        }
        
        #endregion
        
        internal Microsoft.Office.Tools.Ribbon.RibbonTab RenraRioTab;

        internal Microsoft.Office.Tools.Ribbon.RibbonGroup RenraRioGroup;

        internal Microsoft.Office.Tools.Ribbon.RibbonSeparator separator1;

        internal Microsoft.Office.Tools.Ribbon.RibbonGroup cloudGroup;

        private void RenraRioRibbonDesigner_Load(object sender, Microsoft.Office.Tools.Ribbon.RibbonUIEventArgs e)
        {

        }
    }
}

namespace BelleLia
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        
        internal RenraRioRibbonDesigner RenraRioRibbonDesigner
        {
            get
            {
                return this.GetRibbon<RenraRioRibbonDesigner>();
            }
        }
        
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
