/*
 * Assembles a text source file into 32-bit instruction words and appends a report to an output
 * file. Pass one reads each line, records labels at the current program counter, checks each
 * mnemonic's parameter count, and resolves literal numbers. Pass two resolves the remaining
 * parameters from labels, the shared SymbolTable, register names, reserved words, and arithmetic
 * expressions. Pass three checks each value against its parameter type's range and packs it into
 * an integer field. If no errors were recorded, a code listing with the packed machine words is
 * written. Only a wrong parameter count stops assembly at once; other errors are logged and
 * assembly continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using theShuntingYard;

namespace FXCoreAsm
{
    /// <summary>
    /// Holds the state of one assembly run: the parsed instructions, the labels, and the symbol
    /// table shared with the caller.
    /// </summary>
    class Assembler
    {
        
        /// <summary>
        /// A label name paired with the program counter of the instruction that follows it.
        /// </summary>
        public struct label
        {
            /// <summary>
            /// Upper-case name with the trailing colon removed.
            /// </summary>
            public string name;
            /// <summary>
            /// Address of the next instruction emitted after the label. A label on a line of its
            /// own takes the address of the following instruction line.
            /// </summary>
            public int pc;
        }

        /// <summary>
        /// The caller's symbol table. It supplies symbol values and, through checkreg, register
        /// lookups for every pass.
        /// </summary>
        public SymbolTable thetable;
        private string filename;
        /// <summary>
        /// Path of the report file. assemble appends to this file rather than overwriting it.
        /// </summary>
        private string outter;
        /// <summary>
        /// Running total of clock counts for the listed instructions. assemble adds to it without
        /// resetting it, so repeated runs keep accumulating.
        /// </summary>
        public int prgclks;
        private int prgcore;


        /// <summary>
        /// Instructions in source order. The index equals each entry's pc, because pc grows by one
        /// for each instruction added.
        /// </summary>
        public List<code> program = new List<code>();
        /// <summary>
        /// Every label declared, in source order. Duplicates are reported but still added, so
        /// First/Find return the earliest one.
        /// </summary>
        public List<label> labels = new List<label>();
        private ReservedWords myreserved = new ReservedWords();

        public mnemonic asmtable = new mnemonic();

        /// <summary>
        /// Only stores the paths and the table reference. No file is opened until assemble runs.
        /// </summary>
        public Assembler(string thefile, string theoutfile, ref SymbolTable atable)
        {
            filename = thefile;
            outter = theoutfile;
            thetable = atable;
        }

        /// <summary>
        /// returns a label for a given address or null if none found
        /// </summary>
        /// <param name="thepc"></param>
        /// <returns></returns>
        public string getLabel(int thepc)
        {
            try
            {
                // First throws when no label has this address, and the catch turns that into null.
                // The trailing ": " makes the text two characters longer than the name, which the
                // listing's column padding relies on.
                return labels.First(item => item.pc == thepc).name + ": ";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Attempt to assemble the source in the file, and write the results to the output file.
        /// </summary>
        /// <returns>true if it was successful</returns>
        public bool assemble()
        {
            // Reused for each label line. Both fields are set before the struct is added, so no
            // stale value leaks between labels.
            label thelabel;
            int linecount = 0;
            // Address of the next instruction. After pass one it equals the total instruction
            // count, and pass three uses it as the program's end.
            int pc = 0;
            int slot = 0;
            // Length of the longest label name, used to pad the label column in the listing.
            int maxlabel = 0;
            decimal parse;
            string mystring, targ, targ2;
            // Flags for a ".L"/".U" suffix (larel) and an ".I" suffix (iarel) on the parameter
            // being processed. They are cleared for each parameter.
            bool larel = false;
            bool iarel = false;
            // Set false by every non-fatal error. It decides whether the listing is written and
            // what the method returns.
            bool passed = true;
            string symtemp;


            
            StreamReader sr = new StreamReader(filename);
            // The second argument opens the report in append mode, so the output of earlier runs
            // stays in the file.
            StreamWriter out1 = new StreamWriter(outter, true);

             out1.WriteLine("Start assembly"+Environment.NewLine);
            out1.WriteLine("Simple parameter resolution:");

            // Pass one handles a single source line per iteration, counting every line, including
            // blank ones, so error messages carry source line numbers.
            while ((mystring = sr.ReadLine()) != null)
            {
                linecount++;

                // UPPERCASE Everything
                mystring = mystring.ToUpper();

                //remove leading and trailing whitespace
                mystring = mystring.Trim();

                //remove any commas
                mystring = Regex.Replace(mystring, ",", " ");
                //remove any colons
                mystring = Regex.Replace(mystring, ":", ": ");
                //collapse multiple spaces into one
                mystring = Regex.Replace(mystring, @"\s+", " ");

                //Check for comments and strip following
                string pattern = @";|\/\/";
                // Everything after the first ";" or "//" is dropped. Index 0 always exists, even
                // for an empty line. Because ":" was widened to ": ", a line such as "LOOP:ADD R0"
                // now reads "LOOP: ADD R0".
                string[] stripcomment = Regex.Split(mystring, pattern);

                // empty line?
                stripcomment[0] = stripcomment[0].Trim();
                // Empty and comment-only lines are skipped here, as are lines that begin with ".".
                if ((stripcomment[0].Length > 0) && (!stripcomment[0].StartsWith(".", StringComparison.InvariantCultureIgnoreCase)))
                {
                    //maybe we have a label
                    string[] islabel = stripcomment[0].Split((char[])null, 2);

                                        
                    // The line is split on its first whitespace into at most two parts, so a first
                    // token containing ":" is taken as a label.
                    if(islabel[0].Contains(":"))
                    {
                        // Drops the last character, the colon. For example, "LOOP:" becomes
                        // "LOOP".
                        thelabel.name = (islabel[0].Trim().Substring(0,islabel[0].Trim().Length-1)).ToUpper();
                        thelabel.pc = pc;

                        // A repeated name is reported, but the label is still added below, so the
                        // earlier declaration is the one later lookups find.
                        if (labels.Any(listed => listed.name.ToUpper() == thelabel.name.ToUpper()))
                        {
                            common.code_error(out1, "label has already been declared.", linecount, thelabel.name);
                            passed = false;
                        }
                        labels.Add(thelabel);

                        // A line holding only a label produces no instruction, and pc stays where
                        // it is.
                        if (islabel.Count() <= 1)
                        {
                            continue;
                        }
                        
                        // after that pick up the mnemonic stuff
                        stripcomment[0] = islabel[1];
                    }

                    //split by comma or whitespace
                pattern = @",|\s+";
                    // Token 0 is the mnemonic and the rest are parameters. The comma alternative
                    // does nothing by now, since commas were already turned into spaces.
                    string[] myopcodes = Regex.Split(stripcomment[0], pattern);

                    // do we have a valid mnemonic?
                    if (asmtable.ismnemonic(myopcodes[0].Trim()))
                    {

                        //check the number of parameters before going any further
                        asminfo code_location = asmtable.value(myopcodes[0].Trim());

                        //do we have the correct number of parameters
                        code mycode = new code();
                        mycode.mnemonic = myopcodes[0].Trim();
                        mycode.machine = code_location.instbase;
                        mycode.pc = pc;
                        // Every instruction has exactly two parameter slots. Both start
                        // unresolved, with no name and value 0.
                        for (int count = 0; count < 2; count++)
                        {
                            mycode.paramvals[count] = 0;
                            mycode.paramnames[count] = null;
                            mycode.resolved[count] = false;
                        }

                        // The token count must be exactly numparam + 1. For example, a
                        // two-parameter mnemonic needs three tokens.
                        if (myopcodes.Count() == (code_location.numparam + 1))
                        {

                            //if we have parameters then build the parameter list in the structure
                            if (code_location.numparam > 0)
                            {
                                // Slot 1 is the first token after the mnemonic. Slot advances only
                                // for parameters whose type is not none, so a none slot uses up no
                                // source token.
                                slot = 1;
                                for (int count = 0; count < 2; count++)
                                {
                                    larel = false;
                                    iarel = false;
                                    // Records which bit field of the machine word this parameter
                                    // fills. The packing step in the listing loop reads this
                                    // value.
                                    mycode.pfield[count] = code_location.field[count];

                                    if (code_location.theparams[count] == paramtypes.none)
                                    {
                                        mycode.resolved[count] = true;
                                        mycode.paramnames[count] = null;
                                        mycode.paramvals[count] = 0;
                                    }
                                    else
                                    {

                                        // The original text, suffix included, is kept. Later
                                        // passes test its ".L"/".U" ending after myopcodes[slot]
                                        // has been trimmed.
                                        mycode.paramnames[count] = myopcodes[slot];

                                        //are we a relative address?
                                        if (myopcodes[slot].ToUpper().EndsWith(".L") || myopcodes[slot].ToUpper().EndsWith(".U"))
                                        {
                                            // Strips the two-character suffix so the number
                                            // parsers below see only the numeric text.
                                            myopcodes[slot] = myopcodes[slot].Substring(0, myopcodes[slot].Length - 2);
                                            larel = true;
                                        }
                                        if (myopcodes[slot].ToUpper().EndsWith(".I"))
                                        {
                                            myopcodes[slot] = myopcodes[slot].Substring(0, myopcodes[slot].Length - 2);
                                            iarel = true;
                                        }

                                        //convert any decimal to long
                                        if (decimal.TryParse(myopcodes[slot], NumberStyles.Number, CultureInfo.InvariantCulture, out parse))
                                        {
                                            // A decimal literal counts only when it contains a "."
                                            // and common.conS31I32 accepts it. Plain integers are
                                            // handled by int.TryParse below.
                                            if(myopcodes[slot].Contains("."))
                                            {

                                            mycode.resolved[count] = true;
                                            if (common.conS31I32(parse) != null)
                                                mycode.paramvals[count] = parse;
                                            else
                                            {
                                                common.code_error(out1, "Invalid range for a decimal value ", linecount, myopcodes[slot]);
                                                passed = false;
                                            }
                                        }
                                        }


                                        //convert from string to integer
                                        int result;
                                        // A plain integer such as "42" resolves here. Text that
                                        // does not parse leaves the slot unresolved for pass two.
                                        if (int.TryParse(myopcodes[slot], out result))
                                        {
                                            //we got an integer number so absolute
                                            mycode.resolved[count] = true;
                                            mycode.paramvals[count] = result;
                                        }

                                        // A malformed hex or binary literal throws. The catch logs
                                        // it and lets assembly continue with the slot unchanged.
                                        try
                                        {
                                        // Allows "0X" plus at most eight hex digits. A HexNumber
                                        // parse reads eight digits as a 32-bit two's-complement
                                        // value, so "0XFFFFFFFF" becomes -1.
                                        if ((myopcodes[slot].StartsWith("0X", StringComparison.InvariantCultureIgnoreCase)) && (myopcodes[slot].Length <= 10))
                                        {
                                            //we got a hex number so absolute
                                            mycode.resolved[count] = true;
                                            mycode.paramvals[count] = int.Parse(myopcodes[slot].Substring(2), NumberStyles.HexNumber);
                                        }

                                        // Underscores act as digit separators. For example,
                                        // "0B0001_0010" becomes 18.
                                        if (myopcodes[slot].StartsWith("0b", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            //we got a binary number so absolute
                                            mycode.resolved[count] = true;
                                            mycode.paramvals[count] = Convert.ToInt32(myopcodes[slot].Substring(2).Replace("_",""), 2);
                                        }
                                        }
                                        catch (Exception)
                                        {
                                            common.code_error(out1, "invalid numeric value ", linecount, myopcodes[slot]);
                                            passed = false;
                                        }


                                        //if we are told that its a .L or .U then just get what we need
                                        if (larel && mycode.resolved[count])
                                            {
                                                if (mycode.paramnames[count].ToUpper().EndsWith(".L"))
                                                {
                                                mycode.paramvals[count] = mycode.paramvals[count];
                                                }
                                                else
                                                {
                                                mycode.paramvals[count] = mycode.paramvals[count] ;
                                                }
                                            }
                                        else if (!larel && mycode.resolved[count])
                                        {
                                            //for addroffset and addres (range of values) we don't need .l or .u
                                            if ((code_location.theparams[count] == paramtypes.addr) || (code_location.theparams[count] == paramtypes.addroffset))
                                            {
                                                mycode.paramvals[count] = mycode.paramvals[count];
                                            }
                                            else
                                            {
                                                mycode.paramvals[count] = mycode.paramvals[count];
                                            }
                                        }
                                        // The flags are cleared for each parameter so a suffix on
                                        // one slot does not carry over to the next.
                                        larel = false;


                                        
                    if (iarel && mycode.resolved[count])
                    {
                        mycode.paramvals[count] = mycode.paramvals[count];
                    }
                    iarel = false;

                    //go on to next parameter
                    slot++;
                                    }
                                }
                            }
                            else
                            {
                                //else we don't have parameters so fill in the stupid zero values.
                                for (int count = 0; count < 2; count++)
                                {
                                    mycode.resolved[count] = true;
                                    mycode.paramvals[count] = 0;
                                    mycode.paramnames[count] = null;
                                }
                            }
                            //finalize it, then add to program
                            mycode.linenum = linecount;
                            // Stores the normalized, upper-cased line, not the original text. This
                            // is what error messages print.
                            mycode.rawline = mystring;
                            program.Add(mycode);

                            //go on to next mnemonic
                            pc = pc + 1;
                            // Instruction 1025 and later are each reported, but they are still
                            // added to the program.
                            if (pc > 1024)
                            {
                                common.code_error(out1, "Exceeds maximum number of instructions allowed in a program", linecount, mystring);
                                passed = false;
                            }
                        }
                        else
                        {
                            // A parameter count mismatch is the only error that ends assembly at
                            // once. Both streams are closed and no later pass runs.
                            out1.WriteLine("Line " + linecount + " PC = " + pc + " : \"" + mystring + "\" invalid number of parameters, expected " + code_location.numparam + " but found " + (myopcodes.Count() - 1));
                            if (myopcodes.Count() > 1)
                            {
                                for (int count = 1; count < myopcodes.Count(); count++)
                                {
                                    out1.WriteLine("Parameter " + count + " : " + myopcodes[count]);
                                }
                            }

                            out1.Close();
                            sr.Close();
                            return (false);
                        }
                    }
                    else
                    {
                        // An unknown mnemonic is logged, produces no instruction, and does not
                        // advance pc.
                        common.code_error(out1, myopcodes[0].Trim() + "\" is not a valid mnemonic", linecount, myopcodes[0].Trim());
                        passed = false;
                    }

                }
                
            } 
            out1.WriteLine("Done"+Environment.NewLine);



            //Finalize all parameters
            out1.WriteLine(Environment.NewLine + "Symbolic, label and complex parameter resolution:");
            // Pass two runs after all labels are known, so labels can be referenced both before
            // and after their declaration.
            for (int i = 0; i < program.Count(); i++)
            {
                code tempcode = new code();
                tempcode = program[i];

                larel = false;
                iarel = false;

                // Looked up again here because the code entry stores only the mnemonic text.
                asminfo code_location = asmtable.value(tempcode.mnemonic.Trim());

                int j = 0;
                while (j < 2)
                {
                    // Parameters already resolved in pass one, and none-type slots, are skipped.
                    if (tempcode.resolved[j].Equals(false))
                    {
                        targ = tempcode.paramnames[j];
                        if ((code_location.theparams[j].Equals(paramtypes.addroffset)))
                        {
                            // A relative jump's value is the distance past the next instruction.
                            // For example, an instruction at pc 3 with a label at pc 7 gets 7 - 3
                            // - 1 = 3.
                            if (labels.Exists(x => x.name.Equals(tempcode.paramnames[j].ToUpper())))
                            {
                                label labelstemp = labels.Find(x => x.name.Equals(tempcode.paramnames[j].ToUpper()));
                                tempcode.resolved[j] = true;
                                tempcode.paramvals[j] = labelstemp.pc - tempcode.pc - 1;
                            }
                        }
                        // An address parameter may name a symbol. A name that is not a symbol
                        // stays unresolved here and may still be handled as an expression below.
                        if ((code_location.theparams[j].Equals(paramtypes.addr)) && thetable.isSymbol(tempcode.paramnames[j]))
                        {
                            SymbolTable.symbol sym = (SymbolTable.symbol)thetable.symbolVal(tempcode.paramnames[j]);
                            tempcode.resolved[j] = true;
                            // Chooses the conversion by checking whether the value's text has a
                            // "." in it. decimal.ToInt32 truncates toward zero, so 12.7 becomes
                            // 12.
                            if (sym.rvalue.ToString().Contains("."))
                                tempcode.paramvals[j] = decimal.ToInt32(sym.rvalue);
                            else
                                tempcode.paramvals[j] = (int)sym.rvalue;
                        }
                        // A core-register parameter is first matched against primary register
                        // names, then against alternate names. If neither matches, the parameter
                        // is reported.
                        if (code_location.theparams[j].Equals(paramtypes.creg)) //will allow aliases for the user, but double field output registers not valid here.
                        {
                            if (thetable.checkreg.regset(tempcode.paramnames[j]) == regtypes.creg)
                            {
                                tempcode.resolved[j] = true;
                                Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.value(tempcode.paramnames[j], regtypes.creg);
                                tempcode.paramvals[j] = sym.number;
                            }
                            else
                            {
                                if (thetable.checkreg.isregisteralt(tempcode.paramnames[j]) == true)
                                {
                                    if (thetable.checkreg.altregset(tempcode.paramnames[j]) == regtypes.creg)
                                    {
                                        tempcode.resolved[j] = true;
                                        Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.altvalue(tempcode.paramnames[j]);
                                        tempcode.paramvals[j] = sym.number;
                                        // The continue jumps back to the while test with the same
                                        // j. Because resolved is now true, that pass skips
                                        // straight to j++. Without the continue, the error call
                                        // below would run.
                                        continue;
                                        //continue drops us to the innermost loop 
                                    }
                                }
                                common.code_error(out1, "No core register found by the name of " + tempcode.paramnames[j], tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                        }

                        // Same lookup as for core registers, but restricted to memory registers.
                        if (code_location.theparams[j].Equals(paramtypes.mreg)) //will allow aliases for the user, but double field output registers not valid here.
                        {
                            if (thetable.checkreg.regset(tempcode.paramnames[j]) == regtypes.mreg)
                            {
                                tempcode.resolved[j] = true;
                                Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.value(tempcode.paramnames[j], regtypes.mreg);
                                tempcode.paramvals[j] = sym.number;
                            }
                            else
                            {
                                if (thetable.checkreg.isregisteralt(tempcode.paramnames[j]) == true)
                                {
                                    if (thetable.checkreg.altregset(tempcode.paramnames[j]) == regtypes.mreg)
                                    {
                                        tempcode.resolved[j] = true;
                                        Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.altvalue(tempcode.paramnames[j]);
                                        tempcode.paramvals[j] = sym.number;
                                        continue;
                                        //continue drops us to the innermost loop 
                                    }
                                }
                                common.code_error(out1, "No memory register found by the name of " + tempcode.paramnames[j], tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                        }

                        // Same lookup again, restricted to special function registers.
                        if (code_location.theparams[j].Equals(paramtypes.sfr)) 
                        {
                            if (thetable.checkreg.regset(tempcode.paramnames[j]) == regtypes.sreg)
                            {
                                tempcode.resolved[j] = true;
                                Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.value(tempcode.paramnames[j], regtypes.sreg);
                                tempcode.paramvals[j] = sym.number;
                            }
                            else
                            {
                                if (thetable.checkreg.isregisteralt(tempcode.paramnames[j]) == true)
                                {
                                    if (thetable.checkreg.altregset(tempcode.paramnames[j]) == regtypes.sreg)
                                    {
                                        tempcode.resolved[j] = true;
                                        Registers.reginfo sym = (Registers.reginfo)thetable.checkreg.altvalue(tempcode.paramnames[j]);
                                        tempcode.paramvals[j] = sym.number;
                                        continue;
                                        //continue drops us to the innermost loop 
                                    }
                                }
                                common.code_error(out1, "No special function register found by the name of " + tempcode.paramnames[j], tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                        }


                        // Immediate parameters try, in order: a reserved word, the suffixes, and
                        // then a symbol. A symbol match is applied last, so it overrides a
                        // reserved word with the same name.
                        if ((code_location.theparams[j].Equals(paramtypes.imm1)) || (code_location.theparams[j].Equals(paramtypes.imm4)) || (code_location.theparams[j].Equals(paramtypes.imm5)) ||
                            (code_location.theparams[j].Equals(paramtypes.imm6)) || (code_location.theparams[j].Equals(paramtypes.imm16)) || (code_location.theparams[j].Equals(paramtypes.imm8d))
                            || (code_location.theparams[j].Equals(paramtypes.imm16d)))
                        {
                            targ = tempcode.paramnames[j];

                            //check for reserved words first
                            if (myreserved.isreserved(targ.ToUpper()))
                            {
                                tempcode.resolved[j] = true;
                                tempcode.paramvals[j] = myreserved.value(targ.ToUpper()).Value;
                                larel = false;
                                iarel = false;
                            }

                            //are we a relative address?
                            if (targ.ToUpper().EndsWith(".L") || targ.ToUpper().EndsWith(".U"))
                            {
                                // The suffix error does not stop processing. The suffix stays on
                                // targ, so the symbol lookup below normally fails.
                                if ((code_location.theparams[j] != paramtypes.imm16) && (code_location.theparams[j] != paramtypes.imm16d))
                                {
                                    common.code_error(out1, ".U and .L may only be used with imm16 or 1mm16d types", tempcode.linenum, targ);
                                    passed = false;
                                }
                                else
                                {
                                    // The suffix is removed only from the local copy. paramnames
                                    // keeps it, and pass three uses it to choose the 16-bit half.
                                    targ = targ.Substring(0, targ.Length - 2);
                                    larel = true;
                                }
                            }
                            if (targ.ToUpper().EndsWith(".I"))
                            {
                                targ = targ.Substring(0, targ.Length - 2);
                                iarel = true;
                            }


                            // A symbol's value becomes the parameter's value as is. That value may
                            // be fractional, which the imm8d/imm16d types need.
                            if (thetable.isSymbol(targ))
                            {
                                SymbolTable.symbol sym = (SymbolTable.symbol)thetable.symbolVal(targ);

                                tempcode.resolved[j] = true;
                                tempcode.paramvals[j] = sym.rvalue;
                                larel = false;

                                //truncate to a whole number
                                if (iarel)
                                {
                                    // ".I" keeps only the whole part. The int cast truncates
                                    // toward zero, so 3.9 becomes 3.
                                    tempcode.paramvals[j] = (int)tempcode.paramvals[j];
                                }
                                iarel = false;
                            }
                            else
                            {


                                //if we are told that its a .L or .U then just get what we need
                                if (larel)
                                    {
                                    if (tempcode.paramnames[j].ToUpper().EndsWith(".L"))
                                    {
                                        tempcode.paramvals[j] = tempcode.paramvals[j];
                                    }
                                    else
                                    {
                                        tempcode.paramvals[j] = tempcode.paramvals[j] ;
                                    }
                                }
                                else
                                {
                                    //for addroffset and addres (range of values) we don't need .l or .u
                                    if ((code_location.theparams[j] == paramtypes.addr) || (code_location.theparams[j] == paramtypes.addroffset))
                                    {
                                        tempcode.paramvals[j] = tempcode.paramvals[j];
                                    }
                                    else
                                    {
                                        tempcode.paramvals[j] = tempcode.paramvals[j];
                                    }
                                }
                                larel = false;
                            }


                        }

                        // The last attempt: parameters still unresolved are tried as arithmetic
                        // expressions.
                        if (!tempcode.resolved[j])
                        {

                            // Prints one "+" progress mark on the console for each parameter that
                            // reaches this step.
                            System.Console.Write("+");

                            // Only text containing an operator character is evaluated. A plain
                            // unknown name stays unresolved and is reported in pass three.
                            if (tempcode.paramnames[j].IndexOfAny("+-*/()^|&".ToCharArray()) >= 0)
                            {
                                targ = tempcode.paramnames[j];

                                //are we a relative address?
                                if (targ.ToUpper().EndsWith(".L") || targ.ToUpper().EndsWith(".U"))
                                {
                                    // Both flags are set for an expression with a suffix. The
                                    // half-word is chosen later from the suffix that paramnames
                                    // still holds.
                                    targ = targ.Substring(0, targ.Length - 2);
                                    larel = true;
                                    iarel = true;
                                }

                                //Gotta figure out what's involved here in first
                                ShuntingYard sy = new ShuntingYard();

                                // The expression is tokenized and then reordered into postfix
                                // order by the shunting-yard parser before any names are
                                // substituted.
                                var tr = new StringReader(targ);
                                IEnumerable<ShuntingYard.Token> inputTokens = sy.Tokenize(tr);
                                IEnumerable<ShuntingYard.Token> outputTokens = sy.ShuntingYardParse(inputTokens);

                                //for each temporary variable in the list, substitute its value
                                List<ShuntingYard.Token> solvedTokens = new List<ShuntingYard.Token>();
                                bool allResolved = true;
                                bool resolved = true;
                                // Register names inside expressions are looked up in this fresh
                                // Registers instance, not in thetable.checkreg.
                                Registers thecore = new Registers();

                                // Rebuilds the token list in order, with every variable replaced
                                // by a number token. All other tokens are copied as they are.
                                foreach (ShuntingYard.Token token in outputTokens)
                                {
                                    if (token.Type.Equals(ShuntingYard.TokenType.Invalid))
                                    {
                                        common.code_error(out1, "Invalid token found", tempcode.linenum, (token.Value).ToString());
                                        passed = false;
                                    }
                                    if (token.Type.Equals(ShuntingYard.TokenType.Variable))
                                    {
                                        resolved = false;
                                        symtemp = "";
                                        // A variable token may carry a leading minus. The sign is
                                        // split off for the lookup and put back in front of the
                                        // substituted number.
                                        if (token.Value.Substring(0, 1) == "-")
                                        {
                                            symtemp = "-";
                                            targ2 = token.Value.Substring(1);
                                        }
                                        else
                                        {
                                            symtemp = "";
                                            targ2 = token.Value;
                                        }

                                        // Lookup order is register number, then symbol value, then
                                        // reserved word. A name that is both a register and a
                                        // symbol takes the register number.
                                        if (thecore.regset(targ2) != null)
                                        {
                                            solvedTokens.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Number, symtemp + thecore.value(targ2, (regtypes)thecore.regset(targ2)).Value.number));
                                            resolved = true;
                                        }
                                        else if (thetable.isSymbol(targ2))
                                        {
                                            solvedTokens.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Number, symtemp + ((SymbolTable.symbol)thetable.symbolVal(targ2)).rvalue));
                                            resolved = true;
                                        }

                                        //Reserved variables
                                        if (resolved == false && myreserved.isreserved(targ2.ToUpper()))
                                        {
                                            solvedTokens.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Number, symtemp + myreserved.value(targ2.ToUpper()).ToString()));
                                            resolved = true;
                                        }
                                    }
                                    else
                                    {
                                        solvedTokens.Add(new ShuntingYard.Token(token.Type, token.Value));
                                    }
                                    // One unknown variable makes allResolved false for the whole
                                    // expression.
                                    allResolved &= resolved;

                                }//End of token resolution

                                // An expression with any unknown name is left unresolved rather
                                // than solved partially. Pass three then reports it.
                                if (allResolved)
                                {
                                    decimal result = sy.Solve(solvedTokens);
                                    tempcode.paramvals[j] = result;
                                    tempcode.resolved[j] = true;
                                    larel = false;
                                }

                            }//End of the complex token resolve section

                        } //End of the last processing step
                    }
                    //go on to the next value
                    j++;
                }
                // Writes the updated entry back into the program list.
                program[i] = tempcode;
            }
            // Ends the line of "+" progress marks on the console.
            Console.WriteLine(Environment.NewLine);
            out1.WriteLine("Done");



            //print out the label list
            out1.WriteLine(Environment.NewLine + "Label table");
            // Writes each label with its address as four digits and finds the longest name for
            // padding the listing.
            for (int i = 0; i < labels.Count(); i++)
            {
                out1.WriteLine(labels.ElementAt(i).name + " : " + labels.ElementAt(i).pc.ToString("D4"));
                if ((labels.ElementAt(i).name.Length) > maxlabel)
                {
                    maxlabel = labels.ElementAt(i).name.Length;
                }
            }
            out1.WriteLine("End label table");



            // assemble the array into binary
            for (int i = 0; i < program.Count(); i++)
            {
                // Pass three checks each resolved value against its type and stores the field bits
                // in paramint. Errors are counted, and the loop goes on to check the rest.
                code tempcode = new code();
                tempcode = program[i];
                asminfo code_location = asmtable.value(tempcode.mnemonic.Trim());

                for (int j = 0; j < 2; j++)
                {
                    // Anything still unresolved after pass two is reported here.
                    if (!tempcode.resolved[j])
                    {
                        common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is not resolved.", tempcode.linenum, tempcode.rawline);
                        passed = false;
                    }
                    else
                    {
                        //fix based on the type.  limit to correct range, verify that it is a valid register, etc
                        if (code_location.theparams[j].Equals(paramtypes.creg))  //will allow aliases for the user, but double field output registers not valid here.
                        {
                            // The resolved number must be a real register in the required set,
                            // whether it came from a name, an alias, or a literal.
                            if (thetable.checkreg.isregisternum(tempcode.paramvals[j], regtypes.creg) == false)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is not a valid core register.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                // The access check fails only when the register's access mode
                                // differs from what the instruction needs and is not RW. An RW
                                // register satisfies any requirement.
                                if (code_location.paramrw[j] != thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.creg).Value.rw)
                                if (thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.creg).Value.rw != readwrite.RW)
                                {
                                        common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is wrong type of register.", tempcode.linenum, tempcode.rawline);
                                        passed = false;
                                        // The continue skips setting paramint, so a rejected
                                        // register adds no bits.
                                        continue;
                                    }

                                // Register parameters are already whole numbers, so this cast only
                                // changes the type.
                                tempcode.paramint[j] = (int)tempcode.paramvals[j];
                            }

                        }

                        if (code_location.theparams[j].Equals(paramtypes.mreg))  //will allow aliases for the user, but double field output registers not valid here.
                        {
                            if (thetable.checkreg.isregisternum(tempcode.paramvals[j], regtypes.mreg) == false)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is not a valid mreg register.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                if (code_location.paramrw[j] != thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.mreg).Value.rw)
                                    if (thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.mreg).Value.rw != readwrite.RW)
                                    {
                                        common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is wrong type of register.", tempcode.linenum, tempcode.rawline);
                                        passed = false;
                                        continue;
                                    }
                                tempcode.paramint[j] = (int)tempcode.paramvals[j];
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.sfr))
                        {
                            if (thetable.checkreg.isregisternum(tempcode.paramvals[j], regtypes.sreg) == false)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is not a valid sreg register.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                if (code_location.paramrw[j] != thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.sreg).Value.rw)
                                    if (thetable.checkreg.valreg(tempcode.paramvals[j], regtypes.sreg).Value.rw != readwrite.RW)
                                    {
                                        common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " is wrong type of register.", tempcode.linenum, tempcode.rawline);
                                        passed = false;
                                        continue;
                                    }
                                tempcode.paramint[j] = (int)tempcode.paramvals[j];
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm1))
                        {
                            // imm1 allows only 0 or 1. The mask after the check takes out no bits.
                            if ((tempcode.paramvals[j] < 0) || tempcode.paramvals[j] > 1)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm1.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                tempcode.paramint[j] =((int)tempcode.paramvals[j] & 0x0001);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm4))
                        {
                            // imm4 covers 0 to 15 inclusive, which is four bits.
                            if ((tempcode.paramvals[j] < 0) || tempcode.paramvals[j] > 15)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm4.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x000F);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm5))
                        {
                            // imm5 covers 0 to 31 inclusive.
                            if ((tempcode.paramvals[j] < 0) || tempcode.paramvals[j] > 31)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm5.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x001F);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm6))
                        {
                            // imm6 covers 0 to 63 inclusive.
                            if ((tempcode.paramvals[j] < 0) || tempcode.paramvals[j] > 63)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm6.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x003F);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm16))
                        {
                            
                            // ".L" keeps the low half of the 32-bit value. For example, 0x12345678
                            // gives 0x5678.
                            if (tempcode.paramnames[j].ToUpper().EndsWith(".L"))
                            {
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x0000FFFF);
                            }
                            else if (tempcode.paramnames[j].ToUpper().EndsWith(".U"))
                            {
                                // ".U" keeps the high half. For example, 0x12345678 gives 0x1234.
                                tempcode.paramint[j] = (((int)tempcode.paramvals[j] >> 16) & 0x0000FFFF);
                            }
                            else if ((tempcode.paramnames[j].StartsWith("0X", StringComparison.InvariantCultureIgnoreCase)) && (tempcode.paramnames[j].Length <= 10))
                            {
                                // A hex literal of up to eight digits is masked to 16 bits without
                                // a range check. For example, 0xFFFFFFFF, parsed as -1, gives
                                // 0xFFFF.
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x0000FFFF);
                            }
                            else
                            {
                                tempcode.paramint[j] = (int)tempcode.paramvals[j];
                                // Any other value is cast to int and range-checked. The check is
                                // against -65536 to 65535, not masked.
                                if ((tempcode.paramint[j] < -65536) || tempcode.paramint[j] > 65535)
                                {
                                    common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm16.", tempcode.linenum, tempcode.rawline);
                                    passed = false;
                                }
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm8d))
                        {
                            // Fractional types accept values from -1 up to, but not including, 1.
                            if ((tempcode.paramvals[j] < -1.0m) || tempcode.paramvals[j] >= 1.0m)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm8d.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {
                                //MSB is byte 3
                                int hexval = (int)(tempcode.paramvals[j] * Int32.MaxValue);
                                // The fraction is scaled to 32-bit fixed point and the top byte is
                                // kept. For example, 0.5 scales to 0x3FFFFFFF, giving 0x3F, and
                                // -0.5 gives 0xC0.
                                tempcode.paramint[j] = ((hexval >> 24) & 0x00FF);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.imm16d))
                        {
                            if ((tempcode.paramvals[j] < -1.0m) || tempcode.paramvals[j] >= 1.0m)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " : " + tempcode.paramvals[j] + " invalid range for imm16d.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else if (tempcode.paramnames[j].ToUpper().EndsWith(".L"))
                            {
                                // ".L" keeps the low 16 bits of the scaled fraction. For example,
                                // 0.5 gives 0xFFFF.
                                tempcode.paramint[j] = ((int)(tempcode.paramvals[j] * Int32.MaxValue) & 0x0000FFFF);
                            }
                            else
                            {
                                // Otherwise the top 16 bits of the scaled fraction are kept. For
                                // example, 0.5 gives 0x3FFF.
                                int hexval = (int)(tempcode.paramvals[j] * Int32.MaxValue);
                                //MSB is byte 3
                                tempcode.paramint[j] = ((hexval >> 16) & 0x0000FFFF);
                            }
                        }

                        if (code_location.theparams[j].Equals(paramtypes.addroffset)) //address offset.  relative jump
                        {
                            // Offsets must lie from 0 to 1023, so only forward jumps fit in the
                            // ten-bit field.
                            if ((tempcode.paramvals[j] < 0) || tempcode.paramvals[j] > 1023)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " backwards or self jumping is not supported.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else if (((int)(tempcode.paramvals[j])) + tempcode.pc >= pc - 1)
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " attempting to jump past end of program.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {

                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x000003FF);
                            }


                        }
                        if (code_location.theparams[j].Equals(paramtypes.addr)) //relative memory address
                        {
                            // Addresses range from 0 to 32767 and are stored in 15 bits.
                            if ((tempcode.paramvals[j] < 0) || (tempcode.paramvals[j] >= 32768))
                            {
                                common.code_error(out1, "parameter: " + tempcode.paramnames[j] + " outside memory addressing range.", tempcode.linenum, tempcode.rawline);
                                passed = false;
                            }
                            else
                            {

                                //mask address into address range
                                tempcode.paramint[j] = ((int)tempcode.paramvals[j] & 0x00007FFF);
                            }
                        }
                    }

                }

            }


            //if failed to pass, bail out.
            if (!passed)
            {
                // When any error was recorded, the listing is not written and the method returns
                // false.
                out1.Close();
                sr.Close();
                return (false);
            }
            out1.WriteLine(Environment.NewLine + "Code Listing");
            out1.WriteLine("Line    PC     Binary    Source" );
            for (int i = 0; i < program.Count(); i++)
            {
                
                mystring = "";
                string mystring2 ="";
                string errorline = "";

                // Adds each instruction's clock and core figures from the mnemonic table.
                prgclks = prgclks + asmtable.value(program[i].mnemonic).clks;
                prgcore = prgcore + asmtable.value(program[i].mnemonic).coreu;

                // The opcode byte fills the top 8 bits. Field 0 places a parameter's low byte in
                // bits 16 to 23, and any other field places its low 16 bits in bits 0 to 15. For
                // example, opcode 0x12 with 0x05 and 0x1234 gives 0x12051234.
                uint mymacval = program[i].machine<<24;
                for (int j = 0; j < 2; j++)
                {

                    if ((int)program[i].pfield[j] == 0x00)
                    {
                        mymacval |= (uint)(((int)0x00FF0000) & (((int)program[i].paramint[j])<<16));
                    }
                    else
                    { 
                        mymacval |= (uint)((int)0x0000FFFF & ((int)program[i].paramint[j])); 
                    }

                }
                // The packed word replaces the opcode base in the program entry, so machine holds
                // the full instruction from here on.
                program[i].machine = mymacval;

                 mystring = program[i].mnemonic;
                // Pads the mnemonic to mnemax characters so parameter text lines up.
                for (int j = asmtable.mnemax - mystring.Length; j > 0 ; j--)
                {
                     mystring = mystring + " ";
                }

                for (int j = 0; j < 2; j++)
                {
                    //then add on our parameters
                    if (program.ElementAt(i).paramnames[j] != null)
                    { 
                        // Each parameter is shown with its packed bits, as two hex digits for the
                        // byte field and four digits for the word field.
                        if ((int)program.ElementAt(i).pfield[j] == 0x00)
                    { 
                        mystring = mystring + " " + program.ElementAt(i).paramnames[j] + "(0x" + ((int)program[i].paramint[j]).ToString("X2") + ")";
                    }
                    else
                    { 
                        mystring = mystring + " " + program.ElementAt(i).paramnames[j] + "(0x" + ((int)program[i].paramint[j]).ToString("X4") + ")";
                    }
                    }

                    if (!program.ElementAt(i).resolved[j])
                    {
                         errorline = "ERROR: " + (program.ElementAt(i).paramnames[j]) + " is unresolved";
                        passed = false;
                    }
                }

                //add the found labels
                if (getLabel(program.ElementAt(i).pc) != null)
                {
                     // Labels appear only on the instruction at their address, and getLabel
                     // returns the first match.
                     mystring2 = getLabel(program.ElementAt(i).pc);
                }
                // Pads the label column to maxlabel + 2, the two extra characters covering ": ".
                // For example, with maxlabel 5, "LOOP: " (6 characters) gets one space and an
                // unlabeled line gets seven.
                for (int j = maxlabel - mystring2.Length + 2; j > 0; j--)
                {
                     mystring2 = mystring2 + " ";
                }
                // A listing row shows the source line and pc as four digits, the machine word as
                // eight hex digits, the label column, and the mnemonic with its parameters.
                out1.WriteLine(program.ElementAt(i).linenum.ToString("D4") + " : " + program.ElementAt(i).pc.ToString("D4") + " : " + mymacval.ToString("X8") + " : " + mystring2 + mystring);
                if (errorline.Length > 0)
                {
                    out1.WriteLine(errorline);
                }
            }
            
            out1.WriteLine(Environment.NewLine + "Estimated core usage: NOT IMPLEMENTED YET");
            // pc still holds the instruction count from pass one.
            out1.WriteLine("Total instructions: " + pc.ToString());
     



            out1.Close();
            sr.Close();

            // Returns true only if no pass recorded an error.
            return (passed);
        }

    }
}
