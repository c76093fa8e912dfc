using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// A view's XAML as the build compiles it (WPF does not run here): a test reads what an element
    /// binds or which handler it names, to see that the view is joined to the code its job runs through.
    /// </summary>
    internal static class Xaml
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>The repository's root (a test build outside it names it in QC_ROOT).</summary>
        public static string Repo
        {
            get
            {
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (root != null && !Directory.Exists(Path.Combine(root.FullName, "034_TorritixQuickConnectUI"))) root = root.Parent;
                return root?.FullName ?? Environment.GetEnvironmentVariable("QC_ROOT");
            }
        }

        public static XDocument Load(string path)
        {
            return XDocument.Load(Path.Combine(Repo, path));
        }

        /// <summary>The element that has that x:Name.</summary>
        public static XElement Element(XDocument view, string name)
        {
            return view.Descendants().Single(e => (string)e.Attribute(X + "Name") == name || (string)e.Attribute("Name") == name);
        }

        /// <summary>The value of an attribute (a binding, a handler) of the element that has that x:Name.</summary>
        public static string Attribute(XDocument view, string name, string attribute)
        {
            return (string)Element(view, name).Attribute(attribute);
        }
    }
}
