using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using theShuntingYard;

namespace FXCoreAsm
{

  // These directives must be assigned from the line with the equ/mem/creg/mreg/sreg to a symbol 
  // name on the left hand side. Labels cannot have assignments on the same line.
  // some symbols can be defined with a .I suffix on the directive to force them to integers
  // RN gives a register an alt name
  // valid formats:
  //   Select A to come from ground and B to be connect to the feedback path from D
  //   :.creg RswAD_rswA, 5 ;
  //   :.creg RswAD_rswB ;
  //   :.mem CryssAccum, 10 ;
  //   :.mem CryssScratch ;
  //   :.equ CryssMPY, 2 ;
  //   :.equ CryssCHS ;
  //   :.equ MyAddress, 5 ;
  //   :.equ MyReg N4_pM_Lp_gain ;


  internal class SymbolTable
  {
    private string filename;
    private string outter;
    private bool symerror;

    public int linecount;
    public List<symbol> thetable = new List<symbol>();
    public Registers checkreg = new Registers();

    // store the source file and the output file names
    public SymbolTable(string thefile, string theoutfile)
    {
      filename = thefile;
      outter = theoutfile;
    }

    // find a symbol in the symbol table
    public bool isSymbol(string thename)
    {
      // Exact, case-sensitive comparison.
      return thetable.Any(listed => listed.name == thename);
    }

    /// <summary>
    /// Matches ignoring case and returns the first hit, or null when the name is absent. isSymbol
    /// above compares exact case.
    /// </summary>
    public symbol? symbolVal(string thename)
    {
      for (int i = 0; i < thetable.Count; i++)
      {
        if (thetable.ElementAt(i).name.Equals(thename, StringComparison.InvariantCultureIgnoreCase))
        {
          return (thetable.ElementAt(i));
        }
      }
      return (null);
    }

    // Big Picture: read the file, find symbol assignments, append to the assigned symbols table
    // Try to resolve the EQU, MEM, CREG and MREG symbols, resolve dependencies when found

