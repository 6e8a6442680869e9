/*
 * Splits one XML file into numbered part files. Each part is a copy of the original document whose
 * tag parent is emptied and then filled with at most limit tag elements. Exec loads the document,
 * builds the template, collects the elements in document order and then hands chunks to parallel
 * writers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace XmlSplitter
{
    public class XmlSplit
    {
        string rootElement;
        XName insertToElement;

        string XmlTag;
        XDocument xDoc;
        /// <summary>
        /// Part k, counting from 0, holds the elements from k*limit up to k*limit+limit-1.
        /// </summary>
        XElement[] Elements;

        public XmlSplit(string xmlTag)
        {
            XmlTag = xmlTag;
        }

        public void Exec(string filename, string dir, int limit)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            xDoc = Tools.GetXDoc(filename);
            var fnbase = Path.GetFileNameWithoutExtension(filename);
            
            rootElement = Tools.PrepareClearRoot(xDoc, XmlTag, out insertToElement);

            Elements = xDoc.Descendants(Tools.GetXName(XmlTag, xDoc)).ToArray();

            var count = Elements.Length;
            // Ceiling division: 250 elements with a limit of 100 give 3 files.
            WriteLog($"Total elements: {count} Total files: {(count + limit - 1) / limit}", true);

            DoParallel(dir, fnbase, limit);
        }

        void DoParallel(string dir, string fnbase, int limit)
        {
            var count = Elements.Length;
            // Uses the same ceiling count that Exec logs. The writing order, and so the order of
            // the log lines, can vary between runs.
            Parallel.For(0, (count + limit - 1) / limit, (int loop) =>
            {
                var els = GetElements(limit, loop);                
                
                WriteLog($"Saving file {loop + 1}...");
                SaveToFile(dir, fnbase, els, loop + 1);
            });
        }

        void WriteLog(string msg, bool line = true)
        {
            if (line)
                Console.WriteLine(msg);
            else
                Console.Write(msg);
        }

        XElement[] GetElements(int limit, int loop)
        {
            // With limit 100 and loop 2, this skips 200 elements and takes up to 100. The last
            // chunk can be shorter than limit.
            return Elements
                .Skip(limit * loop)
                .Take(limit)
                .ToArray();
        }

        void SaveToFile(string dir, String fnbase, IEnumerable<XElement> els, int i)
        {
            // For fnbase "data" and i equal to 3, the name is data-part3.xml.
            var outputFn = Path.Combine(dir, $"{fnbase}-part{i}.xml");
            
            // The template is parsed again for each part, so parallel parts never share a tree.
            // Elements that still belong to xDoc are copied when added.
            XDocument xNew = XDocument.Parse(rootElement);

            xNew.Descendants(insertToElement)
                .First()
                .Add(els);

            File.WriteAllText(outputFn, xNew.ToString(), new UTF8Encoding(false));
        }
    }
}
