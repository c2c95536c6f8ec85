/*
 * Entry class of the Outlook add-in. The constructor records the factory and this instance in
 * Globals and hooks Startup, which copies the Outlook application into a static field that other
 * code can reach without an instance. Each call to CreateRibbonExtensibilityObject builds a new
 * Ribbon. All form-region lookups share one list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BelleLia
{
    /// <summary>
    /// The class Outlook's add-in runtime creates and starts. Office takes the add-in's ribbon from
    /// CreateRibbonExtensibilityObject.
    /// </summary>
    public partial class ThisAddIn : OutlookAddInBase
    {
        /// <summary>
        /// The Outlook application, kept at startup for the panels that write mail.
        /// </summary>
        public static Outlook.Application application;

        internal Outlook.Application Application;

        private readonly List<IFormRegion> formRegions = new List<IFormRegion>();

        public ThisAddIn(Factory factory, Outlook.Application Application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            this.Application = Application;
            this.Startup += new EventHandler(ThisAddIn_Startup);
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Until Startup has run, the static field is null.
            application = this.Application;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        internal IList<IFormRegion> GetFormRegions()
        {
            return formRegions;
        }

        internal FormRegionCollectionBase GetFormRegions(Outlook.Explorer explorer, Type type)
        {
            // The explorer argument is not used. The collection of the given type is built by
            // reflection, so that type needs a public constructor that accepts the shared list.
            // Each call makes a new collection over that same list.
            return (FormRegionCollectionBase)Activator.CreateInstance(type, formRegions);
        }

        internal FormRegionCollectionBase GetFormRegions(Outlook.Inspector inspector, Type type)
        {
            return (FormRegionCollectionBase)Activator.CreateInstance(type, formRegions);
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
    }
}