    // Store the symbol from the line. Symbols can have periods in the name
    // for EQU definitions, the period means this symbol must always be an integer. E.G. 0.1 will be forced to 0.
    // mem instructions need instruction memory space reserved for them
    //   '#' appended to the mem symbol is the base memory address
    //   '!' appended to the mem symbol is the length 
    //   reads will reference the base symbol
    public bool loadTable()
    {
      // A single working struct is reused for every entry. Fields not set on a path carry over
      // from the previous use.
      symbol thesymbol = default(symbol);         // symbol to add to table
      linecount = 0;            // current line count

      int i = 0;
      decimal m;
      string line;
      bool forcei;

      // read file, check each line for match, if there is one, tokenize line in to left and right
      StreamReader reader = new StreamReader(filename);
      // Opened in append mode, so the report is added after whatever the output file already
      // holds.
      StreamWriter writer = new StreamWriter(outter, true);  // append to the file list.

      // say we started resolution
      writer.WriteLine("Start EQU/MEM/REG symbol resolution" + Environment.NewLine);

      // read the file, find symbols
      while ((line = reader.ReadLine()) != null)
      {
        linecount++;

        // convert to uppercase and trim whitespace
        line = line.ToUpper();
        line = line.Trim();
        // Whitespace runs collapse to one space, so Split(null, n) below yields one token per
        // word.
        line = Regex.Replace(line, @"\s+", " ");

        // remove any comments
        string[] uncommented = Regex.Split(line, @";|\/\/");

        // look for instructions
        // if we start with a period, that means its some sort of instruction, otherwise move on
        if ((uncommented[0].Length > 0) && uncommented[0].StartsWith(".", StringComparison.InvariantCultureIgnoreCase))
        {
          // First word without its leading period, so ".EQU.I" gives "EQU.I".
          string thestring = uncommented[0].Split(null, 2)[0].Trim().Substring(1);

          // check if we have a '.i' suffixe
          if (thestring.EndsWith(".I"))
          {
            thestring = thestring.Substring(0, thestring.Length - 2);
            forcei = true;
          }
          else
          {
            forcei = false;
          }

          // see if the symbol is defined in the types
          if (Enum.IsDefined(typeof(symtype), thestring) == false)
          {
            common.code_error(writer, "unknown directive " + thestring.ToString(), linecount, line);
            writer.Close();
            reader.Close();
            return (false);
          }

          // convert to an enum type
          symtype stype = (symtype)Enum.Parse(typeof(symtype), thestring);

          // make an array of the 3 parameters
          // 0 = .equ
          // 1 = name
          // 2 = value
          String[] lparts = uncommented[0].Split(null, 3);
          if (lparts.Count() == 3)
          {

            // For RN, part 1 is the new alt name and part 2 is an existing register. A register
            // can have only one alt name, and an alt name can be used only once.
            if (stype == symtype.RN)
            {
              // make sure pointerreg exists
              if (checkreg.regset(lparts[2].Trim()) != null)
              {
                // make sure the altname isn't already in use
                if (checkreg.isregisteralt(lparts[1].Substring(0).Trim()) == false)
                {
                  // make sure the register doesn't have an alt name already
                  if (checkreg.value(lparts[2].Trim(), (regtypes)checkreg.regset(lparts[2].Trim())).Value.altname.Equals(""))
                  {
                    // set alt name
                    if (checkreg.setalt(lparts[2].Trim(), (regtypes)checkreg.regset(lparts[2].Trim()), lparts[1].Substring(0).Trim()) == false)
                    {
                      common.code_error(writer, "Unknown error setting register " + lparts[2].Trim() + " alt name " + lparts[1].Substring(0).Trim(),
                        linecount, line);
                      writer.Close();
                      reader.Close();
                      return (false);
                    }
                  }
                  else
                  {
                    common.code_error(writer, "Register " + lparts[2].Trim() + " already has an alt name " +
                      checkreg.value(lparts[2].Trim(), (regtypes)checkreg.regset(lparts[2].Trim())).Value.altname,
                      linecount, line);
                    writer.Close();
                    reader.Close();
                    return (false);
                  }
                }
                else
                {
                  common.code_error(writer, "Alt name " + lparts[1].Substring(0).Trim() + " already in use",
                    linecount, line);
                  writer.Close();
                  reader.Close();
                  return (false);
                }
              }
              else
              {
                common.code_error(writer, "Register " + lparts[2].Trim() + " not found cannot assign alt name",
                  linecount, line);
                writer.Close();
                reader.Close();
                return (false);
              }
            }
            else
            {
              thesymbol.name = lparts[1].Substring(0).Trim();
              thesymbol.type = stype;
              thesymbol.subtype = symsubtype.EQUATION;
              thesymbol.resolved = false;
              thesymbol.value = lparts[2].Trim();
              thesymbol.rvalue = 0;
              thesymbol.linenum = linecount;
              thesymbol.lhs = false;
              thesymbol.regnum = 0;
              thesymbol.forced = symforcetype.NONE;

              // if its an integer, we are done
              if (decimal.TryParse(thesymbol.value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out m))
              {
                thesymbol.resolved = true;
                thesymbol.rvalue = m;
                thesymbol.subtype = symsubtype.DEC;
              }

              // i is reused here as scratch and is overwritten by the later loops.
              if (int.TryParse(thesymbol.value, out i))
              {
                thesymbol.resolved = true;
                thesymbol.rvalue = i;
                thesymbol.subtype = symsubtype.INT;
              }

              try
              {
              // hex value
              if (thesymbol.value.StartsWith("0X", StringComparison.InvariantCultureIgnoreCase))
              {
                thesymbol.resolved = true;
                thesymbol.rvalue = int.Parse(thesymbol.value.Substring(2),
                   System.Globalization.NumberStyles.HexNumber);
                thesymbol.subtype = symsubtype.HEX;
              }

              // binary value
              if (thesymbol.value.StartsWith("0b", StringComparison.InvariantCultureIgnoreCase))
              {
                thesymbol.resolved = true;
                thesymbol.rvalue = Convert.ToInt32(thesymbol.value.Substring(2).Replace("_", ""), 2);
                thesymbol.subtype = symsubtype.BIN;
              }
              }
              catch (Exception)
              {
                common.code_error(writer, "invalid numeric value " + thesymbol.value, linecount, line);
                writer.Close();
                reader.Close();
                return (false);
              }

              // check for duplicate symbol except for creg, mreg and sreg as we can make
              // two calls to the same register
              if (thetable.Any(listed => listed.name == thesymbol.name) &&
                  (!thesymbol.type.Equals(symtype.CREG)) &&
                  (!thesymbol.type.Equals(symtype.MREG)) &&
                  (!thesymbol.type.Equals(symtype.SREG))
                )
              {
                common.code_error(writer, "symbol has already been declared.", linecount, line);
                writer.Close();
                reader.Close();
                return (false);
              }

              // did we force this to be an integer?
              if (forcei == true)
              {
                thesymbol.forced = symforcetype.INT;
                thesymbol.subtype = symsubtype.INT;
              }

              // add to the table
              thetable.Add(thesymbol);
            }
          }
          else
          {
            common.code_error(writer, "missing parameters.", linecount, line);
            writer.Close();
            reader.Close();
            return (false);
          }
        }
      }
      reader.Close();

      // checks symbol names against reserved words
      ReservedWords reservedwords = new ReservedWords();

      // check for register and reserved word name conflicts
      foreach (symbol item in thetable)
      {
        symbol sitem = item;

        // check names against register names
        if ((checkreg.regset(sitem.name) != null) &&
          (!sitem.type.Equals(symtype.CREG)) &&
          (!sitem.type.Equals(symtype.MREG)) &&
          (!sitem.type.Equals(symtype.SREG))
          )
        {
          writer.WriteLine("ERROR: Symbol name " + sitem.name + " is a register name and may not be assigned a value in a " + sitem.type.ToString() + " statement." +
            Environment.NewLine);
          symerror = true;
        }
        else if (reservedwords.isreserved(sitem.name)) // check against reserved words
        {
          writer.WriteLine("ERROR: Symbol name " + sitem.name + " is a reserved word and may not be assigned a value in a " + sitem.type.ToString() + " statement." +
            Environment.NewLine);
          symerror = true;
        }
      }
      if (symerror)
      {
        writer.Close();
        return (false);
      }

      // some boolean to track how hard we terminated or if we finished the table
      // we will end if we loop 4 times - there should only be 2 symbol dependent symbols.

      int loops = 0;
      bool more = true;

      // loop on the symbol table, resolve symbols
      while ((more) && (loops < 4))
      {
        // Cleared at the start of each pass. Any resolution or substitution sets it again and
        // forces another pass.
        more = false;  // only go again if we resolved a symbol
        loops++;

        // find things to work with
        for (int x = 0; x < thetable.Count; x++)
        {
          // One progress dot is printed per entry examined in each pass.
          Console.Write(".");

          // skip stuff we've already resolved
          if (thetable.ElementAt(x).resolved == false)
          {
            // plain symbol references without operators are looked up by name
            if ((thetable.ElementAt(x).value.IndexOfAny("+-*/()^|&".ToCharArray()) < 0) &&
                (thetable.ElementAt(x).subtype == symsubtype.EQUATION))
            {
              // look for the name we assign to this thing
              for (int y = 0; y < thetable.Count; y++)
              {
                // skip symbols we can't resolve
                if (thetable.ElementAt(x).value.Equals(thetable.ElementAt(y).name, StringComparison.InvariantCultureIgnoreCase) && thetable.ElementAt(y).resolved == true)
                {
                  thesymbol.name = thetable.ElementAt(x).name;
                  thesymbol.type = thetable.ElementAt(x).type;
                  thesymbol.value = thetable.ElementAt(x).value;
                  thesymbol.linenum = thetable.ElementAt(x).linenum;
                  thesymbol.lhs = thetable.ElementAt(x).lhs;
                  thesymbol.regnum = thetable.ElementAt(x).regnum;
                  thesymbol.forced = thetable.ElementAt(x).forced;

                  thesymbol.resolved = true;
                  thesymbol.rvalue = thetable.ElementAt(y).rvalue;
                  thesymbol.subtype = thetable.ElementAt(y).subtype;

                  thetable[x] = thesymbol;
                  more = true; // time for another search
                }
              }

              // not resolved by a symbol, check the reserved words
              if (thetable.ElementAt(x).resolved == false)
              {
                String ccheck;
                // check value version
                if ((thetable.ElementAt(x).value.ToUpper().EndsWith(".L") || (thetable.ElementAt(x).value.ToUpper().EndsWith(".U"))))
                {
                  ccheck = thetable.ElementAt(x).value.Substring(0, thetable.ElementAt(x).value.Length - 2);
                }
                else
                {
                  ccheck = thetable.ElementAt(x).value;
                }
                if (reservedwords.isreserved(ccheck.ToUpper()))
                {
                  thesymbol.name = thetable.ElementAt(x).name;
                  thesymbol.type = thetable.ElementAt(x).type;
                  thesymbol.value = thetable.ElementAt(x).value;
                  thesymbol.linenum = thetable.ElementAt(x).linenum;
                  thesymbol.lhs = thetable.ElementAt(x).lhs;
                  thesymbol.regnum = thetable.ElementAt(x).regnum;
                  thesymbol.forced = thetable.ElementAt(x).forced;

                  thesymbol.resolved = true;
                  thesymbol.rvalue = (decimal)reservedwords.value(ccheck.ToUpper());
                  thesymbol.subtype = symsubtype.INT;

                  thetable[x] = thesymbol;
                  more = true; // time for another search
                }
              }
            }
            else
            {
              // try to tokenize it if its a numeric expression
              ShuntingYard sa = new ShuntingYard();
              TextReader tr = new StringReader(thetable.ElementAt(x).value);
              IEnumerable<ShuntingYard.Token> tokens = sa.Tokenize(tr);
              IEnumerable<ShuntingYard.Token> parts = sa.ShuntingYardParse(tokens);
              List<ShuntingYard.Token> newtokens = new List<ShuntingYard.Token>();
              string lookfor;
              string warning;
              int tindex;
              bool allok = true;
              bool resolvedsymbol = true;

              foreach (ShuntingYard.Token item in parts)
              {
                ShuntingYard.Token iitem = item;

                if (iitem.Type.Equals(ShuntingYard.TokenType.Invalid))
                {
                  writer.WriteLine("ERROR: Invalid token found \"" + iitem.Value.ToString() + "\" at line " + thetable.ElementAt(x).linenum.ToString() +
                    Environment.NewLine);
                  writer.Close();
                  reader.Close();
                  return (false);
                }

                // if its a variable name, try to resolve it
                if (iitem.Type.Equals(ShuntingYard.TokenType.Variable))
                {
                  resolvedsymbol = false;

                  warning = "";
                  // stip off the negate operator if it exists
                  if (iitem.Value.Substring(0, 1) == "-") //  some symbol names can begin with these items
                  {
                    warning = "-";
                    lookfor = iitem.Value.Substring(1);
                  }
                  else
                  {
                    warning = "";
                    lookfor = iitem.Value;
                  }

                  // each symbol
                  for (tindex = 0; tindex < thetable.Count; tindex++)
                  {
                    if (lookfor.Equals(thetable.ElementAt(tindex).name, StringComparison.InvariantCultureIgnoreCase) &&
                      thetable.ElementAt(tindex).resolved == true)
                    {
                      newtokens.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Number, warning + thetable.ElementAt(tindex).rvalue.ToString()));
                      more = true; // time for another search
                      resolvedsymbol = true;
                    }
                  }

                  // check reserved names
                  if (resolvedsymbol == false)
                  {
                    if (reservedwords.isreserved(lookfor.ToUpper()))
                    {
                      newtokens.Add(new ShuntingYard.Token(ShuntingYard.TokenType.Number, warning + reservedwords.value(lookfor.ToUpper()).ToString()));
                      more = true; // time for another search
                      resolvedsymbol = true;
                    }
                  }
                }
                else
                {
                  // it doesn't need to be resolved, just add it
                  newtokens.Add(new ShuntingYard.Token(iitem.Type, iitem.Value));
                }
                // resolvedsymbol is only cleared by a variable token, so one unresolved name keeps
                // the whole expression from being solved in this pass. The expression is retried
                // on the next loop.
                allok = allok & resolvedsymbol;
              }

              if (allok == true)
              {
                decimal thenum;

                thenum = sa.Solve(newtokens);

                thesymbol.name = thetable.ElementAt(x).name;
                thesymbol.type = thetable.ElementAt(x).type;
                thesymbol.value = thetable.ElementAt(x).value;
                thesymbol.linenum = thetable.ElementAt(x).linenum;
                thesymbol.lhs = thetable.ElementAt(x).lhs;
                // Expression results keep the EQUATION subtype, so a register preset from an
                // expression is treated as an S.31 fraction, not an integer.
                thesymbol.subtype = thetable.ElementAt(x).subtype;
                thesymbol.regnum = thetable.ElementAt(x).regnum;
                thesymbol.forced = thetable.ElementAt(x).forced;

                thesymbol.resolved = true;
                thesymbol.rvalue = thenum;
                thetable[x] = thesymbol;

                more = true; // time for another search
              }
            }
          }
        }
      }
      Console.WriteLine(Environment.NewLine);

