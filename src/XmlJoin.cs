/*
 * Merges every occurrence of one tag from several XML files into a single file. The first file
 * provides the template and the first elements, each later file adds its elements, and FinalizeXML
 * puts them all into the template's emptied parent. The result is written as UTF-8 without a byte
 * order mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace XmlSplitter
{
    internal class XmlJoin
    {
        List<string> files;

        /// <summary>
        /// Created by Init, so Init must run before any call to AppendElements or FinalizeXML.
        /// </summary>
        public List<XElement> Elements { get; private set; }

        string finalFileName;

        XName insertToElement;
        string rootElement;

        string xmlTag;

        string Dir;

        public XmlJoin(string xmlTag, List<string> files, string dir, string finalFileName)
        {
            this.xmlTag = xmlTag;
            this.files = files;
            this.finalFileName = finalFileName;
            Dir = dir;
        }

        public void Exec()
        {
            // Files from the folder, except the output file, go in name order after any files named on
            // the command line, and duplicate paths are dropped.
            if(!string.IsNullOrEmpty(Dir))
            {
                var finalFullName = Path.GetFullPath(finalFileName);
                // AddRange also adds to the list object that the caller passed in, before the
                // field is replaced with the deduplicated list.
                files.AddRange(new DirectoryInfo(Dir).GetFiles("*.xml").Select(s => s.FullName).Where(s => s != finalFullName).OrderBy(s => s, StringComparer.Ordinal));
                files = files.Select(Path.GetFullPath).Distinct().ToList();
            }

            // If no files remain, Init never runs, rootElement stays null and the parse in
            // FinalizeXML throws.
            for (int i = 0; i < files.Count; i++)
            {
                // take first file root element and assign it to final file root
                if (i == 0)
                    Init(files[i]);
                else
                    AppendElements(files[i]);
            }

            FinalizeXML();
        }

        void FinalizeXML()
        {
            XDocument final = XDocument.Parse(rootElement);
            // Single throws unless exactly one element in the template has the parent's name.
            // Added elements that already belong to a loaded document are copied by LINQ to XML.
            final.Descendants(insertToElement).Single().Add(Elements);

            JoinToFile(final);
        }

        void JoinToFile(XDocument final)
        {            
            File.WriteAllText(finalFileName, final.ToString(), new UTF8Encoding(false));
        }

        void AppendElements(string filename)
        {
            XDocument xd = Tools.GetXDoc(filename);
            // Collects matches in document order. The prefix is resolved against this file's own
            // root, so each file may bind the prefix to its own namespace declaration.
            Elements.AddRange(xd.Descendants(Tools.GetXName(xmlTag, xd)).ToList());
        }

        public void Init(string filename)
        {             
            XDocument xd = Tools.GetXDoc(filename); 

            rootElement = Tools.PrepareClearRoot(xd, xmlTag, out insertToElement);      
            Elements = xd.Descendants(Tools.GetXName(xmlTag, xd)).ToList();
        }

      

    }
}
