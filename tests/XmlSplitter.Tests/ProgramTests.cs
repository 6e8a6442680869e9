/*
 * Runs the built splitter as a separate process against small XML files in a fresh temporary
 * folder, then checks what it prints and the files it writes. Write builds inputs with
 * namespace-prefixed items, Run launches the program with dotnet in that folder, and Items reloads
 * a result file. Each test instance gets its own folder, which Dispose deletes, so tests share no
 * files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace XmlSplitter.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Same URI that Write binds to the xy prefix, so "xy:item" on the command line and Xy +
        /// "item" in assertions name the same element.
        /// </summary>
        static readonly XNamespace Xy = "urn:xy";

        /// <summary>
        /// Made per test-class instance; Dispose removes it recursively, together with everything
        /// the program wrote into it.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("xmlsplitter").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Starts the built program as a user does, in the test's own folder, and returns what it prints.
        string Run(params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "XmlSplitter.dll"));
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            // Output is read to the end before WaitForExit, so a full output pipe cannot leave
            // both processes waiting on each other.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        // Writes a file whose root declares xy and holds <info> beside the <items> parent of the given items.
        string Write(string name, params int[] items)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, $"<root xmlns:xy=\"urn:xy\"><info>keep</info><items>{string.Concat(items.Select(i => $"<xy:item>{i}</xy:item>"))}</items></root>");
            return path;
        }

        /// <summary>
        /// Besides returning item texts in document order, this asserts that the non-item skeleton
        /// (&lt;info&gt;) was copied into every produced file; only direct children of
        /// &lt;items&gt; with the given name are counted.
        /// </summary>
        static string[] Items(string path, XName name)
        {
            var doc = XDocument.Load(path);
            Assert.Equal("keep", doc.Root.Element("info").Value);
            return doc.Root.Element("items").Elements(name).Select(e => e.Value).ToArray();
        }

        [Fact]
        public void NoArgumentsPrintsHelp()
        {
            Assert.Contains("XML SPLITTER ARGUMENTS", Run());
        }

        [Fact]
        public void SplitWritesPartsBesideInputOrIntoDir()
        {
            Write("a.xml", 1, 2, 3, 4, 5);
            // Five items with max 2 split as 2 + 2 + 1, giving three parts named after the input
            // stem, in a folder of that name beside the input.
            Assert.Contains("Total elements: 5 Total files: 3", Run("-max", "2", "-tag", "xy:item", "a.xml"));
            Assert.Equal(new[] { "1", "2" }, Items(Path.Combine(dir, "a", "a-part1.xml"), Xy + "item"));
            Assert.Equal(new[] { "3", "4" }, Items(Path.Combine(dir, "a", "a-part2.xml"), Xy + "item"));
            Assert.Equal(new[] { "5" }, Items(Path.Combine(dir, "a", "a-part3.xml"), Xy + "item"));
            // Confirms that no extra part is written.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(dir, "a")).Length);

            Write("b.xml", 6);
            // With -dir, the parts of both inputs land in one folder; b's single item fits in one
            // part.
            Run("-max", "2", "-tag", "xy:item", "-dir", "out", "a.xml", "b.xml");
            Assert.Equal(new[] { "a-part1.xml", "a-part2.xml", "a-part3.xml", "b-part1.xml" },
                Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        }

        [Fact]
        public void JoinFilesKeepsSkeletonAndAllItems()
        {
            Write("p1.xml", 1, 2);
            Write("p2.xml", 3);
            Run("-join", "out.xml", "-tag", "xy:item", "p1.xml", "p2.xml");
            Assert.Equal(new[] { "1", "2", "3" }, Items(Path.Combine(dir, "out.xml"), Xy + "item"));

            // Inputs without any namespace check that a plain tag name also works; "item" converts
            // to an XName with no namespace.
            File.WriteAllText(Path.Combine(dir, "q1.xml"), "<root><info>keep</info><items><item>a</item></items></root>");
            File.WriteAllText(Path.Combine(dir, "q2.xml"), "<root><info>keep</info><items><item>b</item></items></root>");
            Run("-join", "plain.xml", "-tag", "item", "q1.xml", "q2.xml");
            Assert.Equal(new[] { "a", "b" }, Items(Path.Combine(dir, "plain.xml"), "item"));
        }

        [Fact]
        public void JoinFolderTakesNamedFileFirstThenFolderInNameOrder()
        {
            Directory.CreateDirectory(Path.Combine(dir, "parts"));
            Write("parts/p3.xml", 5);
            Write("parts/p1.xml", 1, 2);
            Write("parts/p2.xml", 3, 4);
            Run("-join", "out.xml", "-tag", "xy:item", "-dir", "parts", "parts/p2.xml");
            // p2 comes first as the named file, then p1 and p3 in name order, and p2 appears only
            // once even though it also sits in the folder.
            Assert.Equal(new[] { "3", "4", "1", "2", "5" }, Items(Path.Combine(dir, "out.xml"), Xy + "item"));
        }

        [Fact]
        public void ArgumentErrorsPrintMessageAndHelp()
        {
            Write("a.xml", 1);
            var cases = new[]
            {
                (new[] { "-join", "out.xml", "a.xml" }, "-tag parameter is REQUIRED!"),
                (new[] { "-max", "x", "-tag", "xy:item", "a.xml" }, "x is not valid integer!"),
                (new[] { "-tag", "xy:item", "a.xml" }, "-max parameter is REQUIRED!"),
                (new[] { "-max", "2", "-tag", "xy:item", "missing.xml" }, "File missing.xml not found!"),
                (new[] { "-join", "out.xml", "-tag", "xy:item", "-dir", "nodir" }, "Direcotry nodir does not exist!"),
                (new[] { "-max", "2", "-tag", "xy:item" }, "Any XML files to split!"),
            };
            foreach (var (args, message) in cases)
            {
                var output = Run(args);
                // The error must be the first line of output, followed by the help text.
                Assert.StartsWith($"ERROR: {message}{Environment.NewLine}", output);
                Assert.Contains("XML SPLITTER ARGUMENTS", output);
            }
            // No failing run may have created a file or folder, such as out.xml or a part folder.
            Assert.Equal(new[] { "a.xml" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
        }
    }
}