      // do the other symbol names now
      // calculate memory addresses and push the symbol + # = base
      // and symbol + ! = length

      int memory;       // memory counter

      memory = 0;
      double vallen;

      for (i = 0; i < thetable.Count; i++)
      {
        // handle register presets
        if ((thetable.ElementAt(i).type.Equals(symtype.CREG)) ||
          (thetable.ElementAt(i).type.Equals(symtype.MREG)) ||
          (thetable.ElementAt(i).type.Equals(symtype.SREG)))
        {
          // lhs false means the entry is not yet bound to a register. This pass binds it and
          // stores the register number in regnum.
          if (thetable.ElementAt(i).lhs.Equals(false))
          {
            // does it exist as a register ?
            if (checkreg.regset(thetable.ElementAt(i).name) != null)
            {
              //
              // Go through the creg/mreg, build new symbol here, may need to make changes if we update the symbols structure
              //
              thesymbol.name = thetable.ElementAt(i).name;
              thesymbol.type = thetable.ElementAt(i).type;
              thesymbol.value = thetable.ElementAt(i).value;
              thesymbol.linenum = thetable.ElementAt(i).linenum;
              thesymbol.resolved = thetable.ElementAt(i).resolved;
              thesymbol.rvalue = thetable.ElementAt(i).rvalue;
              thesymbol.subtype = thetable.ElementAt(i).subtype;
              thesymbol.forced = thetable.ElementAt(i).forced;
              thesymbol.lhs = true;
              thesymbol.regnum = checkreg.value(thetable.ElementAt(i).name, (regtypes)checkreg.regset(thetable.ElementAt(i).name)).Value.number;

              // recreate the item
              thetable[i] = thesymbol;
            }
            else
            {
              // An alt name defined by RN is accepted only under the directive that matches its
              // register type. A CREG alt name used in an MREG line fails.
              if (checkreg.isregisteralt(thetable.ElementAt(i).name))
              {
                if (((thetable.ElementAt(i).type.Equals(symtype.CREG)) &&
                  (checkreg.altregset(thetable.ElementAt(i).name) == regtypes.creg)) ||
                  ((thetable.ElementAt(i).type.Equals(symtype.MREG)) &&
                  (checkreg.altregset(thetable.ElementAt(i).name) == regtypes.mreg)) ||
                  ((thetable.ElementAt(i).type.Equals(symtype.SREG)) &&
                  (checkreg.altregset(thetable.ElementAt(i).name) == regtypes.sreg))
                )
                {
                  //
                  // Go through the creg/mreg, build new symbol here, may need to make changes if we update the symbols structure
                  //
                  thesymbol.name = thetable.ElementAt(i).name;
                  thesymbol.type = thetable.ElementAt(i).type;
                  thesymbol.value = thetable.ElementAt(i).value;
                  thesymbol.linenum = thetable.ElementAt(i).linenum;
                  thesymbol.resolved = thetable.ElementAt(i).resolved;
                  thesymbol.rvalue = thetable.ElementAt(i).rvalue;
                  thesymbol.subtype = thetable.ElementAt(i).subtype;
                  thesymbol.forced = thetable.ElementAt(i).forced;
                  thesymbol.lhs = true;
                  // continue skips the two error branches below, which are reached only when no
                  // binding happened.
                  thesymbol.regnum = checkreg.altvalue(thetable.ElementAt(i).name).Value.number;

                  // recreate the item
                  thetable[i] = thesymbol;

                  continue;
                }

                writer.WriteLine("ERROR: Attempting to preset register " + thetable.ElementAt(i).name +
                                 " with the wrong directive at line " + thetable.ElementAt(i).linenum.ToString() + Environment.NewLine);
                writer.Close();
                reader.Close();
                return (false);
              }

              writer.WriteLine("ERROR: Attempting to preset non-existant register " + thetable.ElementAt(i).name +
                               " at line " + thetable.ElementAt(i).linenum.ToString() + Environment.NewLine);
              writer.Close();
              reader.Close();
              return (false);
            }
          }
        }
      }

