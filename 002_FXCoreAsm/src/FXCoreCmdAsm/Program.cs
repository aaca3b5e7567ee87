/*
 * Parses command-line options and then assembles an FXCore source file into a listing, plus
 * optional Intel HEX and C-array files, or loads an existing HEX file, and can push the result to
 * a chip over I2C through an FT260 USB-HID bridge. Main stores each option in the shared static
 * fields and then runs exactly one path: exitexit, GetSerialNum, GetChipStatus, asm_it or hex_it.
 * The download paths, hex_it and write_fxcore_ram, follow one sequence. They open the bridge with
 * open_ft260_HID, send A5 5A plus the device address, then send the MREG, CREG, SFR and program
 * blocks, each as a two-byte command followed by FT260_HID_I2CMaster_Big_Write. They finish with
 * 5A A5 before closing the stream. write_hex_file places the four blocks at HEX addresses 0x0000,
 * 0x0800, 0x1000 and 0x1800, and hex_it sorts records back into blocks using those same ranges.
 * Exit code 0 means success, 1 means an argument, file or HEX-path error, 2 means a RAM-run
 * failure and 3 means a flash-write failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibGIS.Net;
using System.IO;
using HidSharp;
using FXCore;
using FXCoreAsm;
using System.Threading;
using System.Runtime.InteropServices;

namespace FXCoreCmdAsm
{
    class Program
    {
        /// <summary>
        /// Target program slot for -p and -x. The argument loop rejects anything outside 0 to 15,
        /// and the value is later masked with 0x0F into the low nibble of the 0x0Cxx write command.
        /// </summary>
        static int prgnum;
        /// <summary>
        /// Set from the last command-line argument after option parsing. It is the source file for
        /// assembly, or the input HEX file when -x is used.
        /// </summary>
        static string filename;
        /// <summary>
        /// Listing path, derived from filename by swapping the extension to .lst. The assembler's
        /// output and the start/end banners all go into this one file.
        /// </summary>
        static String outfile;
        static String hexfile;
        static String cfile;
        /// <summary>
        /// Type prefixes taken from the two words after -c. spre is placed before the size array
        /// and apre before the four data arrays in the generated header.
        /// </summary>
        static string spre;
        static string apre;
        /// <summary>
        /// Receives the 32-bit serial number from GetSerialNum for the -s option. It is printed as
        /// eight upper-case hex digits.
        /// </summary>
        static int ser_num;
        /// <summary>
        /// Human-readable CPU description chosen once in Main. It is printed by -osdata and written
        /// into the listing header.
        /// </summary>
        static string myarch;

        /// <summary>
        /// Build string shown in the help text and the listing header.
        /// </summary>
        static string asmrel;

        /// <summary>
        /// Output selectors for -a and -c. They are only read by asm_it, so they have no effect on
        /// the -x path.
        /// </summary>
        static bool makehex = false;
        static bool makec = false;

        /// <summary>
        /// Run-from-RAM options. -r passes method 0 to write_fxcore_ram, which waits for a key and
        /// then restores the chip. -re passes method 2, which leaves the chip running from RAM.
        /// </summary>
        static bool ramrun = false;
        static bool ramrunexit = false;

        /// <summary>
        /// Set by -p and requires prgnum. After assembly, asm_it calls write_fxcore_ram with method
        /// 1 to commit the program to a flash slot.
        /// </summary>
        static bool writeprg = false;

        /// <summary>
        /// -x sets writehex and clears asmprg, so Main calls hex_it on an existing HEX file instead
        /// of assembling.
        /// </summary>
        static bool writehex = false;
        static bool asmprg = true;

        /// <summary>
        /// Query-only options. Main handles -s and -stat/-statno before the option-conflict check
        /// and before checking that the file exists, so these paths never read the file.
        /// </summary>
        static bool sn = false;
        static bool stat = false;
        /// <summary>
        /// Chosen by -stat (true) or -statno (false). It decides whether GetChipStatus first sends
        /// the programming-mode entry bytes.
        /// </summary>
        static bool do_stat_open = true;

        /// <summary>
        /// Reset for each argument and set by any recognised option. An argument that is still
        /// unrecognised is accepted only in the last position, where it is treated as the file
        /// name.
        /// </summary>
        static bool foundarg = false;

        /// <summary>
        /// 7-bit I2C address of the target. It defaults to 0x30, and -i can replace it with a value
        /// parsed from hex. Callers cast it to byte, so only the low 8 bits reach the bridge.
        /// </summary>
        static int dev_addr = 0x30;

        /// <summary>
        /// Set by -ee. Main then calls exitexit and quits before reading any file name, so any
        /// other options given with it have no effect.
        /// </summary>
        static bool do2exit = false;

        /// <summary>
        /// Exactly one of these is set by Main, or none on an unrecognised OS. They select the
        /// listing platform label, the help executable name, and the USB interface substring used
        /// by open_ft260_HID.
        /// </summary>
        static bool isosx = false;
        static bool iswindows = false;
        static bool islinux = false;

        /// <summary>
        /// Verbose switch set by -bloud. It only adds console tracing in open_ft260_HID,
        /// FT260_HID_I2CMaster_Big_Write and GetSerialNum.
        /// </summary>
        static bool bloud = false;    //for init only

        /// <summary>
        /// Sequence: detect OS and CPU, handle the no-argument and lone -h cases, and walk the
        /// arguments to set flags. Then the immediate actions (-ee, -s, -stat) run, the run options
        /// are checked for conflicts, the file must exist, the output names are derived, and
        /// finally either assembly or HEX download runs. Every path ends through Environment.Exit.
        /// </summary>
        static void Main(string[] args)
        {
            asmrel = "2.4.2.0"; //Use this version in bin file path

            // With the invariant culture, number formatting and parsing, and the month names in
            // the listing timestamps, are the same on every machine locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            //Figure out our OS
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

            // The Arm64 test is combined with isosx first so that Apple Silicon gets its own
            // label. Any other Arm64 host falls through to the plain "Arm64" branch.
            if (RuntimeInformation.OSArchitecture == Architecture.Arm64 && isosx == true)
            {
                myarch = "M1/Apple Silicon";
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


            // With no arguments only a pointer to -h is printed, and the program exits with code
            // 0.
            if (args.Length.Equals(0))
            {
                Console.Write("For help use: ");
                if (isosx)
                {
                    Console.WriteLine("FXCoreAsmMac -h");
                }
                else
                {
                    Console.WriteLine("FXCoreAsm -h");
                }
                Environment.Exit(0);
            }

            if (args.Count().Equals(1) && (args[0].Equals("-h", StringComparison.InvariantCultureIgnoreCase)))
            {
                help();
                Environment.Exit(0);
            }

            //Decode command line args
            for (int i = 0; i < args.Count(); i++)
            {
                // foundarg is cleared here so the unknown-argument check at the bottom of the loop
                // judges only the current argument.
                foundarg = false;
                if (args[i].Equals("-h", StringComparison.InvariantCultureIgnoreCase))
                {
                    help();
                    Environment.Exit(0);
                }

                // -osdata prints OS and CPU details and exits at once, wherever it appears in the
                // argument list.
                if (args[i].Equals("-osdata", StringComparison.InvariantCultureIgnoreCase))
                {
                    OperatingSystem os = System.Environment.OSVersion;
                    Console.WriteLine("Current OS Information:\n");
                    Console.WriteLine("Platform: {0:G}", os.Platform);
                    Console.WriteLine("Version String: {0}", os.VersionString);
                    Console.WriteLine("Version Information:");
                    Console.WriteLine("   Major: {0}", os.Version.Major);
                    Console.WriteLine("   Minor: {0}", os.Version.Minor);
                    Console.WriteLine("Service Pack: '{0}'", os.ServicePack);
                    Console.WriteLine("CPU: " + myarch);
                    Environment.Exit(0);
                    
                }

                if (args[i].Equals("-bloud", StringComparison.InvariantCultureIgnoreCase))
                {
                    bloud = true;
                    foundarg = true;
                }

                if (args[i].Equals("-a", StringComparison.InvariantCultureIgnoreCase))
                {
                    makehex = true;
                    foundarg = true;
                }

                // -c consumes the next two arguments as prefixes. For "-c u16 u16 my.fxc", i goes
                // from 0 to 2 and the continue moves it to 3, the file name. For "-c u16 my.fxc",
                // i+2 = 2 is not less than 3 arguments, so the program exits with code 1.
                if (args[i].Equals("-c", StringComparison.InvariantCultureIgnoreCase))
                {
                    makec = true;
                    foundarg = true;

                    //check and make sure we have two more parameters
                    if (i + 2 >= args.Count())
                    {
                        Console.WriteLine("ERROR: Invalid number of arguments or missing strings for -c command");
                        Environment.Exit(1);
                    }
                    spre = args[i + 1];
                    apre = args[i + 2];
                    i = i + 2;
                    
                    continue;
                    
                }

                if (args[i].Equals("-r", StringComparison.InvariantCultureIgnoreCase))
                {
                    ramrun = true;
                    foundarg = true;
                }

                if (args[i].Equals("-re", StringComparison.InvariantCultureIgnoreCase))
                {
                    ramrunexit = true;
                    foundarg = true;
                }

                if (args[i].Equals("-ee", StringComparison.InvariantCultureIgnoreCase))
                {
                    do2exit = true;
                    foundarg = true;
                }

                // -p consumes one following argument as the slot number. The continue skips the
                // unknown-argument check, so that number is never mistaken for an option.
                if (args[i].Equals("-p", StringComparison.InvariantCultureIgnoreCase))
                {
                    writeprg = true;
                    foundarg = true;

                    //check and make sure we have one more parameters
                    if (i + 1 >= args.Count())
                    {
                        Console.WriteLine("ERROR: Invalid number of arguments or missing program number for -p command");
                        Environment.Exit(1);
                    }

                    // Both a non-numeric value and a number outside 0 to 15 end the program with
                    // code 1. For example, "-p 16" fails the range check and "-p x" fails the
                    // parse.
                    if (int.TryParse(args[i + 1], out prgnum))
                    {
                        if (prgnum < 0 | prgnum > 15)
                        {
                            Console.WriteLine("ERROR: Invalid program number for -p command");
                            Environment.Exit(1);
                        }
                        writeprg = true;
                        i++;
                        continue;
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Unable to parse number for -p command");
                        Environment.Exit(1);
                    }

                }

                // -i requires a hex value with a 0x or 0X prefix. "-i 0x31" strips the prefix and
                // parses "31" as hex, giving dev_addr = 49.
                if (args[i].Equals("-i", StringComparison.InvariantCultureIgnoreCase))
                {
                    foundarg = true;
                    //check and make sure we have one more parameters
                    //We're expecting a hex number
                    if (i + 1 >= args.Count())
                    {
                        Console.WriteLine("ERROR: Invalid number of arguments or missing value for -i command");
                        Environment.Exit(1);
                    }

                    // int.Parse throws on text that is not hex after the prefix, such as "0xZZ".
                    // Only a missing prefix gets the printed error message.
                    if (args[i + 1].StartsWith("0X", StringComparison.InvariantCultureIgnoreCase))
                    {
                        dev_addr = int.Parse(args[i + 1].Substring(2), System.Globalization.NumberStyles.HexNumber);
                        i++;
                        continue;
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Invalid value for -i command");
                        Environment.Exit(1);
                    }

                }

                // -x switches the program to HEX-download mode by clearing asmprg. It takes a slot
                // number validated the same way as -p.
                if (args[i].Equals("-x", StringComparison.InvariantCultureIgnoreCase))
                {
                    writehex = true;
                    asmprg = false;
                    foundarg = true;

                    //check and make sure we have one more parameters
                    if (i + 1 >= args.Count())
                    {
                        Console.WriteLine("ERROR: Invalid number of arguments or missing program number for -x command");
                        Environment.Exit(1);
                    }

                    if (int.TryParse(args[i + 1], out prgnum))
                    {
                        if (prgnum < 0 | prgnum > 15)
                        {
                            Console.WriteLine("ERROR: Invalid program number for -x command");
                            Environment.Exit(1);
                        }
                        i++;
                        continue;
                    }
                    else
                    {
                        Console.WriteLine("ERROR: Unable to parse number for -x command");
                        Environment.Exit(1);
                    }
                }

                if (args[i].Equals("-s", StringComparison.InvariantCultureIgnoreCase))
                {
                    sn = true;
                    foundarg = true;
                }

                // -stat and -statno both set stat. Whichever appears later decides do_stat_open.
                if (args[i].Equals("-stat", StringComparison.InvariantCultureIgnoreCase))
                {
                    stat = true;
                    do_stat_open = true;
                    foundarg = true;
                }

                if (args[i].Equals("-statno", StringComparison.InvariantCultureIgnoreCase))
                {
                    stat = true;
                    do_stat_open = false;
                    foundarg = true;
                }

                //If we don't recognize the option and it's not the last option then 
                //error out
                if ((foundarg == false) & (i != (args.Count() - 1)))
                {
                    // Reached only for an argument that matched no option and is not the last one.
                    // The last argument is always left for Main to use as the file name.
                    Console.WriteLine("ERROR: Invalid parameter: " + args[i].ToString());
                    Environment.Exit(1);
                }


            }

            //special catch for FXCore board if it's left in run from RAM
            if (do2exit)
            {
                // The -ee path needs no file name. exitexit's result is ignored, so this path
                // always exits with code 0.
                exitexit();
                Environment.Exit(0);
            }

            //The last one should be the filename
            filename = args[args.Count() - 1];

            //special catch for querying for serial number
            if (sn)
            {
                // Runs before the conflict and file checks. Success prints the serial as, for
                // example, 0X12345678 and exits 0. Failure exits 1.
                if (GetSerialNum((byte)dev_addr, ref ser_num))
                {
                    Console.WriteLine("0X" + ser_num.ToString("X8"));
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(1);
                }
            }

            //special catch for querying for chip status
            if (stat)
            {
                // Chip status is printed inside GetChipStatus, and its boolean result becomes exit
                // code 0 or 1.
                if (GetChipStatus((byte)dev_addr, do_stat_open))
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(1);
                }

            }


            //First do some error checking on the arguments

            //Make sure we don't have too many run options
            if ((writeprg && ramrun) || (writeprg && writehex) || (writehex && ramrun) || (writeprg && ramrunexit) || (writeprg && writehex) || (writehex && ramrunexit) || (ramrun && ramrunexit))
            {
                // Allows at most one of -p, -r, -re and -x. Any pair among them, such as "-p 2
                // -r", stops the program here with code 1 before any file or device is touched.
                Console.WriteLine("ERROR: Only one of -p, -r, -re or -x may be used");
                Environment.Exit(1);
            }

            //Use a quick dirty way to see if it exists, since the rest of the programs all use File I/O put this alread there
            if (!File.Exists(filename))
            {
                // Applies to both the source file and the -x HEX file, since filename serves as
                // either.
                Console.WriteLine("ERROR: File " + filename + " does not exist");
                Environment.Exit(1);
            }

            //The listing file name use a .lst extension regardless
            outfile = Path.ChangeExtension(filename, ".lst");

            //The HEX output file name same as input but with a .hex extension
            hexfile = Path.ChangeExtension(filename, ".hex");

            //The C output file name same but with a .h extension
            cfile = Path.ChangeExtension(filename, ".h");

            //The main work of assembling
            if (asmprg)
            {
                // Assembly writes the listing and optional outputs and may also download to the
                // device. Exit codes 2 and 3 for device failures come from inside asm_it.
                asm_it();
            }
            else
            {
                // hex_it exits the process itself on most failures. This check covers a false
                // return.
                if (!hex_it(filename, prgnum, dev_addr))
                {
                    Environment.Exit(1);
                }
            }


            //We're done so return 0
            Environment.Exit(0);

        }

        /// <summary>
        /// Writes a header to the listing, closes it, and then lets SymbolTable and Assembler work
        /// from the listing path. It appends an end banner, then writes each output requested by
        /// the flags: HEX, C header, RAM run, RAM run and exit, or flash program. These are built
        /// through an FXCoreIC instance that shares the same symbol table and assembler.
        /// </summary>
        static void asm_it()
        {
            //first write some header junk in a .lst file
            StreamWriter lst_writer = new StreamWriter(outfile);
            lst_writer.WriteLine("********************************************************************************************************");
            lst_writer.WriteLine("*  FXCore Assembler Listing File - CLI version");
            lst_writer.WriteLine("*  Assembler build: " + asmrel);
            lst_writer.Write("*  Platform: ");
            if (iswindows) { lst_writer.Write("Windows "); }
            else if (isosx) { lst_writer.Write("OSX "); ; }
            else if (islinux) { lst_writer.Write( "Linux "); }
            else { lst_writer.Write("Unknown "); }

            // Writes the OS version number and then the CPU label from Main, for example "Windows
            // 10.0.19045.0 - Intel 64-bit".
            lst_writer.Write(Environment.OSVersion.Version);
            lst_writer.WriteLine(" - " + myarch);
            lst_writer.WriteLine("*  Source File: " + filename);
            lst_writer.WriteLine("*  This listing file: " + outfile);
            lst_writer.WriteLine("********************************************************************************************************" +
                Environment.NewLine);
            // The timestamp uses a day, full month name, 24-hour time and UTC offset. The month
            // name comes from the invariant culture set in Main.
            lst_writer.WriteLine("Start assemble at " + DateTime.Now.ToString("dd MMMM yyyy H:mm:ss zzz") + Environment.NewLine);
            // The writer is closed before SymbolTable and Assembler are given the listing path, so
            // they can open the file themselves. The later writer uses append mode so their output
            // is kept.
            lst_writer.Close();
            lst_writer = null;


            //Now any symbols
            SymbolTable mytable = new SymbolTable(filename, outfile);

            //First, load the symbol table file if there is one
            if (!mytable.loadTable())
            {
                // A failed symbol-table load stops the program with code 1 before any assembly is
                // attempted.
                Console.WriteLine("ERROR: Error creating symbol table");
                Environment.Exit(1);
            }

            //then do the assembly using that symbol table
            Assembler myasm = new Assembler(filename, outfile, ref mytable);
            // On an assembly failure the program exits with code 1, and the end banner and all
            // output files are skipped.
            if (!myasm.assemble())
            {
                Console.WriteLine("ERROR: Error assembling code");
                Environment.Exit(1);
            }

            //If all is good close out
            lst_writer = new StreamWriter(outfile, true);
            // Reopened with append set to true, so this banner follows the header and everything
            // written by the symbol table and assembler.
            lst_writer.WriteLine(Environment.NewLine + "End assemble at " + DateTime.Now.ToString("dd MMMM yyyy H:mm:ss zzz"));
            lst_writer.Close();

            //FXCore helper class
            FXCoreIC myfxcore = new FXCoreIC();

            // Each enabled output below works independently. Main's conflict check ensures at most
            // one of the three device options (ramrun, ramrunexit, writeprg) is set.
            if (makehex)
            {
                write_hex_file(ref myfxcore, ref mytable, ref myasm, hexfile);
            }

            if (makec)
            {
                write_c_array_file(ref myfxcore, ref mytable, ref myasm, cfile, spre, apre);
            }

            // Method 0 runs the program from RAM, waits for a key press, then sends the chip back
            // to state 0 and run mode. A failure exits with code 2.
            if (ramrun)
            {
                if (!write_fxcore_ram(ref myfxcore, ref mytable, ref myasm, dev_addr, 0))
                {
                    Console.WriteLine("Error in run from RAM mode");
                    Environment.Exit(2);
                }
            }

            //Put it in run from ram and write it but don't exit that way the board
            //stays in run from ram mode
            //We do something similar to above minus when we hold in RAM command
            //and minus returning to program state 0
            if (ramrunexit)
            {
                // Method 2 starts RAM execution and closes the bridge without sending the state-0
                // or run-mode commands.
                if (!write_fxcore_ram(ref myfxcore, ref mytable, ref myasm, dev_addr, 2))
                {
                    Console.WriteLine("Error in run from RAM and exit mode");
                    Environment.Exit(2);
                }
            }

            if (writeprg)
            {
                // Method 1 sends the four blocks and then the 0x0C00-plus-slot write command. A
                // failure exits with code 3.
                if (!write_fxcore_ram(ref myfxcore, ref mytable, ref myasm, dev_addr, 1, prgnum))
                {
                    Console.WriteLine("Error in write program mode");
                    Environment.Exit(3);
                }
            }


        }

        /// <summary>
        /// Cleanup helper used by hex_it. It sends 0E 00, which exitexit labels as returning to
        /// state 0, and then 5A A5, the return-to-run-mode word. Only the second write's status is
        /// checked and returned.
        /// </summary>
        private static FT260_wrap.FT260_STATUS exit_run(ref HidSharp.HidStream devstream, byte fxc_addr)
        {
            UInt32 bytes_to_send = 2;
            byte[] sendcommand = new byte[4];
            UInt32 bytes_to_write = 0;

            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            // Only the first two of the four buffer bytes are sent, because bytes_to_send is 2.
            byte[] eol_bytes = new byte[2] { 0x0E, 0x00 };
            eol_bytes.CopyTo(sendcommand, 0);
            FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, bytes_to_send, ref bytes_to_write);

            // Overwrites the same two buffer bytes. The first write has already completed, so the
            // reuse is harmless.
            byte[] rc_bytes = new byte[2] { 0x5A, 0xA5 };
            rc_bytes.CopyTo(sendcommand, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, bytes_to_send, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending return to run mode command, error " + rcode + Environment.NewLine);
            }

            // hex_it exits with code 1 when this is not FT260_OK on its success path. Its error
            // paths ignore the value.
            return rcode;
        }

        /// <summary>
        /// Rebuilds the four download blocks from an Intel HEX file, using the address ranges
        /// write_hex_file emits. It then drives the same I2C sequence as write_fxcore_ram, but
        /// always ends with a flash write to slot prgnum. Every failure prints a message, calls
        /// exit_run, closes the stream and exits with code 1, so the method returns only true.
        /// </summary>
        private static bool hex_it(string filename, int prgnum, int dev_addr)
        {

            // Each buffer has a fixed capacity: 4098 bytes for the program, 514 for MREG, 66 for
            // CREG and 50 for SFR. A HEX file holding more bytes for a region makes the copy throw
            // IndexOutOfRangeException.
            byte[] sendbytes = new byte[4098];
            byte[] mregbytes = new byte[514];
            byte[] cregbytes = new byte[66];
            byte[] sfrbytes = new byte[50];

            byte[] readbytes = new byte[64];

            int program_start = 0;
            int mreg_start = 0;
            int creg_start = 0;
            int sfr_start = 0;
            int i;

            ushort command;

            UInt32 bytes_to_write = 0;

            byte[] commbytes = new byte[4];

            // The record made here is only an initial value for lhex. Each loop pass replaces it
            // with the record returned by myhex.Read.
            IntelHex myhex = new IntelHex();
            IntelHexStructure lhex = myhex.NewRecord(0, 0, readbytes, readbytes.Length);

            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            HidSharp.HidStream devstream = null;

            byte status = 0;

            // Repeats Main's existence check, which keeps this method usable on its own.
            if (!File.Exists(filename))
            {
                Console.WriteLine("File does not exist: " + filename);
                Environment.Exit(1);
            }

            StreamReader hexin = new StreamReader(filename);

            //Read the HEX file and load an array
            while (!hexin.EndOfStream)
            {
                // Records are appended to their region buffer in file order, and only the record
                // address picks the region. The offset inside the region is ignored, so the file
                // must list records in ascending order, as write_hex_file produces them.
                lhex = myhex.Read(hexin);
                if (lhex != null)
                {
                    int m = 0; 
                    // Ranges: below 0x800 is MREG, 0x800 to 0xFFF is CREG, 0x1000 to 0x17FF is
                    // SFR, and 0x1800 or above is program. A 64-byte record at 0x0840 is appended
                    // to cregbytes at the current creg_start.
                    if (lhex.address < 0x800)
                    {
                        for (i = mreg_start; i < (mreg_start + lhex.dataLen); i++)
                        {
                            mregbytes[i] = lhex.data[m++];
                        }
                        mreg_start = mreg_start + lhex.dataLen;
                    }

                    if (lhex.address >= 0x800 & lhex.address < 0x1000)
                    {
                        for (i = creg_start; i < (creg_start + lhex.dataLen); i++)
                        {
                            cregbytes[i] = lhex.data[m++];
                        }
                        creg_start = creg_start + lhex.dataLen;
                    }

                    if (lhex.address >= 0x1000 & lhex.address < 0x1800)
                    {
                        for (i = sfr_start; i < (sfr_start + lhex.dataLen); i++)
                        {
                            sfrbytes[i] = lhex.data[m++];
                        }
                        sfr_start = sfr_start + lhex.dataLen;
                    }

                    // The end record that write_hex_file writes has address 0, so it falls into
                    // the MREG branch. Its zero data length adds no bytes.
                    if (lhex.address >= 0x1800)
                    {
                        for (i = program_start; i < (program_start + lhex.dataLen); i++)
                        {
                            sendbytes[i] = lhex.data[m++];
                        }
                        program_start = program_start + lhex.dataLen;
                    }
                }
                else
                {
                    // A null record means the reader failed. Its Status is printed and the program
                    // exits with code 1 before the device is opened.
                    Console.WriteLine("HEX file read error: " + myhex.Status);
                    Environment.Exit(1);
                }
            }

            //open the FT260 HID board
            if (!open_ft260_HID(ref devstream))
            {
                Environment.Exit(1);
            };

            // The three-byte entry sequence is A5, 5A and then the target address itself. The
            // other paths in this file use the same sequence to enter programming mode.
            byte[] enter_bytes = new byte[3] { 0xA5, 0x5A, (byte)dev_addr };
            enter_bytes.CopyTo(commbytes, 0);

            //First we tell the board to go into program mode
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 3, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error setting programming mode, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            // An OK status with fewer than 3 bytes reported written is still treated as a failure.
            if (bytes_to_write != 3)
            {
                Console.WriteLine("Error setting programming mode, bytes written != bytes sent " + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //Get the status of the I2C interface and wait until we're complete
            rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            // From here on every failure first calls exit_run so the chip is not left in
            // programming mode, then closes the stream.
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("There was an error getting the I2C interface status, please check hardware and restart", "Target I2C Status Error");
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            // Polls every 1 ms while status bit 0x01 or 0x40 is set; GetChipStatus reports 0x40 as
            // "I2C bus busy". The counter limits the wait to about 5000 polls, and the sleep makes
            // that roughly 5 seconds.
            i = 0;
            while ((status & 0x41) != 0)
            {
                Thread.Sleep(1);
                i++;
                if (i > 5000) //5 second timeout
                {
                    Console.WriteLine("Time out waiting for response from FXCore, please check hardware and restart", "Target I2C Status Error");
                    exit_run(ref devstream, (byte)dev_addr);
                    FT260_wrap.FT260_HID_Close(devstream);
                    Environment.Exit(1);
                }
                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            }

            // The error bits are checked only when 0x01 is clear and 0x02 is set. Then 0x04 means
            // the address was not acknowledged, 0x08 means data was not acknowledged, and 0x10
            // means arbitration was lost; only the first matching bit is reported.
            if (((status & 0x01) == 0) && ((status & 0x02) != 0))
            {
                if ((status & 0x04) != 0)
                {
                    Console.WriteLine("Slave address was not acknowledged, please check hardware and restart", "Target I2C Status Error");
                    exit_run(ref devstream, (byte)dev_addr);
                    FT260_wrap.FT260_HID_Close(devstream);
                    Environment.Exit(1);
                }
                else if ((status & 0x08) != 0)
                {
                    Console.WriteLine("Data was not acknowledged, please check hardware and restart", "Target I2C Status Error");
                    exit_run(ref devstream, (byte)dev_addr);
                    FT260_wrap.FT260_HID_Close(devstream);
                    Environment.Exit(1);
                }
                else if ((status & 0x10) != 0)
                {
                    Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart", "Target I2C Status Error");
                    exit_run(ref devstream, (byte)dev_addr);
                    FT260_wrap.FT260_HID_Close(devstream);
                    Environment.Exit(1);
                }
            }

            //Write the MREGS
            Thread.Sleep(10);
            // Sent high byte first as 04 7F. The 0x7F low byte is the same value write_fxcore_ram
            // computes for a table of 128 MREG entries (0x0400 + 128 - 1).
            command = 0x0400 | 0x7F;
            byte[] mreg_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            mreg_download_command.CopyTo(commbytes, 0);

            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending MREG download command, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending MREG download command, bytes written != bytes sent " + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            Thread.Sleep(10);
            // The MREG bytes follow their command in a separate transfer. The length sent is the
            // byte count actually gathered from the HEX file, not the buffer size.
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref mregbytes, (UInt32)mreg_start, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending MREGs, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            // The bridge's reported byte total must equal the gathered length exactly. This check
            // is repeated for each block.
            if (bytes_to_write != (UInt32)mreg_start)
            {
                Console.WriteLine("Error sending MREGs, bytes written (" + bytes_to_write + ") != bytes sent (" + mreg_start + ")" + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //Write the CREGS
            Thread.Sleep(10);
            // Sent as 01 0F, the same fixed CREG download command used in write_fxcore_ram.
            command = 0x010F;
            byte[] creg_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            creg_download_command.CopyTo(commbytes, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending CREG download command, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending CREG download command, bytes written != bytes sent " + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            Thread.Sleep(10);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref cregbytes, (UInt32)creg_start, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending CREGs, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != (UInt32)creg_start)
            {
                Console.WriteLine("Error sending CREGs, bytes written (" + bytes_to_write + ") != bytes sent (" + creg_start + ")" + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //Write the SFRs
            Thread.Sleep(10);
            // Sent as 02 0B, the same fixed SFR download command used in write_fxcore_ram.
            command = 0x020B;
            byte[] sfr_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            sfr_download_command.CopyTo(commbytes, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending SFR download command, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending SFR download command, bytes written != bytes sent " + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            Thread.Sleep(10);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sfrbytes, (UInt32)sfr_start, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending SFRs, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != (UInt32)sfr_start)
            {
                Console.WriteLine("Error sending SFRs, bytes written (" + bytes_to_write + ") != bytes sent (" + sfr_start + ")" + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //Write the program bytes
            Thread.Sleep(10);
            // Derived from the program byte count. The last two bytes are excluded, and the rest
            // are counted as four-byte words minus one. For example, 42 bytes gives (42-2)/4 - 1 =
            // 9, so the command is 0x0809 and is sent as 08 09.
            command = (ushort)(0x0800 + (program_start - 2) / 4 - 1);
            byte[] download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            download_command.CopyTo(commbytes, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending program download command, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending program download command, bytes written != bytes sent " + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            Thread.Sleep(10);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, (UInt32)program_start, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending program, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            if (bytes_to_write != (UInt32)program_start)
            {
                Console.WriteLine("Error sending program, bytes written (" + bytes_to_write + ") != bytes sent (" + program_start + ")" + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //At this point everything should be fine, send a write program command
            Thread.Sleep(20);
            // Slot number in the low nibble. For example, prgnum 5 gives 0x0C05, sent as 0C 05.
            // The return code is checked, but the byte count is not checked for this command.
            command = (ushort)(0x0C00 | (prgnum & 0x0F));
            byte[] program_write_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            program_write_command.CopyTo(commbytes, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref commbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending program write command, error " + rcode + Environment.NewLine);
                exit_run(ref devstream, (byte)dev_addr);
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }

            //Now wait for the FLASH to commit data
            Thread.Sleep(200); // now delay for flash programming

            //We need to exit program mode afterwards
            if (exit_run(ref devstream, (byte)dev_addr) != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                // If exit_run fails, exit_run has already printed the error. The stream is still
                // closed before exiting.
                FT260_wrap.FT260_HID_Close(devstream);
                Environment.Exit(1);
            }


            //Close the board
            rcode = FT260_wrap.FT260_HID_Close(devstream);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error closing board connection, error " + rcode + Environment.NewLine);
                Environment.Exit(1);
            }

            // Reached only when every step succeeded, since all failures end the process.
            return true;
        }



        /// <summary>
        /// Prints usage to the console. The executable name is chosen for Windows and macOS; on any
        /// other platform it is left empty in the usage and example lines.
        /// </summary>
        static void help()
        {
            string myexe = "";
            if (iswindows)
            {
                myexe = "FXCoreCmdAsm.exe";
            }
            else if (isosx)
            {
                myexe = "FXCoreAsmMac";
            }

            // The help text does not list -osdata, -bloud, -stat or -statno, although the argument
            // loop accepts all of them.
            Console.Write("FXCore Command Line Assembler " + asmrel  + " Help" + Environment.NewLine);
            Console.Write("Usage: " + myexe + " [Options] filename" + Environment.NewLine);
            Console.Write("-h : Print usage info and exit" + Environment.NewLine);
            Console.Write("-a : Assemble to HEX file" + Environment.NewLine);
            Console.Write("-c size_pre reg_pro_pre: Write C array file, option MUST be followed with the strings to prepen to the size and registers/program arrays" + Environment.NewLine);
            Console.Write("-r : Assemble and run from RAM, requires FXCore dev board or ICP, may not be used with -re, -p or -x" + Environment.NewLine);
            Console.Write("-re : Assemble start run from RAM and exit leaving FXCore in run from RAM, requires FXCore dev board or ICP, may not be used with -r, -p or -x" + Environment.NewLine);
            Console.Write("-ee : Exit run from RAM after leaving FXCore in run from RAM, requires FXCore dev board or ICP, accepts -i other options ignored" + Environment.NewLine);
            Console.Write("-p n : Assemble and program location n, n=0 to 15, requires FXCore dev board or ICP, may not be used with -r, -re or -x" + Environment.NewLine);
            Console.Write("-i hex_num : Set I2C address of target to hex_num, MUST have leading 0x. 0x30 is default" + Environment.NewLine);
            Console.Write("-x n : Program an assembled HEX file to location n, n=0 to 15, requires FXCore dev board or ICP, may not be used with -r, -re or -p" + Environment.NewLine);
            Console.Write("-s : Print serial number and exit" + Environment.NewLine);
            Console.Write("After assembly the assembler will write a .lst file showing assembled code or assembly errors encountered." + Environment.NewLine);
            Console.Write("Example: " + myexe + " -a -c u16 u16 my_prg.fxc" + Environment.NewLine);
            Console.Write("This program relies on the HIDSharp library released under the Apache open source license." + Environment.NewLine);
        }

        /// <summary>
        /// Writes the four blocks built by FXCoreIC as Intel HEX data records of at most 64 bytes.
        /// The blocks start at addresses 0x0000 (MREG), 0x0800 (CREG), 0x1000 (SFR) and 0x1800
        /// (program), followed by an end record. hex_it relies on this layout to rebuild the
        /// blocks.
        /// </summary>
        static void write_hex_file(ref FXCoreIC myfxcore, ref SymbolTable mytable, ref Assembler myasm, string hex_file)
        {
            // datbuf is reused for each block and must hold the largest build result. readbytes
            // holds one 64-byte record at a time.
            byte[] datbuf = new byte[4098];
            byte[] readbytes = new byte[64];
            UInt32 addr = 0;
            int c;
            int len;

            StreamWriter hexout = new StreamWriter(hex_file);

            IntelHex myhex = new IntelHex();

            addr = 0x0000;
            // The build methods fill datbuf and return the byte count. The four passes below
            // differ only in the build call and the starting address.
            len = myfxcore.buildmreg(ref mytable, ref datbuf);
            c = 0;
            // Splits a block into full 64-byte records with rising addresses. For example, 130
            // bytes become records at +0 and +64, and the loop exits with len 2.
            while (len >= 64)
            {
                Array.Copy(datbuf, c, readbytes, 0, 64);
                myhex.NewRecord(0, (ushort)addr, readbytes, 64);
                myhex.Write(hexout);
                c = c + 64;
                addr = addr + 64;
                len = len - 64;
            }

            // The partial tail record is written only when bytes remain. Continuing the example,
            // the last 2 bytes go out at +128.
            if (len != 0)
            {
                Array.Copy(datbuf, c, readbytes, 0, len);
                myhex.NewRecord(0, (ushort)addr, readbytes, len);
                myhex.Write(hexout);
            }

            c = 0;
            // c and addr are reset for each block, so every block starts at its own base address
            // regardless of how long the previous block was.
            addr = 0x0800;
            len = myfxcore.buildcreg(ref mytable, ref datbuf);
            while (len >= 64)
            {
                Array.Copy(datbuf, c, readbytes, 0, 64);
                myhex.NewRecord(0, (ushort)addr, readbytes, 64);
                myhex.Write(hexout);
                c = c + 64;
                addr = addr + 64;
                len = len - 64;
            }

            if (len != 0)
            {
                Array.Copy(datbuf, c, readbytes, 0, len);
                myhex.NewRecord(0, (ushort)addr, readbytes, len);
                myhex.Write(hexout);
            }

            c = 0;
            // SFR data starts at 0x1000, which hex_it sorts into its 50-byte SFR buffer.
            addr = 0x1000;
            len = myfxcore.buildsfr(ref mytable, ref datbuf);
            while (len >= 64)
            {
                Array.Copy(datbuf, c, readbytes, 0, 64);
                myhex.NewRecord(0, (ushort)addr, readbytes, 64);
                myhex.Write(hexout);
                c = c + 64;
                addr = addr + 64;
                len = len - 64;
            }

           if (len != 0)
            {
                Array.Copy(datbuf, c, readbytes, 0, len);
                myhex.NewRecord(0, (ushort)addr, readbytes, len);
                myhex.Write(hexout);
            }


            c = 0;
            // Program data starts at 0x1800. This is the only region hex_it accepts without an
            // upper bound.
            addr = 0x1800;
            len = myfxcore.buildprg(ref myasm, ref datbuf);
            while (len >= 64)
            {
                Array.Copy(datbuf, c, readbytes, 0, 64);
                myhex.NewRecord(0, (ushort)addr, readbytes, 64);
                myhex.Write(hexout);
                c = c + 64;
                addr = addr + 64;
                len = len - 64;
            }

            if (len != 0)
            {
                Array.Copy(datbuf, c, readbytes, 0, len);
                myhex.NewRecord(0, (ushort)addr, readbytes, len);
                myhex.Write(hexout);
            }


            //Write the end record
            myhex.NewRecord(1, 0, null, 0);
            // Record type 1 with no data marks the end of the file.
            myhex.Write(hexout);

            // Closing the writer flushes the buffered records to disk.
            hexout.Close();

        }

        /// <summary>
        /// Writes a C header containing a size array and four byte arrays named after the output
        /// file. The block builders are called again for each array, so each array's contents come
        /// from a fresh build into datbuf.
        /// </summary>
        static void write_c_array_file(ref FXCoreIC myfxcore, ref SymbolTable mytable, ref Assembler myasm, string c_file, string size_prepend, string array_prepend)
        {

            byte[] datbuf = new byte[4098];
            int c = 0;
            int len;

            StreamWriter cfileout = new StreamWriter(c_file);

            // Array names come from the header file name. my_prg.h gives my_prg_size, my_prg_mreg,
            // my_prg_creg, my_prg_sfr and my_prg_prg.
            string sizename = Path.GetFileNameWithoutExtension(c_file);

            cfileout.WriteLine("//Sizes of arrays, order is MREG, CREG, SFRs and program data");
            // An empty prefix adds nothing, so the line starts directly with the array name, for
            // example "my_prg_mreg[] = {".
            if (size_prepend.Length > 0)
            {
                cfileout.Write(size_prepend + " ");
            }
            cfileout.WriteLine(sizename + "_size[] = {");
            // Calls each builder once just to get its length. The MREG and program sizes are
            // printed as four hex digits, and CREG and SFR as two, for example "0x0202, 0x42,
            // 0x2E, 0x0402". The values shown are only an illustration.
            cfileout.WriteLine("0x" + myfxcore.buildmreg(ref mytable, ref datbuf).ToString("X4") + ", " + "0x" + myfxcore.buildcreg(ref mytable, ref datbuf).ToString("X2") + ", " + "0x" + myfxcore.buildsfr(ref mytable, ref datbuf).ToString("X2") + ", " + "0x" + myfxcore.buildprg(ref myasm, ref datbuf).ToString("X4"));
            cfileout.WriteLine("};");

            c = 0;
            len = myfxcore.buildmreg(ref mytable, ref datbuf);
            if (array_prepend.Length > 0)
            {
                cfileout.Write(array_prepend + " ");
            }
            cfileout.WriteLine(sizename + "_mreg[] = {");
            // Prints four bytes per line with trailing commas while more than four remain. For 10
            // bytes, lines hold bytes 0 to 3 and 4 to 7, and the loop leaves len 2.
            while (len > 4)
            {
                cfileout.WriteLine("0x" + datbuf[c].ToString("X2") + ", " + "0x" + datbuf[c + 1].ToString("X2") + ", " + "0x" + datbuf[c + 2].ToString("X2") + ", " + "0x" + datbuf[c + 3].ToString("X2") + ", ");
                c = c + 4;
                len = len - 4;
            }

            //Do the last one, no comma
            cfileout.Write("0x" + datbuf[c].ToString("X2"));
            // The last line starts with one byte without a comma, and each remaining byte is
            // prefixed with ", ". For 10 bytes this prints "0xNN, 0xNN" for bytes 8 and 9. For
            // exactly 8 bytes the loop stops at len 4 and all four go here.
            c++;
            len--;
            while (len > 0)
            {
                cfileout.Write(", " + "0x" + datbuf[c].ToString("X2"));
                c++;
                len--;
            }
            cfileout.WriteLine("");
            cfileout.WriteLine("};");

            c = 0;
            // Same four-per-line pattern as the MREG array, using the CREG builder.
            len = myfxcore.buildcreg(ref mytable, ref datbuf);
            if (array_prepend.Length > 0)
            {
                cfileout.Write(array_prepend + " ");
            }
            cfileout.WriteLine(sizename + "_creg[] = {");
            while (len > 4)
            {
                cfileout.WriteLine("0x" + datbuf[c].ToString("X2") + ", " + "0x" + datbuf[c + 1].ToString("X2") + ", " + "0x" + datbuf[c + 2].ToString("X2") + ", " + "0x" + datbuf[c + 3].ToString("X2") + ", ");
                c = c + 4;
                len = len - 4;
            }

            //Do the last one, no comma
            cfileout.Write("0x" + datbuf[c].ToString("X2"));
            c++;
            len--;
            while (len > 0)
            {
                cfileout.Write(", " + "0x" + datbuf[c].ToString("X2"));
                c++;
                len--;
            }
            cfileout.WriteLine("");
            cfileout.WriteLine("};");

            c = 0;
            // Same four-per-line pattern, using the SFR builder.
            len = myfxcore.buildsfr(ref mytable, ref datbuf);
            if (array_prepend.Length > 0)
            {
                cfileout.Write(array_prepend + " ");
            }
            cfileout.WriteLine(sizename + "_sfr[] = {");
            while (len > 4)
            {
                cfileout.WriteLine("0x" + datbuf[c].ToString("X2") + ", " + "0x" + datbuf[c + 1].ToString("X2") + ", " + "0x" + datbuf[c + 2].ToString("X2") + ", " + "0x" + datbuf[c + 3].ToString("X2") + ", ");
                c = c + 4;
                len = len - 4;
            }

            //Do the last one, no comma
            cfileout.Write("0x" + datbuf[c].ToString("X2"));
            c++;
            len--;
            while (len > 0)
            {
                cfileout.Write(", " + "0x" + datbuf[c].ToString("X2"));
                c++;
                len--;
            }
            cfileout.WriteLine("");
            cfileout.WriteLine("};");

            c = 0;
            // The program array takes its data from the assembler rather than the symbol table. It
            // uses the same layout.
            len = myfxcore.buildprg(ref myasm, ref datbuf);
            if (array_prepend.Length > 0)
            {
                cfileout.Write(array_prepend + " ");
            }
            cfileout.WriteLine(sizename + "_prg[] = {");
            while (len > 4)
            {
                cfileout.WriteLine("0x" + datbuf[c].ToString("X2") + ", " + "0x" + datbuf[c + 1].ToString("X2") + ", " + "0x" + datbuf[c + 2].ToString("X2") + ", " + "0x" + datbuf[c + 3].ToString("X2") + ", ");
                c = c + 4;
                len = len - 4;
            }

            //Do the last one, no comma
            cfileout.Write("0x" + datbuf[c].ToString("X2"));
            c++;
            len--;
            while (len > 0)
            {
                cfileout.Write(", " + "0x" + datbuf[c].ToString("X2"));
                c++;
                len--;
            }
            cfileout.WriteLine("");
            cfileout.WriteLine("};");
            // Closing the writer flushes the file. Nothing is written after the program array.
            cfileout.Close();
        }



        /// <summary>
        /// Used by -ee. It opens the bridge and sends 0E 00, without checking that write, so a chip
        /// left running from RAM goes back to state 0. It then sends 5A A5 to return to run mode,
        /// checks the bus status, and closes. No programming-mode entry is sent first.
        /// </summary>
        static bool exitexit()
        {
            UInt16 eol_word;

            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            //Open board and get handle
            HidSharp.HidStream devstream = null;

            byte[] sendcommand = new byte[4];
            UInt32 bytes_to_send = 2;   //How many bytes to send, need the bytes to write parameter
            UInt32 bytes_to_write = 0;

            byte status = 0;

            //First open board
            Console.WriteLine("Opening stream to board" + Environment.NewLine);
            if (!open_ft260_HID(ref devstream))
            {
                return false;
            }

            //Because the board may be in run from ram mode set the state machine to
            //state 0 which is just running normally
            byte[] eol_bytes = new byte[2] { 0x0E, 0x00 };
            // sendcommand has four bytes, but only the first two are sent because bytes_to_send is
            // 2.
            eol_bytes.CopyTo(sendcommand, 0);
            FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, bytes_to_send, ref bytes_to_write);


            //send run mode word
            Console.WriteLine("Returning to run mode FXCore at 0X" + dev_addr.ToString("X2") + Environment.NewLine);
            // Split high byte first into 5A A5, the same bytes other paths write as a literal
            // array.
            eol_word = 0x5AA5;
            byte[] rc_bytes = new byte[2] { (byte)((eol_word & 0xFF00) >> 8), (byte)(eol_word & 0x00FF) };
            rc_bytes.CopyTo(sendcommand, 0);
            Console.WriteLine("Sending return to run mode command to the dev board, 0X" + sendcommand[0].ToString("X2") + sendcommand[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, bytes_to_send, ref bytes_to_write);
            // On failure the same 5A A5 word is sent once more, unchecked, before closing and
            // returning false.
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending return to run mode command, error " + rcode + Environment.NewLine);
                rc_bytes = new byte[2] { 0x5A, 0xA5 };
                rc_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, bytes_to_send, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Get the status of the I2C interface and wait until we're complete
            rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("There was an error getting the I2C interface status, please check hardware and restart");
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;

            }


            // Exits early if any of bits 0x02 to 0x10 are set on the first status read, before the
            // busy-wait runs.
            if ((status & 0x1E) != 0)
            {
                Console.WriteLine("Error setting programming mode, check I2C address" + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }


            int i = 0;
            // Same 1 ms polling on bits 0x01 and 0x40 as hex_it, with a limit of about 5 seconds.
            while ((status & 0x41) != 0)
            {
                Thread.Sleep(1);
                i++;
                if (i > 5000) //5 second timeout
                {
                    Console.WriteLine("Time out waiting for response from FXCore, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;

                }
                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            }

            // Reports only the first matching error bit after the bus settles, then closes the
            // stream and returns false.
            if (((status & 0x01) == 0) && ((status & 0x02) != 0))
            {
                if ((status & 0x04) != 0)
                {
                    Console.WriteLine("Slave address was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x08) != 0)
                {
                    Console.WriteLine("Data was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x10) != 0)
                {
                    Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
            }

            //Close the board
            Console.WriteLine("Closing connection to board" + Environment.NewLine);
            // Returns true only if the final close reports FT260_OK.
            rcode = FT260_wrap.FT260_HID_Close(devstream);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error closing board connection, error " + rcode + Environment.NewLine);
                return false;
            }
            Console.WriteLine("Connection to board closed" + Environment.NewLine);

            return true;

        }
 
        /// <summary>
        /// Downloads the assembled program to the chip. method 1 commits it to flash slot prg;
        /// method 0 runs it from RAM until a key press and then restores state 0; method 2 runs
        /// from RAM and leaves it running. Every failure after the programming-mode entry sends 5A
        /// A5, closes the stream and returns false, so the caller maps false to exit code 2 or 3.
        /// </summary>
        static bool write_fxcore_ram(ref FXCoreIC myfxcore, ref SymbolTable mytable, ref Assembler myasm, int dev_addr, int method = 0, int prg = 0)
        {
            int i;
            UInt32 bytes_to_send = 0;
            UInt32 bytes_to_write = 0;
            // One buffer holds both the two-byte commands and the built block data. Each block is
            // therefore built after its command has been sent, overwriting the command bytes.
            byte[] sendbytes = new byte[4098];
            byte[] readbytes = new byte[512];
            ushort command;

            //Open the board
            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            HidSharp.HidStream devstream = null;

            byte status = 0;

            //First open board
            if (!open_ft260_HID(ref devstream))
            {
                return false;
            }


            // Programming-mode entry: A5, 5A and the target address. The entry-stage failures
            // below close the stream without sending 5A A5.
            byte[] enter_bytes = new byte[3] { 0xA5, 0x5A, (byte)dev_addr};

            enter_bytes.CopyTo(sendbytes, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 3, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error setting programming mode, error " + rcode + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 3)
            {
                Console.WriteLine("Error setting programming mode, bytes written != bytes sent " + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Get the status of the I2C interface and wait until we're complete
            rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("There was an error getting the I2C interface status, please check hardware and restart");
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;

            }

            // Any error bit from 0x02 to 0x10 on the first status read is reported as a likely
            // wrong I2C address.
            if ((status & 0x1E) != 0)
            {
                Console.WriteLine("Error setting programming mode, check I2C address" + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            i = 0;
            while ((status & 0x41) != 0)
            {
                Thread.Sleep(1);
                i++;
                if (i > 5000) //5 second timeout
                {
                    Console.WriteLine("Time out waiting for response from FXCore, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;

                }
                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            }

            if (((status & 0x01) == 0) && ((status & 0x02) != 0))
            {
                if ((status & 0x04) != 0)
                {
                    Console.WriteLine("Slave address was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x08) != 0)
                {
                    Console.WriteLine("Data was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x10) != 0)
                {
                    Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
            }

            //Write the MREGS
            Thread.Sleep(10);
            Console.WriteLine(Environment.NewLine + "Writing MREG presets to board" + Environment.NewLine);
            // MREG count from the symbol table minus one, added to 0x0400. For example, 128
            // entries give 0x047F, sent as 04 7F.
            command = (ushort)(0x0400 + mytable.checkreg.mreg.Count() - 1);
            byte[] mreg_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            mreg_download_command.CopyTo(sendbytes, 0);
            Console.WriteLine("Sending MREG download command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending MREG download command, error " + rcode + Environment.NewLine);
                // Every later failure sends 5A A5, without checking that write, before closing, so
                // the chip is asked to leave programming mode on every error path.
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending MREG download command, bytes written != bytes sent " + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            Thread.Sleep(10);
            Console.WriteLine("Sending MREGs to the dev board, " + mytable.checkreg.mreg.Count().ToString() + " registers" + Environment.NewLine);
            // The block is built only now, replacing the command bytes at the start of sendbytes.
            // The returned length includes the checksum bytes.
            bytes_to_send = (uint)myfxcore.buildmreg(ref mytable, ref sendbytes);
            Console.WriteLine("Number of bytes including checksum: " + bytes_to_send + Environment.NewLine);
            // The checksum is printed with the last byte first. A tail of 34 12 prints as 0X1234.
            Console.WriteLine("Checksum 0X" + sendbytes[bytes_to_send - 1].ToString("X2") + sendbytes[bytes_to_send - 2].ToString("X2") + Environment.NewLine);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, (UInt32)bytes_to_send, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending MREGs, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != bytes_to_send)
            {
                Console.WriteLine("Error sending MREGs, bytes written (" + bytes_to_write + ") != bytes sent (" + bytes_to_send + ")" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Write the CREGS
            Thread.Sleep(10);
            Console.WriteLine(Environment.NewLine + "Writing CREG presets to board" + Environment.NewLine);
            // The CREG command is fixed at 01 0F, so it does not depend on the symbol table.
            command = 0x010F;
            byte[] creg_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            creg_download_command.CopyTo(sendbytes, 0);
            Console.WriteLine("Sending CREG download command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending CREG download command, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending CREG download command, bytes written != bytes sent " + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            Thread.Sleep(10);
            Console.WriteLine("Sending CREGs to the dev board" + Environment.NewLine);
            // Same build-then-send pattern as the MREG block, using the CREG builder.
            bytes_to_send = (uint)myfxcore.buildcreg(ref mytable, ref sendbytes);
            Console.WriteLine("Number of bytes including checksum: " + bytes_to_send + Environment.NewLine);
            Console.WriteLine("Checksum 0X" + sendbytes[bytes_to_send - 1].ToString("X2") + sendbytes[bytes_to_send - 2].ToString("X2") + Environment.NewLine);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, (UInt32)bytes_to_send, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending CREGs, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != bytes_to_send)
            {
                Console.WriteLine("Error sending CREGs, bytes written (" + bytes_to_write + ") != bytes sent (" + bytes_to_send + ")" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Write the SFRs
            Thread.Sleep(10);
            Console.WriteLine(Environment.NewLine + "Writing SFRs to board" + Environment.NewLine);
            // The SFR command is fixed at 02 0B.
            command = 0x020B;
            byte[] sfr_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            sfr_download_command.CopyTo(sendbytes, 0);
            Console.WriteLine("Sending SFR download command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending SFR download command, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending SFR download command, bytes written != bytes sent " + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            Thread.Sleep(10);
            Console.WriteLine("Sending SFRs to the dev board" + Environment.NewLine);
            bytes_to_send = (uint)myfxcore.buildsfr(ref mytable, ref sendbytes);
            Console.WriteLine("Number of bytes including checksum: " + bytes_to_send + Environment.NewLine);
            Console.WriteLine("Checksum 0X" + sendbytes[bytes_to_send - 1].ToString("X2") + sendbytes[bytes_to_send - 2].ToString("X2") + Environment.NewLine);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, (UInt32)bytes_to_send, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending SFRs, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != bytes_to_send)
            {
                Console.WriteLine("Error sending SFRs, bytes written (" + bytes_to_write + ") != bytes sent (" + bytes_to_send + ")" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Write the program bytes
            Thread.Sleep(10);
            Console.WriteLine(Environment.NewLine + "Writing program to board" + Environment.NewLine);
            // Built first only to learn the length for the command. The next two statements then
            // overwrite the first two bytes of sendbytes with the command.
            bytes_to_send = (uint)myfxcore.buildprg(ref myasm, ref sendbytes);
            command = 0x020B;
            // This replaces the value set on the previous line. For example, 42 bytes gives 0x0800
            // + (40/4) - 1 = 0x0809. bytes_to_send is unsigned, so the division is integer
            // division.
            command = (ushort)(0x0800 + (bytes_to_send - 2) / 4 - 1);
            byte[] program_download_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            program_download_command.CopyTo(sendbytes, 0);
            Console.WriteLine("Sending program download command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending program download command, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 2)
            {
                Console.WriteLine("Error sending program download command, bytes written != bytes sent " + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            Thread.Sleep(10);
            Console.WriteLine("Sending program to the dev board" + Environment.NewLine);
            // Rebuilt here because the download command overwrote the first two program bytes in
            // sendbytes.
            bytes_to_send = (uint)myfxcore.buildprg(ref myasm, ref sendbytes);
            Console.WriteLine("Number of bytes including checksum: " + bytes_to_send + Environment.NewLine);
            Console.WriteLine("Checksum 0X" + sendbytes[bytes_to_send - 1].ToString("X2") + sendbytes[bytes_to_send - 2].ToString("X2") + Environment.NewLine);
            rcode = FT260_HID_I2CMaster_Big_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, (UInt32)bytes_to_send, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending program, error " + rcode + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != bytes_to_send)
            {
                Console.WriteLine("Error sending program, bytes written (" + bytes_to_write + ") != bytes sent (" + bytes_to_send + ")" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            // A 20 ms pause after the last block, before the final slot-write or RAM-execute
            // command.
            Thread.Sleep(20);

            // Only method 1 writes to flash. Any other value takes the RAM-execution branch, and
            // method 2 then leaves early.
            if (method == 1)
            {
                //Write it to a program location
                Console.WriteLine(Environment.NewLine + "Writing program to location " + prg.ToString() + Environment.NewLine);
                // Slot in the low nibble. prg 3 gives 0x0C03, sent as 0C 03. A 200 ms wait follows
                // before the run-mode word is sent.
                command = (ushort)(0x0C00 | (prg & 0x0F));
                byte[] program_write_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
                program_write_command.CopyTo(sendbytes, 0);
                Console.WriteLine("Sending program write command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
                {
                    Console.WriteLine("Error sending program write command, error " + rcode + Environment.NewLine);
                    byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                    ex_bytes.CopyTo(sendbytes, 0);
                    rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                //Now wait for the FLASH to commit data
                Thread.Sleep(200); // now delay for flash programming
            }
            else
            {

                //Tell it to start
                Console.WriteLine(Environment.NewLine + "Executing RAM execution on the dev board" + Environment.NewLine);
                // RAM execution command 0D 00, shared by methods 0 and 2.
                command = 0x0D00;
                byte[] execute_ram_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
                execute_ram_command.CopyTo(sendbytes, 0);
                Console.WriteLine("Sending RAM execution command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
                {
                    Console.WriteLine("Error sending RAM execution command, error " + rcode + Environment.NewLine);
                    byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                    ex_bytes.CopyTo(sendbytes, 0);
                    rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }

                //Close it out
                if (method == 2)
                {
                    // Method 2 closes the bridge right after RAM execution starts. The state-0 and
                    // run-mode commands are not sent, so the chip keeps running from RAM until a
                    // later -ee.
                    Console.WriteLine("Exiting assembler but leaving FXCore in run from ram mode");
                   
                    Console.WriteLine("Closing connection to board" + Environment.NewLine);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
                    {
                        Console.WriteLine("Error closing board connection, error " + rcode + Environment.NewLine);
                        return false;
                    }
                    Console.WriteLine("Connection to board closed" + Environment.NewLine);
                    return true;
                }

                //Wait until key stroke to leave, it still has power so it's fine leaving it running I think
                Console.WriteLine("Holding at RAM execution, press a key to return to run mode");
                // Blocks until a key is pressed. Console.Read returns after a line is entered on
                // most consoles, and the chip keeps running from RAM meanwhile.
                Console.Read();

                //Leave the state machine back in state 0
                Console.WriteLine("Returning to program state 0" + Environment.NewLine);
                // 0E 00 is the command the code's messages describe as returning to program state
                // 0. It is sent only on the method 0 path.
                command = 0x0E00;
                byte[] eol_command = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
                eol_command.CopyTo(sendbytes, 0);
                Console.WriteLine("Sending return to program state 0 command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
                {
                    Console.WriteLine("Error sending return to program state 0 command, error " + rcode + Environment.NewLine);
                    byte[] eol_k_bytes = new byte[2] { 0x5A, 0xA5 };
                    eol_k_bytes.CopyTo(sendbytes, 0);
                    rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
            }



            Thread.Sleep(10);
            Console.WriteLine("Returning to run mode" + Environment.NewLine);
            // Written with a digit separator, this equals 0x5AA5 and is split into 5A A5. Both
            // method 0 and method 1 reach this step.
            command = 0x5A_A5;
            byte[] rc_bytes = new byte[2] { (byte)((command & 0xFF00) >> 8), (byte)(command & 0x00FF) };
            rc_bytes.CopyTo(sendbytes, 0);
            Console.WriteLine("Sending return to run mode command to the dev board, 0X" + sendbytes[0].ToString("X2") + sendbytes[1].ToString("X2") + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error sending return to run mode command, error " + rcode + Environment.NewLine);
                byte[] eol_k_bytes = new byte[2] { 0x5A, 0xA5 };
                eol_k_bytes.CopyTo(sendbytes, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)dev_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendbytes, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Close the board
            Console.WriteLine("Closing connection to board" + Environment.NewLine);
            // Returns true only if the close succeeds, after all commands were accepted.
            rcode = FT260_wrap.FT260_HID_Close(devstream);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Error closing board connection, error " + rcode + Environment.NewLine);
                return false;
            }
            Console.WriteLine("Connection to board closed" + Environment.NewLine);

            return true;
        }

        /// <summary>
        /// Splits a transfer into packets of up to 60 bytes. The first packet carries I2C START,
        /// middle packets carry no flag, and the last carries STOP, so the chip sees one continuous
        /// I2C write. lpdwBytesWritten ends as the total reported across all packets. The chunks
        /// are sent in order from lpBuffer, which is not modified.
        /// </summary>
        static FT260_wrap.FT260_STATUS FT260_HID_I2CMaster_Big_Write(HidSharp.HidStream devstream, UInt32 deviceAddress, FT260_wrap.FT260_I2C_FLAG flag, ref byte[] lpBuffer, UInt32 dwBytesToWrite, ref UInt32 lpdwBytesWritten)
        {

            //Need to break the data up into 60 byte packets which is the max USB transfer size
            //To do this I think the easiest thing to do is this algorithm
            // dwBytesToWrite;    //Total bytes left
            // bytes2write;        //Bytes we're writing in this transaction
            //Step 1 Write the start packet with bytes2write and the I2C START bit set
            //Step 2 Subtract bytes2write from dwBytesToWrite
            //Step 3 For each packet until the size of dwBytesToWrite is <= bytes2write
            //          a) write a packet but without any I2C control bits set
            //          b) keep track of bytes written and check for errors, exit if there's an error
            //          b) subtract bytes2write from dwBytesToWrite
            // If these is are remaining bytes in dwBytesToWrite after step 3 then write the packet
            // with the STOP bit set


            UInt32 remainingBytes = dwBytesToWrite;
            // 60 is both the packet size and the threshold for a single write. templb is sized to
            // match and holds every chunk after the first.
            UInt32 bytes2write = 60;
            FT260_wrap.FT260_STATUS ftStatus;
            byte[] templb = new byte[60];
            int startpos;
            UInt32 tmplpwritten = 0;

            if (bloud)
            {
                Console.WriteLine("Writing " + dwBytesToWrite + " bytes" + Environment.NewLine);
            }

            //If the packet is small just do one write and return any errors
            if (dwBytesToWrite <= bytes2write)
            {
                // Transfers of 60 bytes or fewer go out as one START_AND_STOP write straight from
                // lpBuffer.
                if (bloud)
                {
                    Console.WriteLine("Small write only " + dwBytesToWrite + " bytes" + Environment.NewLine);
                }
                //Make sure we set the start and stop bits here
                ftStatus = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)deviceAddress, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref lpBuffer, dwBytesToWrite, ref lpdwBytesWritten);
            }
            else
            {
                if (bloud)
                {
                    Console.WriteLine("Big write " + dwBytesToWrite + " bytes" + ", sending first packet and I2C START" + Environment.NewLine);
                }
                //First packet with the start bit set
                ftStatus = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)deviceAddress, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START, ref lpBuffer, bytes2write, ref lpdwBytesWritten);
                // The first 60 bytes are sent directly from lpBuffer with START only. Their
                // reported count seeds the running total, and startpos moves to 60.
                remainingBytes = dwBytesToWrite - bytes2write;
                tmplpwritten = lpdwBytesWritten;
                startpos = (int)bytes2write;
                if (bloud)
                {
                    Console.WriteLine("Big write continues for " + remainingBytes + " bytes" + Environment.NewLine);
                }

                // Middle packets are sent while more than 60 bytes remain. For 150 bytes: the
                // first packet is 60, one middle packet covers bytes 60 to 119, and 30 are left.
                // For exactly 120 bytes no middle packet is sent, because 60 > 60 is false.
                while (remainingBytes > bytes2write)
                {
                    if (bloud)
                    {
                        Console.WriteLine("Big write sending packet " + bytes2write + " bytes" + Environment.NewLine);
                    }
                    for (int i = 0; i < bytes2write; i++)
                    {
                        templb[i] = lpBuffer[i + startpos];
                    }
                    // Middle packets carry no START or STOP. Each count is added to tmplpwritten
                    // right after the write.
                    ftStatus = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)deviceAddress, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_NONE, ref templb, bytes2write, ref lpdwBytesWritten);
                    tmplpwritten += lpdwBytesWritten;
                    // A failed middle packet returns at once with its status. The final STOP
                    // packet is then not sent.
                    if (ftStatus != FT260_wrap.FT260_STATUS.FT260_OK)
                    {
                        return ftStatus;
                    }
                    startpos = startpos + (int)bytes2write;
                    remainingBytes = remainingBytes - bytes2write;
                }

                if (bloud)
                {
                    Console.WriteLine("Sending remaining " + remainingBytes + " bytes" + Environment.NewLine);
                }
                //Send remaining bytes
                for (int i = 0; i < remainingBytes; i++)
                {
                    // Copies the final 1 to 60 bytes into templb. Leftover bytes from an earlier
                    // chunk beyond remainingBytes are not sent.
                    templb[i] = lpBuffer[i + startpos];
                }
                // The final packet carries STOP, which ends the I2C transaction.
                ftStatus = FT260_wrap.FT260_HID_I2C_Write(devstream, (byte)deviceAddress, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_STOP, ref templb, remainingBytes, ref lpdwBytesWritten);
                // Total reported bytes. For 150 bytes this is 60 + 60 + 30 = 150 when every packet
                // reports in full. Callers compare it with their requested length.
                lpdwBytesWritten = tmplpwritten + lpdwBytesWritten;
            }


            // Returns the status of the final packet. The first packet's status is not checked
            // separately.
            return ftStatus;

        }

        /// <summary>
        /// Finds FT260 HID devices by vendor and product ID and opens the one whose path contains
        /// this OS's interface substring. It initialises it as an I2C master at setting 100 and
        /// confirms with a status read. Other methods in this file close the stream it returns
        /// through FT260_wrap.FT260_HID_Close.
        /// </summary>
        static bool open_ft260_HID(ref HidSharp.HidStream devstream)
        {
            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            byte status = 0;
            // Vendor and product IDs passed to HidSharp's device list filter.
            UInt32 ft260VID = 0x0403;
            UInt32 ft260PID = 0x71D8;

            IEnumerable<HidSharp.HidDevice> list;

            bool found = false;

            String myiface = "";

            // The interface substring differs per platform because each OS formats HID device
            // paths differently. On an unrecognised OS it stays empty, and Contains("") matches
            // every device.
            if (iswindows)
            {
                myiface = "mi_00";
            }
            else if (isosx)
            {
                myiface = "Interface@0";
            }
            else if (islinux)
            {
                myiface = ":1.0/";
            }

            //The FT260 usually has 2 USB interfaces but we only want I2C:0 portion so open that
            list = DeviceList.Local.GetHidDevices((int)ft260VID, (int)ft260PID);
            // list.Count() enumerates the device list just to print the number found.
            if (bloud)
            {
                Console.WriteLine("Found " + list.Count() + " FT260 HID devices" + Environment.NewLine);
            }

            foreach (var device in list)
            {
                if (bloud)
                {
                    Console.WriteLine(device.DevicePath + Environment.NewLine);
                }
                // Every matching device is opened and initialised. When more than one matches,
                // devstream keeps the last one opened.
                if (device.DevicePath.ToString().Contains(myiface))
                {
                    if (bloud)
                    {
                        Console.WriteLine("Using " + device.DevicePath + Environment.NewLine);
                    }

                    devstream = device.Open();

                    // The return code of the init call is not checked. The status read below is
                    // the first checked operation.
                    FT260_wrap.FT260_HID_I2CMaster_Init(devstream, 100);
                    found = true;
                }
            }

            // No match leaves devstream null and returns false. Callers then exit or return
            // without closing anything.
            if (!found)
            {
                Console.WriteLine("There was an error opening the dev board, please check hardware and restart" + Environment.NewLine);
                return false;
            }


            if (bloud)
            {
                Console.WriteLine("Getting status" + Environment.NewLine);
            }

            rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("There was an error getting the I2C interface status, please check hardware and restart" + Environment.NewLine);
                // This failure path disposes the stream directly instead of calling
                // FT260_HID_Close.
                devstream.Dispose();
                return false;
            }
            if (bloud)
            {
                Console.WriteLine("Got status " + rcode.ToString() + ", returning" + Environment.NewLine);
            }
            return true;
        }

        /// <summary>
        /// Enters programming mode, waits for the bus, and reads 12 bytes from the chip. The serial
        /// number comes from bytes 8 to 11, and the chip is sent 5A A5 before the stream closes.
        /// ser_num is set to 0 at the start, so it stays 0 on any failure.
        /// </summary>
        static bool GetSerialNum(byte fxc_addr, ref int ser_num)
        {
            UInt32 bytes_2_read = 12;  //How many bytes to read back, need the bytes to write parameter
            UInt32 bytes_to_write = 0;

            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            byte[] sendcommand = new byte[3];
            byte[] readbytes = new byte[512];
            HidStream devstream = null;
            byte status = 0;
            ser_num = 0;


            if (!open_ft260_HID(ref devstream))
            {
                return false;
            }

            if (bloud)
            {
                Console.WriteLine("Returned attempting to enter programming mode" + Environment.NewLine);
            }
            // Same three-byte programming-mode entry as the download paths. This path needs it
            // before the 12-byte status read.
            byte[] enter_bytes = new byte[3] { 0xA5, 0x5A, fxc_addr };
            enter_bytes.CopyTo(sendcommand, 0);

            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 3, ref bytes_to_write);
            if (bloud)
            {
                Console.WriteLine("Sent command and got status " + rcode.ToString() + Environment.NewLine);
            }
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed to enter programming mode" + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            if (bytes_to_write != 3)
            {
                Console.WriteLine("Wrong number of bytes returned entering programming mode" + Environment.NewLine);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            //Check and see if the bus is done before trying to read back  bytes
            rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            if (bloud)
            {
                Console.WriteLine("Waiting on I2C bus" + Environment.NewLine);
            }

            int i = 0;
            while ((status & 0x41) != 0)
            {
                Thread.Sleep(1);
                i++;
                // This loop allows only about 50 polls of 1 ms. The comment's half second assumes
                // slower polls.
                if (i > 50) //1/2 second timeout
                {
                    Console.WriteLine("Time out waiting for response from FXCore, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;

                }
                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
                if ((i == 5) && bloud)
                {
                    Console.WriteLine("Looping getting status " + status.ToString("X2") + Environment.NewLine);
                }
            }

            if (bloud)
            {
                Console.WriteLine("I2C status: " + status.ToString("X2") + Environment.NewLine);
            }
            if (((status & 0x01) == 0) && ((status & 0x02) != 0))
            {
                if ((status & 0x04) != 0)
                {
                    Console.WriteLine("Slave address was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x08) != 0)
                {
                    Console.WriteLine("Data was not acknowledged, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
                else if ((status & 0x10) != 0)
                {
                    Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    return false;
                }
            }

            if (bloud)
            {
                Console.WriteLine("Board opened waiting on FXCore to enter programming mode" + Environment.NewLine);
            }
            // 100 ms pause before the read, then a 12-byte read with a 5000 timeout passed to the
            // wrapper.
            Thread.Sleep(100);
            rcode = FT260_wrap.FT260_HID_I2C_Read(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref readbytes, bytes_2_read, ref bytes_to_write, 5000);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed reading status word" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            // A short read is treated as failure. The chip is still sent 5A A5 to leave
            // programming mode.
            if (bytes_to_write != bytes_2_read)
            {
                Console.WriteLine("Wrong number of bytes returned reading status word" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            // Little-endian assembly. Bytes 8 to 11 of 78 56 34 12 give 0x12345678. A high byte of
            // 0x80 or more makes the int negative, but ToString("X8") still prints all eight
            // digits.
            ser_num = (readbytes[11] << 24) | (readbytes[10] << 16) | (readbytes[9] << 8) | (readbytes[8]);

            // Leaves programming mode. If this write fails, the same word is sent once more before
            // closing.
            byte[] er_bytes = new byte[2] { 0x5A, 0xA5 };
            er_bytes.CopyTo(sendcommand, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed exiting programming mode" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                return false;
            }

            rcode = FT260_wrap.FT260_HID_Close(devstream);
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed closing board" + Environment.NewLine);
                return false;
            }
            // A 100 ms pause after closing, before Main exits.
            Thread.Sleep(100);
            return true;
        }

        /// <summary>
        /// Diagnostic for -stat and -statno. It optionally enters programming mode, then waits for
        /// the bus and prints every status bit. It reads the same 12-byte block as GetSerialNum and
        /// decodes bytes 0 and 1 into messages. Bytes 2 to 11 are printed as command, slot status,
        /// version and serial fields. It always sends 5A A5 before closing.
        /// </summary>
        static bool GetChipStatus(byte fxc_addr, bool do_open)
        {
            UInt32 bytes_2_read = 12;  //How many bytes to read back, need the bytes to write parameter
            UInt32 bytes_to_write = 0;

            FT260_wrap.FT260_STATUS rcode = FT260_wrap.FT260_STATUS.FT260_OK;

            byte[]sendcommand=new byte[3];
            byte[] readbytes = new byte[512];
            HidStream devstream = null;
            byte status = 0;
            int ser_num = 0;


            if(!open_ft260_HID(ref devstream))
            {
                return false;
            }

            //First enter programming mode, then check and see if the bus is done
            //before trying to read back bytes
            Console.WriteLine("Opened board and received handle" + Environment.NewLine);
            // With -statno the entry bytes are skipped. status then keeps its initial 0, so the
            // wait loop and error block below are passed straight through and the read happens at
            // once.
            if (do_open)
            {
                byte[] enter_bytes = new byte[3] { 0xA5, 0x5A, fxc_addr };
                enter_bytes.CopyTo(sendcommand, 0);

                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 3, ref bytes_to_write);
                Console.WriteLine("Sent command and got status " + rcode.ToString() + Environment.NewLine);
                if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
                {
                    Console.WriteLine("Failed to enter programming mode" + Environment.NewLine);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    Console.WriteLine("Closing board and got status " + rcode.ToString() + Environment.NewLine);
                    return false;
                }

                if (bytes_to_write != 3)
                {
                    Console.WriteLine("Wrong number of bytes returned entering programming mode" + Environment.NewLine);
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    Console.WriteLine("Closing board and got status " + rcode.ToString() + Environment.NewLine);
                    return false;
                }

                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
            }
            Console.WriteLine("Waiting on I2C bus" + Environment.NewLine);

            int i = 0;
            // Same roughly 50-poll limit as GetSerialNum, with one progress message printed on the
            // fifth poll.
            while ((status & 0x41) != 0)
            {
                Thread.Sleep(1);
                i++;
                if (i > 50) //1/2 second timeout
                {
                    Console.WriteLine("Time out waiting for response from FXCore, please check hardware and restart");
                    rcode = FT260_wrap.FT260_HID_Close(devstream);
                    Console.WriteLine("Closing board and got status " + rcode.ToString() + Environment.NewLine);
                    return false;

                }
                rcode = FT260_wrap.FT260_HID_I2CMaster_GetStatus(devstream, ref status, islinux);
                if (i == 5)
                {
                    Console.WriteLine("Looping getting status " + status.ToString("X2") + Environment.NewLine);
                }
            }

            Console.WriteLine("I2C status: 0x" + status.ToString("X2"));
            // When 0x01 is clear and 0x02 is set, every set bit from 0x04 to 0x40 is printed, not
            // just the first. The method then closes and returns false without reading the chip.
            if (((status & 0x01) == 0) && ((status & 0x02) != 0))
            {
                if ((status & 0x04) != 0)
                {
                    Console.WriteLine("Slave address was not acknowledged, please check hardware and restart");
                }
                if ((status & 0x08) != 0)
                {
                    Console.WriteLine("Data was not acknowledged, please check hardware and restart");
                }
                if ((status & 0x10) != 0)
                {
                    Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart");
                }
                if ((status & 0x20) != 0)
                {
                    Console.WriteLine("I2C controller idle");
                }
                if ((status & 0x40) != 0)
                {
                    Console.WriteLine("I2C bus busy");
                }

                rcode = FT260_wrap.FT260_HID_Close(devstream);
                Console.WriteLine("Closing board and got status " + rcode.ToString());
                return false;
            }

            // Without that error condition, any of these bits are still printed as information,
            // and the read continues.
            if ((status & 0x04) != 0)
            {
                Console.WriteLine("Slave address was not acknowledged, please check hardware and restart");
            }
            if ((status & 0x08) != 0)
            {
                Console.WriteLine("Data was not acknowledged, please check hardware and restart");
            }
            if ((status & 0x10) != 0)
            {
                Console.WriteLine("Arbitration was lost either there is more than one bus master or there is an issue with the SDA or SCL line, please check hardware and restart");
            }
            if ((status & 0x20) != 0)
            {
                Console.WriteLine("I2C controller idle");
            }
            if ((status & 0x40) != 0)
            {
                Console.WriteLine("I2C us busy");
            }


            // The message says it is waiting on programming mode, but this step is only a fixed
            // 100 ms pause before the read.
            Console.WriteLine("Board opened waiting on FXCore to enter programming mode" + Environment.NewLine);
            Thread.Sleep(100);
            rcode = FT260_wrap.FT260_HID_I2C_Read(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref readbytes, bytes_2_read, ref bytes_to_write, 5000);
            Console.WriteLine("I2C status " + rcode.ToString());
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed reading status word" + Environment.NewLine);
                Console.WriteLine("Got status " + rcode.ToString());
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                Console.WriteLine("I2C write status " + rcode.ToString());
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                Console.WriteLine("Closing board and got status " + rcode.ToString());
                return false;
            }

            if (bytes_to_write != bytes_2_read)
            {
                Console.WriteLine("Wrong number of bytes returned reading status word");
                Console.WriteLine("Got status " + rcode.ToString());
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                Console.WriteLine("I2C write status " + rcode.ToString());
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                Console.WriteLine("Closing board and got status " + rcode.ToString());
                return false;
            }

            // Same little-endian serial assembly from bytes 8 to 11 as GetSerialNum.
            ser_num = (readbytes[11] << 24) | (readbytes[10] << 16) | (readbytes[9] << 8) | (readbytes[8]);

            Console.Write("Returned data:" + Environment.NewLine + "0x");
            // Dumps all 12 bytes from index 11 down to 0 as one hex number, so the serial number
            // appears first and byte 0 last.
            for (i = 11; i >= 0; i--)
            {
                Console.Write(readbytes[i].ToString("X2"));
            }

            Console.WriteLine(Environment.NewLine);

            //Decode the data bytes to make sure nothing is wrong
            //PROGRAM_DATA_CHK_OK = 0x10,
            //    PROGSLOT_ACTIVE = 0x08,
            //    MREG_ACTIVE = 0x04,
            //    SFR_ACTIVE = 0x02,
            //    CREG_ACTIVE = 0x01
            if ((readbytes[0] & 0x10) != 0)
            {
                Console.WriteLine("Program successfully received");
            }
            else
            {
                Console.WriteLine("Program was not successfully received");
            }

            // Byte 0 is treated as independent flag bits named in the comment above. Each bit gets
            // its own received or not-received line.
            if ((readbytes[0] & 0x08) != 0)
            {
                Console.WriteLine("At least 1 register presets successfully received");
            }
            else
            {
                Console.WriteLine("No register presets successfully received");
            }

            if ((readbytes[0] & 0x04) != 0)
            {
                Console.WriteLine("MREGs register presets successfully received");
            }
            else
            {
                Console.WriteLine("MREGs register preset wer not successfully received");
            }

            if ((readbytes[0] & 0x02) != 0)
            {
                Console.WriteLine("SFRs register presets successfully received");
            }
            else
            {
                Console.WriteLine("SFRs register preset wer not successfully received");
            }

            if ((readbytes[0] & 0x01) != 0)
            {
                Console.WriteLine("CREGs register presets successfully received");
            }
            else
            {
                Console.WriteLine("CREGs register preset wer not successfully received");
            }

            // Byte 1 is compared with several exact codes, and each comparison prints its own
            // line. Byte 1 = 0xFE therefore prints "Command recognized", "Command length error"
            // and the "in range" and "allowed" lines together.
            if (readbytes[1] == 0xFF)
            {
                Console.WriteLine("Unknown command");
            }
            else
            {
                Console.WriteLine("Command recognized");
            }

            if (readbytes[1] == 0xFE)
            {
                Console.WriteLine("Command length error");
            }
            else
            {
                Console.WriteLine("Command length correct");
            }

            if (readbytes[1] == 0xFD)
            {
                Console.WriteLine("Parameter out of range");
            }
            else
            {
                Console.WriteLine("Parameter in range");
            }

            if (readbytes[1] == 0xFC)
            {
                Console.WriteLine("Command not allowed in current state");
            }
            else
            {
                Console.WriteLine("Command allowed in current state");
            }

            // Only the exact value 0x80 is reported as a checksum mismatch.
            if (readbytes[1] == 0x80)
            {
                Console.WriteLine("Calculated checksum did not match received checksum");
            }
            else
            {
                Console.WriteLine("Calculated checksum and received checksum matched");
            }

            // Any value 0x40 to 0x4F in byte 1 is reported as an unknown program-transfer error.
            if ((readbytes[1] & 0xF0) == 0x40)
            {
                Console.WriteLine("Unknown program transfer error, state reset to STATE0");
            }
            else
            {
                Console.WriteLine("No unknown program transfer errors");
            }

            // Erase errors are high nibble 1, 2 or 3 with low nibble 0x0F. The write-error test
            // below excludes that low nibble, so 0x2F reports only an erase error.
            if ((readbytes[1] == 0x3F) || (readbytes[1] == 0x2F) || (readbytes[1] == 0x1F))
            {
                Console.WriteLine("FLASH erase error");
            }
            else
            {
                Console.WriteLine("No FLASH erase error");
            }


            // Write errors are high nibble 1 to 3 with any other low nibble. For example, 0x23
            // gives "FLASH write error" and "No FLASH erase error".
            if (((readbytes[1] & 0xF0) == 0x30 || (readbytes[1] & 0xF0) == 0x20 || (readbytes[1] & 0xF0) == 0x10) && ((readbytes[1] & 0x0F) != 0x0F))
            {
                Console.WriteLine("FLASH write error");
            }
            else
            {
                Console.WriteLine("No FLASH write error");
            }

            Console.WriteLine("Command high byte 0x" + readbytes[2].ToString("X2"));
            Console.WriteLine("Command low byte 0x" + readbytes[3].ToString("X2"));
            // The two-byte fields are printed high byte first. Slot status comes from bytes 5 and
            // 4, and version ID from bytes 7 and 6.
            Console.WriteLine("Program slots status 0x" + readbytes[5].ToString("X2") + readbytes[4].ToString("X2"));
            Console.WriteLine("Production version ID 0x" + readbytes[7].ToString("X2") + readbytes[6].ToString("X2"));
            Console.WriteLine("Serial number 0x" + ser_num.ToString("X8"));


            Console.WriteLine("Exiting programming mode" + Environment.NewLine);
            // Leaves programming mode whether or not do_open sent the entry bytes. On failure the
            // word is sent a second time before closing.
            byte[] er_bytes = new byte[2] { 0x5A, 0xA5 } ;
            er_bytes.CopyTo(sendcommand, 0);
            rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
            Console.WriteLine("Got status " + rcode.ToString());
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed exiting programming mode" + Environment.NewLine);
                byte[] ex_bytes = new byte[2] { 0x5A, 0xA5 };
                ex_bytes.CopyTo(sendcommand, 0);
                rcode = FT260_wrap.FT260_HID_I2C_Write(devstream, fxc_addr, FT260_wrap.FT260_I2C_FLAG.FT260_I2C_START_AND_STOP, ref sendcommand, 2, ref bytes_to_write);
                Console.WriteLine("I2C write status " + rcode.ToString());
                rcode = FT260_wrap.FT260_HID_Close(devstream);
                Console.WriteLine("Closing board got status " + rcode.ToString());
                return false;
            }

            // Close status is printed whatever it is, and only FT260_OK leads to the final pause
            // and a true result.
            Console.WriteLine("Closing board" + Environment.NewLine);
            rcode = FT260_wrap.FT260_HID_Close(devstream);
            Console.WriteLine("Closing board got status " + rcode.ToString());
            if (rcode != FT260_wrap.FT260_STATUS.FT260_OK)
            {
                Console.WriteLine("Failed closing board" + Environment.NewLine);
                return false;
            }
            // The same 100 ms pause after closing as in GetSerialNum.
            Thread.Sleep(100);
            return true;

        }
    }
}
