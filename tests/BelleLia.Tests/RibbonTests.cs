/*
 * Loads the add-in the way the host does. It creates ThisAddIn with an Outlook Application, raises
 * Startup and checks that the static ThisAddIn.application is that same instance. It then fetches
 * the explorer ribbon's XML. Every callback attribute must name a public instance method on Ribbon
 * that takes the one parameter type Office passes. Every image attribute must name a Bitmap in the
 * resources.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Xunit;

namespace BelleLia.Tests
{
    public class RibbonTests
    {
        [Fact]
        public void HostGetsRibbonWhoseCallbacksAndImagesExist()
        {
            var outlook = new Microsoft.Office.Interop.Outlook.Application();
            var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), outlook);
            addIn.OnStartup();
            Assert.Same(outlook, ThisAddIn.application);

            var xml = XDocument.Parse(addIn.RequestRibbon().GetCustomUI("Microsoft.Outlook.Explorer"));

            // Office's callback signatures: onLoad(IRibbonUI), onAction(IRibbonControl), loadImage(string).
            var signatures = new[] { ("onLoad", typeof(IRibbonUI)), ("onAction", typeof(IRibbonControl)), ("loadImage", typeof(string)) };
            // An attribute starting with "get" has no entry in signatures, so Single throws on it.
            // The count of 7 can therefore pass only with onLoad, onAction and loadImage
            // attributes.
            var callbacks = xml.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "loadImage").ToList();
            Assert.Equal(7, callbacks.Count);
            foreach (var callback in callbacks)
            {
                var parameter = signatures.Single(s => s.Item1 == callback.Name.LocalName).Item2;
                // GetMethod with an explicit type array finds only an overload whose single
                // parameter has exactly that type.
                Assert.NotNull(typeof(Ribbon).GetMethod(callback.Value, BindingFlags.Public | BindingFlags.Instance, null, new[] { parameter }, null));
            }

            var images = xml.Descendants().Attributes("image").Select(a => a.Value).ToList();
            Assert.NotEmpty(images);
            foreach (string image in images)
            {
                // GetObject looks up each image name in the resources; a missing name gives null,
                // which fails this type check.
                Assert.IsType<System.Drawing.Bitmap>(Properties.Resources.ResourceManager.GetObject(image));
            }
            Assert.NotNull(Properties.Resources.RenraRioIcon);
        }
    }
}