      // Go through the core, mreg, and sreg registers and their value assignments, set the register values
      // If something isn't found, bail out.
      for (i = thetable.Count - 1; i >= 0; i--)
      {
        if ((thetable.ElementAt(i).type.Equals(symtype.CREG)) ||
          (thetable.ElementAt(i).type.Equals(symtype.MREG)) ||
          (thetable.ElementAt(i).type.Equals(symtype.SREG)))
        {
          if (thetable.ElementAt(i).lhs.Equals(true))
          {
            // does it exist as a register ? 
            regtypes rtype;
            if (thetable.ElementAt(i).type.Equals(symtype.CREG)) rtype = regtypes.creg;
            else if (thetable.ElementAt(i).type.Equals(symtype.MREG)) rtype = regtypes.mreg;
            else rtype = regtypes.sreg;

            if (checkreg.valnum(thetable.ElementAt(i).regnum, rtype) != null)
            {
              if (checkreg.issetable(checkreg.valnum(thetable.ElementAt(i).regnum, rtype), rtype) == false)
              {
                writer.WriteLine("ERROR: Attempting to set value to a register that is not presetable " + checkreg.valnum(thetable.ElementAt(i).regnum, rtype) +
                   " at line " + thetable.ElementAt(i).linenum.ToString() + Environment.NewLine);
                writer.Close();
                reader.Close();
                return (false);
              }

              int resolvedvalue;
              resolvedvalue = 0;

              // make sure its the right type of value
              if (thetable.ElementAt(i).resolved == true)
              {
                // The .I suffix overrides the subtype, so 2.7 presets as 2. A decimal too large
                // for int makes this cast throw rather than clamp.
                if (thetable.ElementAt(i).forced != symforcetype.NONE)
                {
                  // force it to an integer
                  if (thetable.ElementAt(i).forced == symforcetype.INT)
                  {
                    resolvedvalue = (int)thetable.ElementAt(i).rvalue;
                  }
                }
                else // return the proper format
                {
                  switch (thetable.ElementAt(i).subtype)
                  {
                    // INT, BIN, HEX and the default case take rvalue unchanged. Only DEC and
                    // EQUATION values go through S.31 scaling.
                    case symsubtype.INT:
                      resolvedvalue = (int)thetable.ElementAt(i).rvalue;
                      break;

                    case symsubtype.DEC:
                    case symsubtype.EQUATION:
                      // only fix decimal values for core, mreg, sreg
                      if ((thetable.ElementAt(i).type == symtype.CREG) ||
                        (thetable.ElementAt(i).type == symtype.MREG) ||
                        (thetable.ElementAt(i).type == symtype.SREG))
                      {
                        // make sure its in the S.31 range for a fixed point instruction
                        if ((thetable.ElementAt(i).rvalue > 0.999999999534338m) ||
                            (thetable.ElementAt(i).rvalue < -1.0m))
                        {
                          writer.WriteLine("ERROR(638): Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                            " - Value " + thetable.ElementAt(i).rvalue.ToString() + " is outside the allowed range for an S.31 of " +
                               (-1.0m).ToString() + " to +" +
                               (0.999999999534338m).ToString()
                          );

                          writer.Close();
                          reader.Close();
                          return (false);
                        }
                        // Scales a fraction to S.31 with a factor of 0x80000000, and the int cast
                        // truncates toward zero. For example 0.5 becomes 1073741824 and -1.0
                        // becomes -2147483648.
                        resolvedvalue = (int)(thetable.ElementAt(i).rvalue * 0x80000000);
                      }
                      break;

                    case symsubtype.BIN:
                      resolvedvalue = (int)thetable.ElementAt(i).rvalue;
                      break;

                    case symsubtype.HEX:
                      resolvedvalue = (int)thetable.ElementAt(i).rvalue;
                      break;

                    default:
                      resolvedvalue = (int)thetable.ElementAt(i).rvalue;
                      break;
                  }
                }

                // check the limits of the register and set the resolved value
                if (checkreg.regsize(thetable.ElementAt(i).regnum, rtype) <= 0)
                {
                  writer.WriteLine("ERROR: Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                                   ": " + thetable.ElementAt(i).name +
                                   " - Register returns a 0 or negative size?????");
                  writer.Close();
                  reader.Close();
                  return (false);
                }

                // 32-bit registers skip this test because any int fits. For a size of n bits the
                // accepted range is -2^(n-1) to 2^n - 1, so for 8 bits that is -128 to 255.
                if (checkreg.regsize(thetable.ElementAt(i).regnum, rtype) != 32)
                {
                  // check the limits of the register and set the resolved value
                  if (resolvedvalue >=
                    Math.Pow(2, (checkreg.regsize(thetable.ElementAt(i).regnum, rtype)))
                    || resolvedvalue <
                    -Math.Pow(2, (checkreg.regsize(thetable.ElementAt(i).regnum, rtype) - 1)))
                  {
                    writer.WriteLine("ERROR: Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                                     ": " + thetable.ElementAt(i).name +
                                     " - Register preset value exceeds size for this register");
                    writer.Close();
                    reader.Close();
                    return (false);
                  }
                }

                // A second directive for the same register fails here, unless beenpreset accepts
                // it for the given value. Duplicate names for CREG, MREG and SREG were let through
                // at load time for this reason.
                if (checkreg.beenpreset(thetable.ElementAt(i).regnum, rtype, resolvedvalue) == false)
                {
                  checkreg.setpreset(thetable.ElementAt(i).regnum, rtype, resolvedvalue);
                  // After a register preset is applied, its symbol leaves the table, so it is not
                  // counted in loadok or listed among the resolved symbols.
                  thetable.RemoveAt(i); // move on to next register
                }
                else
                {
                  writer.WriteLine("ERROR: Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                                   ": " + thetable.ElementAt(i).name +
                                   " - Attempting to assign multiple preset values to the same register");
                  writer.Close();
                  reader.Close();
                  return (false);
                }
              }
              else // didn't resolve so bail
              {
                writer.WriteLine("ERROR: Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                                 ": " + thetable.ElementAt(i).name +
                                 " - Unable to resolve preset value");
                writer.Close();
                reader.Close();
                return (false);
              }
            }
            else
            {
              writer.WriteLine("ERROR: Invalid register/type pairing " + thetable.ElementAt(i).name +
                 " for a " + thetable.ElementAt(i).type.ToString() +
                 " at line " + thetable.ElementAt(i).linenum.ToString() + Environment.NewLine);
              writer.Close();
              reader.Close();
              return (false);
            }
          }
        }
      }

