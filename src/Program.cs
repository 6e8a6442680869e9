/*
 * Reads command-line options and then either joins several XML files into one or splits each input
 * file into parts that hold at most a given number of elements with one tag. ProcessArgs fills the
 * static properties, and Init reads them afterwards, so parsing has to finish before any join or
 * split work starts. Errors are reported by throwing, and Main catches them, prints the message
 * and then shows the help text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

namespace XmlSplitter
{
    class Program
    {
        /// <summary>
        /// Holds the input paths gathered by ProcessArgs. In join mode XmlJoin gets this same list
        /// object, not a copy.
        /// </summary>
        static List<string> Files { get; set; } = new List<string>();

        static string Dir { get; set; }
        static string XmlTag { get; set; }
        
        static string FinalFileName { get; set; }
        static bool Join { get; set; }

        /// <summary>
        /// Sets the part size for splitting. It is set only from -max, and only after checking that
        /// it is at least 1.
        /// </summary>
        static int MaxCount;
        
        static void Main(string[] args)
        {
            try
            {
                Init(args);
           
            }
            catch (Exception e)
            {                
                // Exceptions from argument checks, file reading or the split and join work all end
                // up here.
                Console.WriteLine("ERROR: " + e.Message);

                Help();
            }
        }

		
        static void Init(string[] args)
        {
            
            if (!args.Any())
            {
                Help();
                return;
            }
            
            // ProcessArgs either returns true or throws, so in practice this branch is never
            // taken.
            if (!ProcessArgs(args))
            {
                Help();
                return;
            }

            if (Join)
            {
                XmlJoin join = new XmlJoin(XmlTag, Files, Dir, FinalFileName);

                join.Exec();
            }
            else
              Parallel.ForEach(Files, (string f) =>
              {
                  // Each input file gets its own XmlSplit instance because an instance keeps
                  // per-file state in its fields, and the files are processed in parallel.
                  XmlSplit split = new XmlSplit(XmlTag);

                  // For c:\temp\file.xml the default output folder is c:\temp\file. A -dir value
                  // replaces this folder for every input file.
                  var outputDir = Path.Combine(new FileInfo(f).Directory.FullName, Path.GetFileNameWithoutExtension(f));

                  if(!string.IsNullOrEmpty(Dir))
                    outputDir = Dir;

                  split.Exec(f, outputDir, MaxCount);
              });
			
			  
        }

        /// <summary>
        /// Array.IndexOf returns -1 for a missing option, so each Next value is 0 when the option
        /// is absent and otherwise the index of its value. The &gt; 0 tests below rely on this. For
        /// "-max 100 -tag t a.xml", NextMax is 1 and NextTag is 3, so firstFile ends as 4 and
        /// points at a.xml.
        /// </summary>
        static bool ProcessArgs(string[] args)
        {

            var NextJoin = Array.IndexOf(args, "-join") + 1;
            var NextDir = Array.IndexOf(args, "-dir") + 1;
            var NextTag = Array.IndexOf(args, "-tag") + 1;
            var NextMax = Array.IndexOf(args, "-max") + 1;

            // firstFile becomes the position of the last option value plus one, so every later
            // argument is taken as an input file. Any file placed before an option is ignored.
            var f = (NextDir > NextTag ? NextDir : NextTag);
            var firstFile = (f > NextMax ? f : NextMax);
            firstFile = firstFile > NextJoin ? firstFile : NextJoin;

            firstFile = firstFile + 1;            
            
            Join = false;
            
            if(NextJoin > 0)
            {
                FinalFileName = args[NextJoin];
                Join = true; 
            }

            if (NextDir > 0)
            {
                Dir = args[NextDir];
                if (!Directory.Exists(Dir))
                {
                    // When joining, the folder is a source of input files, so it must already
                    // exist. When splitting, it is the output folder and is created if missing.
                    if (Join)
                        throw new DirectoryNotFoundException($"Direcotry {Dir} does not exist!");

                    Directory.CreateDirectory(Dir);
                }

            }


            if (NextTag > 0)
            {
                XmlTag = args[NextTag];                                
            }
            else
                throw new Exception("-tag parameter is REQUIRED!");

            // Only splitting needs -max. Joining never reads MaxCount.
            int max;
            if (NextMax > 0)
            {
               
                if (!int.TryParse(args[NextMax], out max))
                    throw new Exception($"{args[NextMax]} is not valid integer!");

                if (max < 1)
                    throw new Exception("-max parameter must be greater than zero!");

                MaxCount = max;
            }
            else
            if (!Join)
              throw new Exception("-max parameter is REQUIRED!");
          

            // Every argument from firstFile onward must be an existing file, or parsing stops with
            // FileNotFoundException.
            for (int i = firstFile; i < args.Length; i++)
            {
                if (!File.Exists(args[i])) throw new FileNotFoundException($"File {args[i]} not found!");

                Files.Add(args[i]);
            }

            // A join may start with no listed files, because -dir can supply them later.
            if (!Files.Any() && !Join)
                throw new Exception("Any XML files to split!");

            return true;
        }
         

        static void Help()
        {
            Console.WriteLine(@"
XML SPLITTER ARGUMENTS:
-------------------
-dir    Directory to save result files. When this parameter is not used, files will be saved in subdir of file path.
        If JOIN param USING then all xml files in this directory will be joined!
-max    Max count of items in each file [REQUIRED]
-tag    Xml tag to split off [REQUIRED]
-join   Filename to join XML files
-------------------

These three options have to be set before files. All next arguments are taken as filenames:
-max 100 -tag xy:tag c:\temp\file.xml d:\temp\xml-file.xml etc...

JOIN:
-join c:\temp\joinfiles.xml -tag xy:tag c:\temp\file1.xml c:\temp\file2.xml
OR:
-join c:\temp\joinfiles.xml -tag xy:tag -dir c:\temp\dirxml

");
        }
 
    }
}
