/*
 * Expands library calls in an FXCore source file. Each source line is split into tokens with
 * LineParse, and a line whose deciding token (after an optional label) is a LibCall is replaced by
 * the code of the matching subroutine from an XML .fxl library. In that code the subroutine's
 * declared parameters are swapped for the caller's arguments, and its labels and .MEM names get
 * the caller's line number so they are unique. Main reads the options, sets the shared static
 * fields libpath, filename, outfile, cfile and bloud, and only then calls asm_it, which reads
 * them. asm_it writes the rewritten source to the .fxo file and a log of expansions and errors to
 * the .fpl listing. Each error the code checks for ends the process with Environment.Exit(1).
 */
namespace FXCorePreProc;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using theShuntingYard;
using theLineParse;
using System.Xml;

class Program
{
    /// <summary>
    /// Gates the call to asm_it at the end of Main. It starts true, and Main only reads it.
    /// </summary>
    static private bool asmprg = true;
    /// <summary>
    /// Cleared for each argument and set when the argument is a known option. An argument still
    /// false at the end of the loop body is an error, unless it is the last argument, which is
    /// taken as the source file.
    /// </summary>
    static private bool foundarg = false;
    /// <summary>
    /// When true, Main exits with code 0 right after option parsing, before any source file is
    /// looked at.
    /// </summary>
    static private bool do2exit = false;
    /// <summary>
    /// At most one of the three platform flags is set, by the if/else chain in Main. Together they
    /// choose the default library path separator, the help example and the platform word in the
    /// listing header. All stay false on an OS that is none of the three.
    /// </summary>
    static private bool isosx = false;
    static private bool iswindows = false;
    static private bool islinux = false;
    /// <summary>
    /// The last command-line argument with double quotes removed. It is the source read by asm_it
    /// and the path echoed in the listing header.
    /// </summary>
    static private string filename;
    /// <summary>
    /// Path of the .fpl listing. It has the same folder and base name as the source file.
    /// </summary>
    static private string outfile;
    /// <summary>
    /// Directory prefix joined straight to a library name, as libpath + name + ".fxl", so it has to
    /// end in a separator. The defaults do, and -l appends one when it is missing. The -d option
    /// reuses this field to hold the path of the library file it dumps.
    /// </summary>
    static private string libpath;
    /// <summary>
    /// Holds the full source path for a moment in Main, then the .fxo output path that asm_it
    /// writes the processed source to.
    /// </summary>
    static private string cfile;
    /// <summary>
    /// Readable CPU label shown by -osdata and in the listing header.
    /// </summary>
    static private string myarch;
    /// <summary>
    /// Build string printed in help, in the listing header and on the first line of the .fxo file.
    /// </summary>
    static private string asmrel;
    /// <summary>
    /// Verbose switch set by -bloud. It sends tracing to the console and extra lines to the
    /// listing. It is set while the argument loop runs, so it affects only the arguments after it
    /// and all of asm_it.
    /// </summary>
    static bool bloud = false;
    /// <summary>
    /// A token holding any of these characters is treated as an expression and re-tokenized with
    /// ShuntingYard, so parameter names inside it can be replaced. For example, BASE+4 qualifies
    /// through '+'.
    /// </summary>
    private const string mathops = "+-*/()^|&";

    /// <summary>
    /// Pairs a LineParse token type with its text, as a value type with settable properties.
    /// </summary>
    public struct insLine
    {
        public insLine(LineParse.TokenType type, string value)
        {
            this.Type = type;
            this.Value = value;
        }

        public LineParse.TokenType Type { get; set; }
        public string Value { get; set; }
    }

    // start main
    static void Main(string[] args)
    {
        // Set first, because help, the listing header and the .fxo banner all print it.
        asmrel = "2024.1";
        // Makes culture-sensitive calls, such as the many ToUpper calls and the DateTime
        // formatting in the listing, give the same result on every machine. Under a Turkish
        // culture, for instance, ToUpper would map 'i' to a dotted capital I, and uppercased
        // parameter names would no longer match the code they are compared with.
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        // get OS info
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            iswindows = true;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            isosx = true;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            islinux = true;
        }

        // Arm64 is checked together with isosx first, so an Arm Mac gets its own label. Any
        // Architecture value not listed here falls to the final branch.
        if (RuntimeInformation.OSArchitecture == Architecture.Arm64 && isosx)
        {
            myarch = "Apple Silicon";
        }
        else if (RuntimeInformation.OSArchitecture == Architecture.Arm64)
        {
            myarch = "Arm64";
        }
        else if (RuntimeInformation.OSArchitecture == Architecture.Arm)
        {
            myarch = "Arm32";
        }
        else if (RuntimeInformation.OSArchitecture == Architecture.X64)
        {
            myarch = "Intel 64-bit";
        }
        else if (RuntimeInformation.OSArchitecture == Architecture.X86)
        {
            myarch = "Intel 32-bit";
        }

        else
        {
            myarch = "Really confused";
        }

        // The default library path is the current working directory, written with the platform's
        // separator. Without -l, library files are therefore looked up relative to where the tool
        // is run, not where the source file is.
        if (iswindows)
        {
            libpath = @".\";
        }
        else
        {
            libpath = @"./";
        }

        // With no arguments the tool prints a hint and exits with 0. The hint shows the .exe name
        // on every OS other than macOS.
        if (args.Length.Equals(0))
        {
            Console.Write("For help use: ");
            if (isosx)
            {
                Console.WriteLine("FXCorePreProc -h");
            }
            else
            {
                Console.WriteLine("FXCorePreProc.exe -h");
            }
            Environment.Exit(0);
        }

        // Handles -h given alone. The loop below also honours -h in any position, but options
        // before it are processed first, so for example -osdata placed ahead of -h exits before
        // help is shown.
        if ((args.Count() == 1) && args[0].Equals("-h", StringComparison.InvariantCultureIgnoreCase))
        {
            help();
            Environment.Exit(0);
        }

        if (bloud)
        {
            Console.WriteLine("Num args: " + args.Count());
            for (int i = 0; i < args.Count(); i++)
            {
                Console.WriteLine("Args: " + i + " - " + args[i]);
            }
        }