      // Calculate the memory addresses for read and writes
      for (i = 0; i < thetable.Count; i++)
      {
        if (thetable.ElementAt(i).type.Equals(symtype.MEM))
        {
          // The '#' and '!' entries appended by this loop are reached again because the loop bound
          // is re-read on each pass. The subtype check keeps them from being allocated in turn.
          if (!(thetable.ElementAt(i).subtype.Equals(symsubtype.MEML)) && !(thetable.ElementAt(i).subtype.Equals(symsubtype.MEMR)))
          {
            // Rounds half to even, so a length of 2.5 becomes 2 and 3.5 becomes 4, before the
            // negative check.
            vallen = Math.Round((double)thetable.ElementAt(i).rvalue, MidpointRounding.ToEven);
            if (vallen < 0)
            {
              writer.WriteLine("ERROR: Attempting to assign negative memory length " + vallen.ToString() + " for  " + thetable.ElementAt(i).name);
              writer.Close();
              reader.Close();
              return (false);
            }

            // write the memory line
            writer.Write("Memory  - " + thetable.ElementAt(i).name + ": Start at " + memory.ToString() + " End at " +
              (memory + Convert.ToInt32(vallen)).ToString() +
              Environment.NewLine);

            // adjust the rvalue of the current symbol to have the base address and go writing a new symbol
            thesymbol.name = thetable.ElementAt(i).name;
            thesymbol.type = thetable.ElementAt(i).type;
            thesymbol.value = thetable.ElementAt(i).value;
            thesymbol.linenum = thetable.ElementAt(i).linenum;
            thesymbol.resolved = thetable.ElementAt(i).resolved;
            thesymbol.subtype = thetable.ElementAt(i).subtype;
            thesymbol.forced = thetable.ElementAt(i).forced;
            thesymbol.rvalue = (decimal)memory;
            thesymbol.lhs = true;
            thesymbol.regnum = 0;
            // recreate the item
            thetable[i] = thesymbol;

            // add read symbol
            symbol newthesymbol;
            newthesymbol.name = thetable.ElementAt(i).name + "#";
            newthesymbol.type = thetable.ElementAt(i).type;
            newthesymbol.value = thetable.ElementAt(i).value;
            newthesymbol.linenum = thetable.ElementAt(i).linenum;
            newthesymbol.resolved = thetable.ElementAt(i).resolved;
            newthesymbol.subtype = symsubtype.MEMR;
            newthesymbol.forced = symforcetype.NONE;
            // The '#' symbol holds base plus length, not the base. With base 0 and length 10,
            // NAME# is 10, NAME itself holds 0, and the next block starts at 11.
            newthesymbol.rvalue = (decimal)memory + Convert.ToInt32(vallen);
            newthesymbol.lhs = true;
            newthesymbol.regnum = 0;

            if (!isSymbol(newthesymbol.name))
            {
              writer.Write("     Read symbol - " + newthesymbol.name + ": Address " +
                            newthesymbol.rvalue.ToString() + Environment.NewLine);

              thetable.Add(newthesymbol);
              // Each block takes length plus one addresses, and the counter only moves once the
              // '#' symbol is added. A length of 0 still uses one address.
              memory = memory + Convert.ToInt32(vallen) + 1;
            }
            else
            {
              writer.WriteLine("ERROR: Memory read address symbol already defined: " + newthesymbol.name);
              writer.Close();
              reader.Close();
              return (false);
            }

            // add length symbol
            newthesymbol.name = thetable.ElementAt(i).name + "!";
            newthesymbol.type = thetable.ElementAt(i).type;
            newthesymbol.value = thetable.ElementAt(i).value;
            newthesymbol.linenum = thetable.ElementAt(i).linenum;
            newthesymbol.resolved = thetable.ElementAt(i).resolved;
            newthesymbol.subtype = symsubtype.MEML;
            newthesymbol.forced = symforcetype.NONE;
            newthesymbol.rvalue = Convert.ToInt32(vallen);
            newthesymbol.lhs = true;
            newthesymbol.regnum = 0;

            if (!isSymbol(newthesymbol.name))
            {
              writer.Write("     Length symbol - " + newthesymbol.name + ": Length " +
                           newthesymbol.rvalue.ToString() + Environment.NewLine);

              thetable.Add(newthesymbol);
            }
            else
            {
              writer.WriteLine("ERROR: Memory length symbol already defined: " + newthesymbol.name);
              writer.Close();
              reader.Close();
              return (false);

            }
          }
        }
      }

