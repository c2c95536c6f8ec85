// Plain stand-in of the host: Office's ribbon interfaces (Microsoft.Office.Core), Outlook's interop
// (Microsoft.Office.Interop.Outlook) and the VSTO runtime types (Microsoft.Office.Tools) that the
// add-in names. Outlook is not rebuilt: these only let the add-in's own code load and run.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1,
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
    }

    public enum OlSaveAsType
    {
        olMSG = 3,
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    public class Application
    {
        /// <summary>
        /// The item type is ignored and a new MailItem always comes back. Outlook creates an item
        /// of the requested type, and for olMailItem that is also a MailItem.
        /// </summary>
        public object CreateItem(OlItemType ItemType) => new MailItem();
    }

    public class MailItem
    {
        public string Subject { get; set; }
        public string To { get; set; }
        public string Body { get; set; }
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;

        /// <summary>Outlook would open the message window; the stand-in has none.</summary>
        public void Display(object Modal = null)
        {
        }

        /// <summary>Outlook writes the message in the given format; the stand-in writes its subject and body.</summary>
        public void SaveAs(string Path, object Type = null)
        {
            System.IO.File.WriteAllText(Path, Subject + Environment.NewLine + Body);
        }
    }

    public class Inspector
    {
        public object CurrentItem { get; set; }
    }

    public class Explorer
    {
    }
}

namespace Microsoft.Office.Tools
{
    public class Factory
    {
        public virtual Ribbon.RibbonFactory GetRibbonFactory() => new Ribbon.RibbonFactory();
    }

    /// <summary>
    /// What the VSTO runtime does for the host: it raises Startup and Shutdown and asks the add-in
    /// for its ribbon.
    /// </summary>
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        protected virtual Core.IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        public Core.IRibbonExtensibility RequestRibbon() => CreateRibbonExtensibilityObject();
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory : Tools.Factory
    {
    }

    public abstract class OutlookAddInBase : AddInBase
    {
    }

    public interface IFormRegion
    {
    }

    public class FormRegionCollectionBase : List<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public enum RibbonControlIdType
    {
        Custom = 0,
        Office = 1,
    }

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonSeparator CreateRibbonSeparator() => new RibbonSeparator();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public string Label { get; set; }
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonComponent
    {
        public string Label { get; set; }
        public IList<RibbonComponent> Items { get; } = new List<RibbonComponent>();
    }

    public class RibbonSeparator : RibbonComponent
    {
    }

    public class RibbonButton : RibbonComponent
    {
        public Core.RibbonControlSize ControlSize { get; set; }
        public System.Drawing.Image Image { get; set; }
        public string Label { get; set; }
        public bool ShowImage { get; set; }
    }

    public class RibbonToggleButton : RibbonButton
    {
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory) => Factory = factory;

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout = true) { }
        public void PerformLayout() { }
        public void OnLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;
        private readonly Dictionary<Type, RibbonBase> ribbons = new Dictionary<Type, RibbonBase>();

        protected RibbonCollectionBase(RibbonFactory factory) => this.factory = factory;

        protected T GetRibbon<T>() where T : RibbonBase
        {
            if (!ribbons.TryGetValue(typeof(T), out RibbonBase ribbon))
                ribbons[typeof(T)] = ribbon = (T)Activator.CreateInstance(typeof(T));
            return (T)ribbon;
        }

        /// <summary>Outlook has one ribbon set per window; the stand-in keeps a single set.</summary>
        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase => (T)this;
    }
}