        // Options are handled left to right, and -h, -osdata and -d end the process as soon as
        // they are reached, so anything after them is ignored. Every argument except the last has
        // to be a known option or the path that follows -l. The last argument is read as the
        // source file after the loop.
        for (int i = 0; i < args.Count(); i++)
        {
            if (bloud)
            {
                Console.WriteLine("Args: " + i + " - " + args[i]);
            }

            // Each argument starts as unrecognized. Only the -bloud, -l and -d branches set this
            // flag.
            foundarg = false;

            // search for the h command
            if (args[i].Equals("-h", StringComparison.InvariantCultureIgnoreCase))
            {
                help();
                Environment.Exit(0);
            }

            // now search for the osdata
            if (args[i].Equals("-osdata", StringComparison.InvariantCultureIgnoreCase))
            {
                OperatingSystem osInfo = Environment.OSVersion;
                Console.WriteLine("Current OS Information:\n");
                Console.WriteLine("Platform: {0:G}", osInfo.Platform);
                Console.WriteLine("Version String: {0}", osInfo.VersionString);
                Console.WriteLine("Version Information:");
                Console.WriteLine("   Major: {0}", osInfo.Version.Major);
                Console.WriteLine("   Minor: {0}", osInfo.Version.Minor);
                Console.WriteLine("Service Pack: '{0}'", osInfo.ServicePack);
                Console.WriteLine("CPU: " + myarch);
                Environment.Exit(0);
            }


            // now look for bloud flag
            if (args[i].Equals("-bloud", StringComparison.InvariantCultureIgnoreCase))
            {
                // From this argument on, the loop and all of asm_it trace their work.
                bloud = true;
                foundarg = true;
            }

            // now search for the l command
            if (args[i].Equals("-l", StringComparison.InvariantCultureIgnoreCase))
            {
                foundarg = true;
                // -l as the final argument has no path after it.
                if ((i + 1) >= args.Count())
                {
                    Console.WriteLine("ERROR: Missing library path");
                    Environment.Exit(1);
                }
                else
                {
                    libpath = args[i + 1];
                    libpath = libpath.Replace("\"", "");
                    if (bloud)
                    {
                        Console.WriteLine("Library arg: " + libpath.ToString());
                    }


                    // Only an existing directory is accepted. A path to a file, or to a folder
                    // that does not exist, ends the run with exit code 1.
                    if (Directory.Exists(libpath))
                    {
                        if (!Path.EndsInDirectorySeparator(libpath))
                        {
                            libpath += Path.DirectorySeparatorChar.ToString();
                        }
                        i++;
                        continue;       // get out so that we don't get an unrecognized argument and exit
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Library path does not exist " + libpath.ToString());

                        Environment.Exit(1);
                    }
                }
            }

            // now search for the d command
            if (args[i].Equals("-d", StringComparison.InvariantCultureIgnoreCase))
            {
                foundarg = true;
                if ((i + 1) >= args.Count())
                {
                    Console.WriteLine("ERROR: Missing library name");
                    Environment.Exit(1);
                }
                else
                {

                    // now that we have a library to read - lets dump it's information
                    libpath = args[i + 1];
                    libpath = libpath.Replace("\"", "");
                    if (File.Exists(libpath))
                    {
                        if (!libpath.EndsWith(".fxl"))
                        {
                            Console.WriteLine("ERROR: Library file name does not have proper extension");
                            Environment.Exit(1);
                        }
                        else
                        {
                            // Expects a root element named library with name and desc children and
                            // any number of sub elements. If name or desc is missing,
                            // SelectSingleNode returns null and the InnerText read throws. A file
                            // that is not well-formed XML makes Load throw.
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(libpath);

                            Console.WriteLine("Library name: " + xmlDoc.SelectSingleNode("/library/name").InnerText);
                            Console.WriteLine("Library description: " + xmlDoc.SelectSingleNode("/library/desc").InnerText);

                            Console.WriteLine("Subroutines found:");
                            Console.WriteLine();
                            Console.WriteLine("-----------------------------------");

                            // Each sub is expected to have name and desc child elements, because
                            // the element indexer returns null when a child is missing.
                            XmlNodeList nodeList = xmlDoc.SelectNodes("/library/sub");
                            foreach (XmlNode childNode in nodeList)
                            {
                                Console.WriteLine("Subroutine name: " + childNode["name"].InnerText);
                                Console.WriteLine("Subroutine description: " + childNode["desc"].InnerText);
                                Console.WriteLine();

                                // Walks every child of the sub but prints only those named param,
                                // compared ignoring case. Each param needs name, type and desc
                                // children.
                                foreach (XmlNode parmElement in childNode)
                                {
                                    if (parmElement.Name.Equals("param", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        Console.WriteLine("Parameter name: " + parmElement["name"].InnerText);
                                        Console.WriteLine("Parameter type: " + parmElement["type"].InnerText);
                                        Console.WriteLine("Parameter description: " + parmElement["desc"].InnerText);
                                        Console.WriteLine();
                                    }
                                }
                                Console.WriteLine("-----------------------------------");
                            }
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Library does not exist" + libpath.ToString());
                        Environment.Exit(1);
                    }
                }
            }


            // handle an unrecognized command
            if (((foundarg == false) && (i != (args.Count() - 1))))
            {
                Console.WriteLine("ERROR: Invalid parameter: " + args[i].ToString());
                System.Environment.Exit(1);
            } // end test for bad arg

        } // end loop

        if (do2exit == true)
        {
            Environment.Exit(0);
        } // closing when working with the libraries

        // The last argument is the source file, whatever else it is. A command line that ends with
        // -bloud therefore looks for a file named -bloud and fails the existence test.
        filename = args[args.Count() - 1];
        filename = filename.Replace("\"", "");
        if (!(File.Exists(filename)))
        {
            Console.WriteLine("ERROR: File " + filename + " does not exist");
            Environment.Exit(1);
        }

        // set up the file names
        cfile = Path.GetFullPath(filename);
        // Both outputs sit beside the source and share its base name. Run from /work, the argument
        // src/my_prg.fxc gives /work/src/my_prg.fpl and /work/src/my_prg.fxo. The reassignment of
        // cfile on the next line turns the full source path into the .fxo path.
        outfile = Path.GetDirectoryName(cfile) + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(cfile) + ".fpl";
        cfile = Path.GetDirectoryName(cfile) + Path.DirectorySeparatorChar.ToString() + Path.GetFileNameWithoutExtension(cfile) + ".fxo";

        if (asmprg)
        {
            asm_it();
        }

        Environment.Exit(0);
    }

    /// <summary>
    /// Does the whole translation in one pass over the source. It opens the listing and output
    /// writers before reading, so both files are created or truncated first. Each source line is
    /// then either copied uppercased or, for a library call, replaced by the expanded subroutine.
    /// That expansion is placed between a // copy of the call and an end-of-inclusion marker.
    /// Errors found during expansion go to the listing and end the process.
    /// </summary>
    private static void asm_it()
    {
        string line;
        int linenum = 0;
        string line2;
        bool foundlib = false;
        string libname = "";
        // Number of Param tokens on the current call line, counted before the library is searched.
        int libparms = 0;
        // Number of parameters the matched sub declares, taken as the size of matcher right after
        // the param elements are added.
        int funcparms = 0;
        // Collects the substitutions made on one library line. It is appended to that line's
        // trailing // comment and cleared before each instruction or directive line.
        string tlog = "";

        // All three tables are keyed by the uppercased parameter name. matcher gives the caller's
        // argument, typer the declared type and descr the description. A .MEM directive adds its
        // own entry to each. They are cleared for every sub expansion.
        Dictionary<string, string> matcher = new Dictionary<string, string>();
        Dictionary<string, string> typer = new Dictionary<string, string>();
        Dictionary<string, string> descr = new Dictionary<string, string>();
        // Looks a name up in matcher with one trailing '#' or '!' set aside and put back: with BUF
        // mapped to BUF_12, "BUF#" gives "BUF_12#". A name that is no key gives null.
        Func<string, string> matchname = v =>
        {
            string sfx = (v.EndsWith("#") || v.EndsWith("!")) ? v.Substring(v.Length - 1) : "";
            return matcher.TryGetValue(v.Substring(0, v.Length - sfx.Length), out string m) ? m + sfx : null;
        };
        // Memory names declared by .MEM in the library code of the sub being expanded.
        List<string> memlist = new List<string>();
        // Jump opcodes whose last Param operand is a label inside the library code.
        List<string> labellist = new List<string>() { "JGEZ", "JNEG", "JNZ", "JZ", "JZC", "JMP" };
        // Opcodes whose first operand, right after the opcode, may name a .MEM block of the sub.
        List<string> wlabellist = new List<string>() { "WRDEL" };
        // Opcodes whose second operand may name a .MEM block of the sub.
        List<string> xlabellist = new List<string>() { "MACRD", "MACID", "MACHRD", "MACHID", "RDDEL", "APA", "APB", "APRA", "APRB",  "CHR", "PITCH", "INTERP" };

        // StreamWriter(path) creates or overwrites the file. Text reaches disk only on Flush or
        // Close, which is why the listing is flushed or closed before the Environment.Exit calls
        // below. Exit alone would drop the buffered text.
        StreamWriter ftest = new StreamWriter(outfile);
        StreamWriter fwrite = new StreamWriter(cfile);
        ftest.WriteLine("********************************************************************************************************");
        ftest.WriteLine("*  FXCore Preprocessor Listing File");
        ftest.WriteLine("*  Preprocessor build: " + asmrel.ToString());
        ftest.Write("*  Platform: ");
        if (iswindows)
        {
            ftest.Write("Windows ");
        }
        else if (isosx)
        {
            ftest.Write("OSX ");
        }
        else if (islinux)
        {
            ftest.Write("Linux ");
        }
        else
        {
            ftest.Write("Unknown ");
        }
        ftest.Write("{0}", Environment.OSVersion.Version);
        ftest.WriteLine(" - " + myarch);
        ftest.WriteLine("*  Source File: " + filename);
        ftest.WriteLine("*  Processed Source File: " + cfile);
        ftest.WriteLine("*  Library Path: " + Path.GetFullPath(libpath));
        ftest.WriteLine("*  This listing file: " + outfile);
        ftest.WriteLine("********************************************************************************************************" + Environment.NewLine);
        // With the invariant culture set in Main, the month names in these timestamps are English
        // on every machine.
        ftest.WriteLine("Start processing at " + DateTime.Now.ToString("dd MMMM yyyy H:mm:ss zzz") + Environment.NewLine);
        fwrite.WriteLine("; Processed by FXCore Preprocessor V:" + asmrel);
        fwrite.WriteLine("; " + DateTime.Now.ToString("dd MMM yyyy H:mm:ss zzz"));


        StreamReader file = new StreamReader(filename);
        while ((line = file.ReadLine()) != null)
        {
            if (bloud)
            {
                Console.WriteLine("Line from file: " + line);
            }
            // Counts every physical line, blank ones included, so it matches the line numbers in
            // an editor. It is also the suffix that makes a call's labels and memory names unique.
            linenum++;
            line2 = line.Trim();
            // A blank line is turned into a single space, so the tokenizer always gets at least
            // one character.
            if (line2.Length == 0)
            {
                if (bloud)
                {
                    Console.WriteLine("Line is 0 length, continuing");
                }
                line2 = line2 + " ";
            }

            // A fresh tokenizer for each line, so nothing held by one LineParse instance carries
            // over to the next line.
            LineParse lparse = new LineParse();
            if (bloud)
            {
                lparse.set_bloud();
            }
            TextReader tr = new StringReader(line2);
            var tokens = lparse.Tokenize(tr);

            if (bloud)
            {
                ftest.WriteLine("Here: " + linenum.ToString());
            }
            List<LineParse.Token> tlist = new List<LineParse.Token>();

            foreach (var t in tokens)
            {
                tlist.Add(new LineParse.Token(t.Type, t.Value));
            }

            // test to see if token list actually has anything in it
            if (tlist.Count() > 0)
            {

                LineParse.Token tval = tlist[0];
                // A line whose first token is Empty writes nothing to the output.
                if (tval.Type != LineParse.TokenType.Empty)
                {
                    if (bloud)
                    {
                        ftest.WriteLine("Token list count: " + tlist.Count().ToString());
                        for (int i = 0; i < tlist.Count(); i++)
                        {
                            tval = tlist[i];
                            ftest.WriteLine("array: " + i.ToString() + " : " + tval.ToString());
                        }
                        ftest.Flush();
                    }


                    // offset is the index of the token that decides how the line is handled. It is
                    // 0, or 1 when the line starts with a label followed by more tokens. For a
                    // labelled library call, the call name is at index 1 and the subroutine name
                    // at index 2.
                    int offset = 0;
                    tval = tlist[offset];
                    if (tval.Type == LineParse.TokenType.Label)
                    {
                        if (tlist.Count() > 1)
                        {
                            offset += 1;
                        }
                    }
                    tval = tlist[offset];
                    if (tval.Type == LineParse.TokenType.LibCall)
                    {
                        // A label in front of a call is written on its own line before the
                        // expanded code, so a jump to that label lands at the start of the
                        // expansion.
                        if (offset != 0)
                        {
                            var lbl = tlist[0];
                            fwrite.WriteLine(lbl.Value);
                        }



                        ftest.WriteLine("Expanding: " + line);
                        // The call line itself goes into the output only as a // comment.
                        fwrite.WriteLine("// " + line);
                        ftest.Flush();
                        foundlib = false;
                        // now lets go get the library file to work with
                        tval = tlist[offset];
                        // The library file is libpath + call name + ".fxl", with no separator
                        // added here. For example, libpath ./ and a call named FILTERS give
                        // ./FILTERS.fxl. On a case-sensitive file system the call has to match the
                        // file name's case.
                        if (!File.Exists(libpath + tval.Value + ".fxl"))
                        {
                            ftest.WriteLine(line);
                            tval = tlist[offset];
                            ftest.WriteLine("ERROR: Failed to find library: " + libpath + tval.Value + ".fxl");
                            ftest.Close();
                            Environment.Exit(1);
                        }
                        // Collects every token of the call line that the tokenizer typed Param, in
                        // order. Their positions are what bind them to the sub's declared
                        // parameters.
                        List<string> params1 = new List<string>();
                        libparms = 0;

                        // capture the parameters passed when the library call was made
                        foreach (var t in tlist)
                        {
                            if (t.Type == LineParse.TokenType.Param)
                            {
                                libparms++;
                                if (bloud)
                                {
                                    System.Console.WriteLine("adding parameter count: " + t.Value +" : " + libparms.ToString());
                                }
                                params1.Add(t.Value);
                            }
                        }
                        if (bloud)
                        {
                            Console.WriteLine("Calling parameter count: " + params1.Count().ToString());
                        }

                        // getting xmldoc for lib file
                        XmlDocument xmlDoc = new XmlDocument();
                        tval = tlist[offset];
                        xmlDoc.Load(libpath + tval.Value + ".fxl");

                        // check that library name = call name
                        tval = tlist[offset];
                        // The library element's name has to equal the call name exactly, case
                        // included. Otherwise the run stops with exit code 1.
                        if (!tval.Value.Equals(xmlDoc.SelectSingleNode("/library/name").InnerText))
                        {
                            ftest.WriteLine("ERROR: Library name " + xmlDoc.SelectSingleNode("/library/name").InnerText + " in " + tval.Value + ".fxl does not match file name");
                            ftest.Close();
                            Environment.Exit(1);
                        }

                        // Every sub whose name equals the token after the call name is expanded,
                        // in document order. The comparison is exact, and tlist[offset + 1] has to
                        // exist, so a call line with no subroutine name throws an index exception.
                        foreach (XmlNode childNode in xmlDoc.SelectNodes("/library/sub"))
                        {
                            //match the sub with the function call name
                            tval = tlist[offset + 1];
                            if (childNode["name"].InnerText.Equals(tval.Value))
                            {
                                foundlib = true;
                                int numlibparms = 0;
                                // The parameter, type, memory and description tables are rebuilt
                                // for each expansion, so names and .MEM renames from one call
                                // never leak into the next one.
                                matcher.Clear();
                                memlist.Clear();
                                typer.Clear();
                                descr.Clear();

                                // lets see if the parameter counts match or die here
                                foreach (XmlElement parmNode in childNode.SelectNodes("param"))
                                {
                                    if (numlibparms >= libparms)
                                    {
                                        System.Console.WriteLine("ERROR: Parameter counts do not match at line " + linenum.ToString() + " : " + line.ToString());
                                        System.Console.WriteLine("Check for a missing comma between parameters in program source");

                                        ftest.WriteLine("ERROR: Parameter counts do not match at line " + linenum.ToString() + " : " + line.ToString());
                                        ftest.WriteLine("Check for a missing comma between parameters in program source");
                                        ftest.Flush();
                                        ftest.Close();
                                        Environment.Exit(1);
                                    }

                                    // add the parameters to a dictionary - pull the xml values into the dictionary names, values etc
                                    matcher.Add(parmNode.SelectSingleNode("name").InnerText.ToUpper(), params1[numlibparms].ToUpper());
                                    typer.Add(parmNode.SelectSingleNode("name").InnerText.ToUpper(),parmNode.SelectSingleNode("type").InnerText.ToUpper());
                                    descr.Add(parmNode.SelectSingleNode("name").InnerText.ToUpper(), parmNode.SelectSingleNode("desc").InnerText.ToUpper());
                                    numlibparms++;
                                    if (bloud)
                                    {
                                        Console.WriteLine("Added parameter : " + parmNode.SelectSingleNode("name").InnerText.ToUpper());
                                    }
                                }

                                // another parm count test to make sure that we actually got all of the parameters in the definition
                                funcparms = matcher.Count;
                                if (bloud)
                                {
                                    Console.WriteLine("Function parameter count: " + funcparms.ToString());
                                }
                                Console.Out.Flush();
                                ftest.Flush();
                                if (libparms != funcparms)
                                {
                                    Console.WriteLine("ERROR: Parameter counts do not match at line " + linenum.ToString() + " : " + line.ToString());
                                    ftest.WriteLine("ERROR: Parameter counts do not match at line " + linenum.ToString() + " : " + line.ToString());
                                    ftest.Flush();
                                    ftest.Close();
                                    Environment.Exit(1);
                                }

                                // ok we should be good to go - pull out the code information and start it writing to file fxo
                                XmlNode codenode = childNode.SelectSingleNode("code");
                                ftest.WriteLine("Matching:");
                                foreach (KeyValuePair<string, string> mp in matcher)
                                {
                                    ftest.WriteLine(mp.Key + " : " + mp.Value + " : " + typer[mp.Key]);
                                }
                                if (bloud)
                                {
                                    ftest.WriteLine("Code block: " + Environment.NewLine + codenode.InnerText);
                                }
                                ftest.Flush();

                                // lets try to process the lines of code
                                string reg = "\\r?\\n";
                                string[] listLines = Regex.Split(codenode.InnerText, reg);
                                if (bloud)
                                {
                                    ftest.WriteLine("Lines: " + listLines.Length.ToString());
                                }
                                ftest.Flush();
                                foreach (string code1 in listLines)
                                {
                                    if (bloud)
                                    {
                                        ftest.WriteLine("Entered with library line: " + code1);
                                    }
                                    ftest.Flush();
                                    string codex = code1;
                                    // Library code is uppercased before tokenizing, so its
                                    // parameter names match the uppercased matcher keys whatever
                                    // case the library uses. Lines that are blank after trimming
                                    // are skipped.
                                    codex = codex.ToUpper();
                                    codex = codex.Trim();
                                    if (bloud)
                                    {
                                        ftest.WriteLine("Now with library line: " + codex);
                                    }
                                    ftest.Flush();
                                    if (codex.Length != 0)
                                    {
                                        // Index of the opcode in si. It is 0, or 1 when the
                                        // library line starts with a label followed by more
                                        // tokens.
                                        int labeloffset = 0;
                                        LineParse plibcode = new LineParse();
                                        if (bloud)
                                        {
                                            plibcode.set_bloud();
                                        }
                                        TextReader tlib = new StringReader(codex);
                                        var libcodetok = plibcode.Tokenize(tlib);
                                        if (bloud)
                                        {
                                            ftest.WriteLine("Parsing library line: " + code1);
                                        }
                                        List<LineParse.Token> si = new List<LineParse.Token>();

                                        foreach (var t in libcodetok)
                                        {
                                            si.Add(new LineParse.Token(t.Type, t.Value));
                                        }

                                        // ok... we are back in with libcodetok having the tokens for lib code
                                        if (si.Count() > 0)
                                        {
                                            tval = si[0];
                                            if (tval.Type != LineParse.TokenType.Empty)
                                            {
                                                if (bloud)
                                                {
                                                    ftest.Flush();
                                                }


                                                tval = si[0];
                                                // Dispatch on the first token. An Empty line writes
                                                // nothing. Line and block comments fall to the
                                                // bottom, where only their first token is written. A
                                                // directive goes to the directive branch after this
                                                // block. Anything else is an instruction, handled up
                                                // to its continue.
                                                if (tval.Type != LineParse.TokenType.LineComment)
                                                {
                                                    tval = si[0];
                                                    if (tval.Type != LineParse.TokenType.BlockComment)
                                                    {
                                                        tval = si[0];
                                                        if (tval.Type != LineParse.TokenType.Directive)
                                                        {
                                                            tval = si[0];
                                                            if (tval.Type == LineParse.TokenType.Label)
                                                            {
                                                                tval = si[0];
                                                                string temp = tval.Value.Trim();
                                                                int index = 0;
                                                                tval = si[0];
                                                                string ttemp00 = temp.Substring(index, tval.Value.Trim().Count() - 1);

                                                                LineParse.Token tempor = si[0];
                                                                tempor.Value = ttemp00 + "_" + linenum.ToString() + ": ";
                                                                si[0] = tempor;

                                                                // A label alone on its line is written by itself,
                                                                // and the rest of the instruction handling is
                                                                // skipped.
                                                                if (si.Count() > 1)
                                                                {
                                                                    labeloffset++;
                                                                }
                                                                else
                                                                {
                                                                    tval = si[0];
                                                                    fwrite.WriteLine(tval.Value);
                                                                    continue;
                                                                }
                                                            }
                                                            tval = si[labeloffset];
                                                            if (labellist.Contains(tval.Value.Trim()))
                                                            {
                                                                // Scans from the end, so only the last Param token
                                                                // is suffixed: "JZ ACC, LOOP" expanded from line 12
                                                                // becomes "JZ ACC, LOOP_12", matching the renamed
                                                                // label. A parameter is left for the substitution
                                                                // below, so it becomes the caller's label as given.
                                                                for (int i = si.Count() - 1; i > labeloffset; i--)
                                                                {
                                                                    tval = si[i];
                                                                    if (tval.Type == LineParse.TokenType.Param)
                                                                    {
                                                                        LineParse.Token lpt = si[i];
                                                                        tval = si[i];
                                                                        lpt.Value = matcher.ContainsKey(tval.Value.Trim()) ? tval.Value.Trim() : tval.Value.Trim() + "_" + linenum.ToString();
                                                                        si[i] = lpt;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            tval = si[labeloffset];
                                                            if (wlabellist.Contains(tval.Value.Trim()))
                                                            {
                                                                string ttemp0;
                                                                tval = si[labeloffset + 1];

                                                                if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                {
                                                                    tval = si[labeloffset + 1];
                                                                    string temp = tval.Value;
                                                                    int index = 0;
                                                                    tval = si[labeloffset + 1];
                                                                    ttemp0 = temp.Substring(index, tval.Value.Length - 1);
                                                                }
                                                                else
                                                                {
                                                                    tval = si[labeloffset + 1];
                                                                    ttemp0 = tval.Value;
                                                                }
                                                                // memlist.Contains is case-sensitive, which works
                                                                // here because both the .MEM line and this line were
                                                                // uppercased before tokenizing.
                                                                if (memlist.Contains(ttemp0.Trim()))
                                                                {
                                                                    foreach (string ss in memlist)
                                                                    {
                                                                        if (ss.Equals(ttemp0, System.StringComparison.OrdinalIgnoreCase))
                                                                        {
                                                                            ttemp0 = ttemp0 + "_" + linenum.ToString();
                                                                            tval = si[labeloffset + 1];
                                                                            if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                            {
                                                                                ttemp0 = ttemp0 + si[labeloffset + 1].Value.Substring(si[labeloffset + 1].Value.Length - 1);
                                                                            }
                                                                            LineParse.Token tempor = si[labeloffset + 1];
                                                                            tempor.Value = ttemp0;
                                                                            si[labeloffset + 1] = tempor;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            tval = si[labeloffset];
                                                            // The same renaming, applied to the second operand
                                                            // (labeloffset + 2) of the opcodes in xlabellist.
                                                            // Such a line needs at least two tokens after the
                                                            // opcode.
                                                            if (xlabellist.Contains(tval.Value.Trim()))
                                                            {
                                                                string ttemp0;
                                                                tval = si[labeloffset + 2];
                                                                if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                {
                                                                    tval = si[labeloffset + 2];
                                                                    string temp = tval.Value;
                                                                    int index = 0;
                                                                    tval = si[labeloffset + 2];
                                                                    ttemp0 = temp.Substring(index, tval.Value.Length - 1);
                                                                }
                                                                else
                                                                {
                                                                    tval = si[labeloffset + 2];
                                                                    ttemp0 = tval.Value;
                                                                }
                                                                if (memlist.Contains(ttemp0.Trim()))
                                                                {
                                                                    foreach (string ss in memlist)
                                                                    {
                                                                        if (ss.Equals(ttemp0, System.StringComparison.OrdinalIgnoreCase))
                                                                        {
                                                                            ttemp0 = ttemp0 + "_" + linenum.ToString();
                                                                            tval = si[labeloffset + 2];
                                                                            if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                            {
                                                                                ttemp0 = ttemp0 + si[labeloffset + 2].Value.Substring(si[labeloffset + 2].Value.Length - 1);
                                                                            }
                                                                            LineParse.Token tempor = si[labeloffset + 2];
                                                                            tempor.Value = ttemp0;
                                                                            si[labeloffset + 2] = tempor;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // Runs over every token after the opcode. An
                                                            // expression token is rewritten first. Then the
                                                            // whole token, minus any trailing # or !, is looked
                                                            // up in matcher. A token already renamed above, such
                                                            // as BUF_12, is no key, so it is not renamed again.
                                                            tlog = "";
                                                            for (int i = (labeloffset + 1); i < si.Count(); i++)
                                                            {
                                                                string ttemp0;
                                                                tval = si[i];
                                                                // Comment tokens that happen to hold an operator
                                                                // character are left alone.
                                                                if (tval.Value.IndexOfAny(mathops.ToCharArray()) >= 0)
                                                                {
                                                                    tval = si[i];
                                                                    if (tval.Type != LineParse.TokenType.LineComment)
                                                                    {
                                                                        tval = si[i];
                                                                        if (tval.Type != LineParse.TokenType.BlockComment)
                                                                        {
                                                                            bool append = false;
                                                                            tval = si[i];
                                                                            string ttemp3 = tval.Value;
                                                                            // A trailing .L or .U, in either case, is taken off
                                                                            // before tokenizing and its original two characters
                                                                            // are put back afterwards. ADDR+4.U is therefore
                                                                            // tokenized as ADDR+4 and still ends in .U.
                                                                            if (ttemp3.ToUpper().EndsWith(".L") || ttemp3.ToUpper().EndsWith(".U"))
                                                                            {
                                                                                ttemp3 = ttemp3.Substring(0, ttemp3.Length - 2);
                                                                                append = true;
                                                                            }

                                                                            ShuntingYard shunter = new ShuntingYard();
                                                                            if (bloud)
                                                                            {
                                                                                shunter.set_bloud();
                                                                            }
                                                                            TextReader stext2 = new StringReader(ttemp3);
                                                                            var lex2 = shunter.Tokenize(stext2);
                                                                            shunter.ShuntingYardParse(lex2);
                                                                            List<ShuntingYard.Token> si2 = new List<ShuntingYard.Token>();
                                                                            // The new value is the Tokenize output joined with
                                                                            // nothing between the tokens. Each Variable goes
                                                                            // through matchname, which keeps a trailing # or !,
                                                                            // and one with no matcher entry keeps its own text.
                                                                            // With GAIN bound to K0, the tokens GAIN, * and 2
                                                                            // give K0*2.
                                                                            foreach (var v2 in lex2)
                                                                            {
                                                                                if (bloud)
                                                                                {
                                                                                    Console.WriteLine("Equ Token: " + v2.ToString());
                                                                                }
                                                                                if (v2.Type.Equals(ShuntingYard.TokenType.Variable))
                                                                                {
                                                                                    if (matchname(v2.Value) != null)
                                                                                    {
                                                                                        if (bloud)
                                                                                        {
                                                                                            Console.WriteLine("Replacing: " + matchname(v2.Value));
                                                                                        }
                                                                                        tlog = tlog + " -- matching " + v2.ToString() + " with " + matchname(v2.Value);
                                                                                        si2.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Variable, matchname(v2.Value)));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        si2.Add(new ShuntingYard.Token(v2.Type, v2.Value));
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    si2.Add(new ShuntingYard.Token(v2.Type, v2.Value));
                                                                                }
                                                                            }

                                                                            ttemp0 = "";
                                                                            foreach (ShuntingYard.Token v2 in si2)
                                                                            {
                                                                                ttemp0 = ttemp0 + v2.Value;
                                                                            }
                                                                            if (append)
                                                                            {
                                                                                ttemp0 = ttemp0 + si[i].Value.Substring(si[i].Value.Length - 2);
                                                                                append = false;
                                                                            }
                                                                            LineParse.Token ttemp = si[i];
                                                                            ttemp.Value = ttemp0;
                                                                            si[i] = ttemp;
                                                                            if (bloud)
                                                                            {
                                                                                Console.WriteLine("Completed equ " + ttemp0);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                tval = si[i];
                                                                if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                {
                                                                    tval = si[i];
                                                                    string temp = tval.Value;
                                                                    int index = 0;
                                                                    tval = si[i];
                                                                    ttemp0 = temp.Substring(index, tval.Value.Length - 1);
                                                                }
                                                                else
                                                                {
                                                                    tval = si[i];
                                                                    ttemp0 = tval.Value;
                                                                }
                                                                // A token that is exactly a parameter or .MEM name,
                                                                // optionally with # or !, is replaced by its matcher
                                                                // value with the suffix kept: with IN bound to ADC0,
                                                                // IN# becomes ADC0#. Every matcher key also has a
                                                                // typer entry, so the log lookup always finds a
                                                                // type.
                                                                if (matcher.ContainsKey(ttemp0.Trim()))
                                                                {
                                                                    tlog = tlog + " -- matching " + ttemp0.Trim() + " with " + matcher[ttemp0.Trim()] + " type " + typer[ttemp0.Trim()];
                                                                    tval = si[i];
                                                                    if (tval.Value.EndsWith("#") || tval.Value.EndsWith("!"))
                                                                    {
                                                                        LineParse.Token tempor = si[i];
                                                                        string str = matcher[ttemp0.Trim()];
                                                                        tval = si[i];
                                                                        string str2 = tval.Value;
                                                                        tval = si[i];
                                                                        tempor.Value = str + str2.Substring(tval.Value.Length - 1);
                                                                        si[i] = tempor;
                                                                    }
                                                                    else
                                                                    {
                                                                        LineParse.Token tempor = si[i];
                                                                        tempor.Value = matcher[ttemp0.Trim()];
                                                                        si[i] = tempor;
                                                                    }
                                                                }
                                                            }
                                                            numlibparms = si.Count();
                                                            // Writes the tokens separated by tabs, drops comment
                                                            // tokens, and puts a comma after a Param that is
                                                            // followed by another Param. For OP, ACC, K0, where
                                                            // ACC and K0 are Params, the output is OP, tab, ACC,
                                                            // comma, tab, K0.
                                                            for (int j = 0; j < si.Count; j++)
                                                            {
                                                                tval = si[j];
                                                                if (tval.Type != LineParse.TokenType.LineComment)
                                                                {
                                                                    tval = si[j];
                                                                    if (tval.Type != LineParse.TokenType.BlockComment)
                                                                    {
                                                                        if (j > 0)
                                                                        {
                                                                            tval = si[j - 1];
                                                                            if (tval.Type == LineParse.TokenType.Param)
                                                                            {
                                                                                tval = si[j];
                                                                                if (tval.Type == LineParse.TokenType.Param)
                                                                                {
                                                                                    fwrite.Write(",");
                                                                                }
                                                                            }
                                                                            fwrite.Write('\t');
                                                                        }
                                                                        tval = si[j];
                                                                        fwrite.Write(tval.Value);
                                                                    }
                                                                }
                                                            }
                                                            if (bloud)
                                                            {
                                                                Console.WriteLine("Line written to newfile");
                                                            }
                                                            // Every expanded instruction line ends with a //
                                                            // comment naming the library, the subroutine and
                                                            // each substitution logged in tlog, so the .fxo
                                                            // shows where each line came from.
                                                            fwrite.WriteLine("\t// Library: \"" + tlist[offset].Value + "\" Subroutine: \"" + tlist[offset + 1].Value + "\"" + tlog);
                                                            fwrite.Flush();


                                                            continue;
                                                        }

                                                        // directive processing: .MEM, .SREG, .MREG, .CREG and .EQU
                                                        tlog = "";
                                                        // A value holding an expression gets its parameters
                                                        // substituted the same way as instruction operands.
                                                        if (si.Count() > 2 && si[2].Value.IndexOfAny(mathops.ToCharArray()) >= 0)
                                                        {
                                                            LineParse.Token texpr = si[2];
                                                            texpr.Value = string.Concat(new ShuntingYard().Tokenize(new StringReader(texpr.Value)).Select(v2 => v2.Type == ShuntingYard.TokenType.Variable ? matchname(v2.Value) ?? v2.Value : v2.Value));
                                                            si[2] = texpr;
                                                        }
                                                        tval = si[0];
                                                        if (tval.Value.StartsWith(".MEM", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            tval = si[1];
                                                            memlist.Add(tval.Value.Trim());
                                                            tval = si[1];
                                                            tval = si[1];
                                                            // A .MEM name that repeats a parameter name or an
                                                            // earlier .MEM name in the same sub makes
                                                            // Dictionary.Add throw.
                                                            matcher.Add(tval.Value.Trim(), tval.Value.Trim() + "_" + linenum.ToString());
                                                            tval = si[1];
                                                            tval = si[1];
                                                            typer.Add(tval.Value.Trim(), "Internal mem");
                                                            tval = si[1];
                                                            tval = si[1];
                                                            descr.Add(tval.Value.Trim(), "");
                                                            LineParse.Token tempor = si[1];
                                                            tval = si[1];
                                                            tempor.Value = tval.Value.Trim() + "_" + linenum.ToString();
                                                            si[1] = tempor;
                                                            tval = si[2];
                                                            // The size token may itself be a parameter name,
                                                            // which lets a caller pass a buffer length. It is
                                                            // then replaced by the caller's argument.
                                                            if (matcher.ContainsKey(tval.Value.Trim()))
                                                            {
                                                                tlog = tlog + " -- matching " + si[2].Value.Trim() + " with " + matcher[si[2].Value.Trim()] + " type " + typer[si[2].Value.Trim()];
                                                                tempor = si[2];
                                                                tempor.Value = matcher[si[2].Value.Trim()];
                                                                si[2] = tempor;
                                                            }
                                                            // Directive tokens are written separated by single
                                                            // spaces, with no commas, followed by the same
                                                            // source comment as instructions.
                                                            foreach (var i3 in si)
                                                            {
                                                                fwrite.Write(i3.Value + " ");
                                                            }
                                                            tval = tlist[offset];
                                                            tval = tlist[offset + 1];
                                                            fwrite.WriteLine("\t// Library: \"" + tlist[offset].Value + "\" Subroutine: \"" + tlist[offset + 1].Value + "\"" + tlog);
                                                        }
                                                        else
                                                        {
                                                            tval = si[0];
                                                            // Only .SREG, .MREG, .CREG and .EQU pass, besides
                                                            // .MEM. The test is a prefix match ignoring case.
                                                            // Any other directive closes all three files and
                                                            // exits with 1.
                                                            if ((!tval.Value.StartsWith(".SREG", StringComparison.InvariantCultureIgnoreCase)) && (!tval.Value.StartsWith(".MREG", StringComparison.InvariantCultureIgnoreCase)) && (!tval.Value.StartsWith(".CREG", StringComparison.InvariantCultureIgnoreCase)) && (!tval.Value.StartsWith(".EQU", StringComparison.InvariantCultureIgnoreCase)))
                                                            {
                                                                ftest.WriteLine("ERROR: Unsupported directive in library macro: " + si[0].Value + " in Library: \"" + tlist[offset].Value + "\" Subroutine: \"" + tlist[offset + 1].Value + "\"");
                                                                System.Console.WriteLine("ERROR: Unsupported directive in library macro: " + si[0].Value + " in Library: \"" + tlist[offset].Value + "\" Subroutine: \"" + tlist[offset + 1].Value + "\"");
                                                                file.Close();
                                                                ftest.Close();
                                                                fwrite.Close();
                                                                Environment.Exit(1);
                                                            }
                                                            // As with .MEM, the third token is replaced when it
                                                            // is a parameter name. A directive with fewer than
                                                            // three tokens makes this index throw.
                                                            tval = si[2];
                                                            if (matcher.ContainsKey(tval.Value.Trim()))
                                                            {
                                                                tlog = tlog + " -- matching " + si[2].Value.Trim() + " with " + matcher[si[2].Value.Trim()] + " type " + typer[si[2].Value.Trim()];
                                                                LineParse.Token tempor = si[2];
                                                                tempor.Value = matcher[si[2].Value.Trim()];
                                                                si[2] = tempor;
                                                            }
                                                            foreach (var i3 in si)
                                                            {
                                                                fwrite.Write(i3.Value + " ");
                                                            }
                                                            tval = tlist[offset];
                                                            tval = tlist[offset + 1];
                                                            fwrite.WriteLine("\t// Library: \"" + tlist[offset].Value + "\" Subroutine: \"" + tlist[offset + 1].Value + "\"" + tlog);
                                                        }

                                                        fwrite.Flush();
                                                        ftest.Flush();

                                                        continue;
                                                    }
                                                }
                                                tval = si[0];
                                                // Reached by line and block comments from library
                                                // code. Only the first token is written, so a
                                                // comment goes out as it was tokenized, already
                                                // uppercased.
                                                fwrite.WriteLine(tval.Value.ToString());
                                            }
                                        }


                                    }
                                }
                            }
                        }
                        // A call whose subroutine name matched no sub in the library stops the
                        // run. The error is written to the listing only.
                        if (!foundlib)
                        {
                            ftest.WriteLine("ERROR: Failed to find subroutine " + tlist[offset + 1].Value + " in library " + tlist[offset].Value);
                            file.Close();
                            ftest.Close();
                            fwrite.Close();
                            Environment.Exit(1);
                        }
                        else
                        {
                            // Closes each expansion with a marker naming the library and
                            // subroutine, followed by a blank line.
                            fwrite.WriteLine("// end inclusion library " + tlist[offset].Value + " --  subroutine " + tlist[offset + 1].Value + Environment.NewLine);
                            fwrite.Flush();
                            ftest.Flush();
                        }
                    }
                    else
                    {
                        // normal code that does not have any library
                        if (bloud)
                        {
                            ftest.WriteLine(line);
                        }

                        // Ordinary lines are written with tabs between tokens and a comma after a
                        // Param that is followed by another Param. Lines that start with a
                        // directive get no commas, so their operands stay tab-separated.
                        for (int i = 0; i < tlist.Count(); i++)
                        {
                            if ((i > 0))
                            {
                                tval = tlist[i - 1];
                                if (tval.Type == LineParse.TokenType.Param)
                                {
                                    tval = tlist[i];
                                    if (tval.Type == LineParse.TokenType.Param)
                                    {
                                        tval = tlist[0];
                                        if (tval.Type != LineParse.TokenType.Directive)
                                        {
                                            fwrite.Write(",");
                                        }
                                    }
                                }
                                fwrite.Write('\t');
                            }
                            tval = tlist[i];
                            // Ordinary source is uppercased, the same as expanded library code, so
                            // the output has one case throughout. A block comment goes out as
                            // "//" lines, the comment form the assembler reads.
                            fwrite.Write(tval.Type == LineParse.TokenType.BlockComment ? "//" + tval.Value.ToUpper().Replace(Environment.NewLine, Environment.NewLine + "//") : tval.Value.ToUpper());
                        }
                        fwrite.Write(Environment.NewLine);
                    }
                }
            }
        }

        // Close flushes the listing and output writers, so everything written so far reaches disk
        // on a normal finish.
        ftest.WriteLine(Environment.NewLine + "End processing at " + DateTime.Now.ToString("dd MMMM yyyy H:mm:ss zzz"));
        ftest.Close();
        file.Close();
        fwrite.Close();

        // end preprocessor
    }

    /// <summary>
    /// Prints usage to the console. progname is the file name of the process's main module, and the
    /// example path depends on iswindows. It reads asmrel and iswindows, which Main sets before it
    /// can call this.
    /// </summary>
    private static void help()
    {
        string progname = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
        Console.Write("FXCore Preprocessor " + asmrel + " Help" + Environment.NewLine);
        Console.Write("Usage: " + progname + " -l LibraryPath filename OR -d library_file.fxl" + Environment.NewLine);
        Console.Write("-l LibraryPath : Set the path to the .fxl libraries" + Environment.NewLine);
        Console.Write("After assembly the preprocessor will write a .fpl file showing any errors and a new source file in the form filename.fxo." + Environment.NewLine);
        if (iswindows)
        {
            Console.Write("Example: " + progname + " -l C:\\Users\\name\\FXCoreLibs my_prg.fxc" + Environment.NewLine);
        }
        else
        {
            Console.Write("Example: " + progname + " -l /Users/path/to/libs/FXCoreLibs my_prg.fxc" + Environment.NewLine);
        }

        Console.Write("will result in the files my_prg.fpl and my_prg.fxo being generated which can then be run through the assembler" + Environment.NewLine);
        Console.WriteLine("-d library_file.fxl : Dump the name, description, subroutines and parameters from a library file.");
    }
}