      // need to monitor memory usage here
      if (memory > ((32 * 1024)))
      {
        writer.WriteLine("ERROR: Attempting to assign too much memory, maximum of " + (32 * 1024));
        writer.Close();
        reader.Close();
        return (false);
      }

      // print some memory usage stats, this is totaling up the mem size symbol
      writer.WriteLine("Used " + memory + " memory of " + (32 * 1024) + " available (" +
        (((decimal)memory / (32 * 1024))).ToString("P2") + " used)" + Environment.NewLine);

      // print all of our resolved symbols
      bool loadok = true;

      for (i = 0; i < thetable.Count; i++)
      {
        // Any entry left unresolved makes the result false, but the report is still written to the
        // end.
        loadok = loadok && thetable.ElementAt(i).resolved;

        if (thetable.ElementAt(i).resolved == true)
        {
          if (thetable.ElementAt(i).forced != symforcetype.NONE)
          {
            // force it to an integer
            if (thetable.ElementAt(i).forced == symforcetype.INT)
            {
              thesymbol = thetable.ElementAt(i);
              thesymbol.rvalue = (int)thetable.ElementAt(i).rvalue;
              thetable[i] = thesymbol;
            }
          }
          else // return the proper format
          {
            switch (thetable.ElementAt(i).subtype)
            {
              case symsubtype.DEC:
              case symsubtype.EQUATION:
                // only fix decimal values for core, mreg, sreg
                if ((thetable.ElementAt(i).type == symtype.CREG) ||
                  (thetable.ElementAt(i).type == symtype.MREG) ||
                  (thetable.ElementAt(i).type == symtype.SREG))
                {
                  // make sure its in the S.31 range for a fixed point instruction
                  if ((thetable.ElementAt(i).rvalue > 0.999999999534338m) ||
                      (thetable.ElementAt(i).rvalue < -1.0m))
                  {
                    loadok = false;
                    writer.WriteLine("ERROR(854): Line " + thetable.ElementAt(i).linenum.ToString("D4") +
                            " - Value " + thetable.ElementAt(i).rvalue.ToString() + " is outside the allowed range for an S.31 of " +
                               (-1.0m).ToString() + " to +" +
                               (0.999999999534338m).ToString()
                    );
                  }
                }
                break;
            }
          }

          // Only EQU symbols are listed by value. MEM results appear in the memory lines printed
          // earlier.
          if (thetable.ElementAt(i).type.Equals(symtype.EQU))
          {
            writer.WriteLine("Line " + thetable.ElementAt(i).linenum.ToString("D4") + ": " + thetable.ElementAt(i).name +
              " - Resolved value: " + thetable.ElementAt(i).rvalue.ToString());
          }
        }
        else
        {
          writer.WriteLine("ERROR: Line " + thetable.ElementAt(i).linenum.ToString("D4") + ": " + thetable.ElementAt(i).name
            + " - Unable to resolve value");

        }
      }

