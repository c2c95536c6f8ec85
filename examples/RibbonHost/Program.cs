// Does the host's part, as Outlook and the VSTO runtime would (with the stand-ins in stubs/Office):
// creates the add-in, runs its startup, takes its ribbon and prints the ribbon XML.
using System;
using BelleLia;
using Microsoft.Office.Core;

class Program
{
    class RibbonUI : IRibbonUI
    {
        public void Invalidate() { }
    }

    static void Main()
    {
        var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), new Microsoft.Office.Interop.Outlook.Application());
        addIn.OnStartup();
        var ribbon = (Ribbon)addIn.RequestRibbon();
        ribbon.Ribbon_Load(new RibbonUI());
        Console.WriteLine(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
    }
}
