/*
 * Provides helpers shared by split and join: loading a file as an XDocument, turning a tag that
 * may carry a prefix into an XName, and building a template of the document in which the tag's
 * parent has been emptied.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace XmlSplitter
{
    public static class Tools
    {
        public static string PrepareClearRoot(XDocument xDoc, string XmlTag, out XName insertToElement)
        {
            // Works on a copy so that the caller's document keeps the elements it still needs to
            // collect.
            XDocument xDocClone = new XDocument(xDoc);
            var name = GetXName(XmlTag, xDocClone);

            // parent of the first element with the given tag
            var oldParent = xDocClone.Descendants(name).FirstOrDefault().Parent;
            // delete its child nodes
            oldParent.RemoveNodes();

            // Callers re-parse the returned string and use this name to find the insertion point
            // again.
            insertToElement = oldParent.Name;

            // find root element  
            while (oldParent != xDocClone.Root)
                oldParent = oldParent.Parent;

            return oldParent.ToString();
        }


        public static XName GetXName(string xmlTagName, XDocument xd)
        {
            string[] tagParts = xmlTagName.Split(':');

            // A tag without a prefix becomes a name with no namespace.
            if (tagParts.Length == 1)
                return tagParts[0];

            // For "xy:tag", the xy prefix is resolved through the namespace declarations that are
            // in scope at the root.
            var xmlnsNamespace = xd.Root.GetNamespaceOfPrefix(tagParts[0]);
            return XName.Get(tagParts[1], xmlnsNamespace.NamespaceName);
        }

        public static XDocument GetXDoc(string filename, Encoding enc = null)
        {
            if (enc == null)
                enc = Encoding.UTF8;

            return XDocument.Parse(File.ReadAllText(filename, enc));            
        }
    }
}