      // print out the core register values
      writer.WriteLine(Environment.NewLine + "Core register preset values");

      // A KeyNotFoundException raised while listing a register set ends the pass with failure
      // after closing the files.
      try
      {
        foreach (KeyValuePair<string, Registers.reginfo> kvp in checkreg.creg)
        {
          if (checkreg.issetable(kvp.Key, regtypes.creg))
          {
            //
            // <key> "(" <alt name> "): 0x<value>((<rvalue as an integer> or <rvalue as a decimal>)"
            // e.g. reg1(MyReg): 0xff(255 or 0.000000119)
            //
            writer.Write(kvp.Key + "(" + kvp.Value.altname + "): 0x" + kvp.Value.resolvedvalue.ToString("X8"));
            if (kvp.Value.resolvedvalue != 0)
            {
              // Divides by 2^31 to show the value as an S.31 fraction, so 0x40000000 prints as
              // 0.5.
              writer.Write("(" + kvp.Value.resolvedvalue.ToString() + " or " + ((decimal)kvp.Value.resolvedvalue / 0x80000000).ToString() + ")");
            }
            writer.Write(Environment.NewLine);
          }
        }
      }
      catch (KeyNotFoundException)
      {
        writer.WriteLine(Environment.NewLine + "ERROR: Error printing core register data" + Environment.NewLine);
        writer.Close();
        reader.Close();
        return (false);
      }

      // print out the mreg registers values
      writer.WriteLine(Environment.NewLine + "MREG register preset values");

      try
      {
        foreach (KeyValuePair<string, Registers.reginfo> kvp in checkreg.mreg)
        {
          if (checkreg.issetable(kvp.Key, regtypes.mreg))
          {
            //
            // <key> "(" <alt name> "): 0x<value>((<rvalue as an integer> or <rvalue as a decimal>)"
            // e.g. reg1(MyReg): 0xff(255 or 0.000000119)
            //
            writer.Write(kvp.Key + "(" + kvp.Value.altname + "): 0x" + kvp.Value.resolvedvalue.ToString("X8"));
            if (kvp.Value.resolvedvalue != 0)
            {
              writer.Write("(" + kvp.Value.resolvedvalue.ToString() + " or " + ((decimal)kvp.Value.resolvedvalue / 0x80000000).ToString() + ")");
            }
            writer.Write(Environment.NewLine);
          }
        }
      }
      catch (KeyNotFoundException)
      {
        writer.WriteLine(Environment.NewLine + "ERROR: Error printing mreg register data" + Environment.NewLine);
        writer.Close();
        reader.Close();
        return (false);
      }

      // print out the sreg registers values
      writer.WriteLine(Environment.NewLine + "SREG register preset values");

      try
      {
        foreach (KeyValuePair<string, Registers.reginfo> kvp in checkreg.sreg)
        {
          if (checkreg.issetable(kvp.Key, regtypes.sreg))
          {
            //
            // <key> "(" <alt name> "): 0x<value>(<rvalue as an integer>)"
            // e.g. reg1(MyReg): 0xff(255)
            //
            writer.Write(kvp.Key + "(" + kvp.Value.altname + "): 0x" + kvp.Value.resolvedvalue.ToString("X8"));
            // SREG values are shown only as integers, with no fractional reading.
            if (kvp.Value.resolvedvalue != 0)
            {
              writer.Write("(" + kvp.Value.resolvedvalue.ToString() + ")");
            }
            writer.Write(Environment.NewLine);
          }
        }
      }
      catch (KeyNotFoundException)
      {
        writer.WriteLine(Environment.NewLine + "ERROR: Error printing sreg register data" + Environment.NewLine);
        writer.Close();
        reader.Close();
        return (false);
      }

      // end resolution section
      writer.WriteLine(Environment.NewLine + "End EQU/MEM/REG symbol resolution" + Environment.NewLine);
      writer.Close();

      // return loaded status
      return (loadok);
    }

    /// <summary>
    /// MEMR and MEML mark the generated '#' and '!' entries. No directive produces them.
    /// </summary>
    public enum symsubtype : int { INT = 1, DEC, EQUATION, HEX, BIN, MEMR, MEML };

    public enum symforcetype : int { NONE = 0, INT = 1 };

    public enum symtype : int { EQU = 1, MEM, CREG, MREG, SREG, RN };

    /// <summary>
    /// Value type, so a table entry is never edited in place: each change builds a full copy in a
    /// local and assigns it back by index, as in thetable[x] = thesymbol.
    /// </summary>
    public struct symbol
    {
      public string name;
      public symtype type;
      public symsubtype subtype;
      public bool resolved;
      public string value;
      public decimal rvalue;
      public int linenum;
      /// <summary>
      /// true once the entry is bound to a register or given a memory address.
      /// </summary>
      public bool lhs;
      public int regnum;
      public symforcetype forced;
    };
  }
}
