using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FXCoreAsm
{
    /// <summary>
    /// The FXCore register sets (creg, mreg, sreg), each in register order, as read from the chip
    /// data file FXCoreChip.txt, with the alt names (.RN) and presets (.CREG/.MREG/.SREG) of one
    /// assembly.
    /// </summary>
    internal class Registers
    {
        public struct reginfo
        {
            public int number;
            public string altname;
            public int resolvedvalue;
            public readwrite rw;
            public int size;
            public bool setable;
            public bool preset;
        }

        public Dictionary<string, reginfo> creg = new Dictionary<string, reginfo>();
        public Dictionary<string, reginfo> mreg = new Dictionary<string, reginfo>();
        public Dictionary<string, reginfo> sreg = new Dictionary<string, reginfo>();

        private static List<string[]> chipdata;

        /// <summary>
        /// The lines of the chip data file whose first word is kind, split into words.
        /// </summary>
        public static IEnumerable<string[]> chiplines(string kind)
        {
            if (chipdata == null)
            {
                List<string[]> lines = new List<string[]>();
                using (StreamReader sr = new StreamReader(typeof(Registers).Assembly.GetManifestResourceStream("FXCoreChip.txt")))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length > 0 && !words[0].StartsWith("#")) { lines.Add(words); }
                    }
                }
                chipdata = lines;
            }
            return chipdata.Where(w => w[0] == kind);
        }

        public Registers()
        {
            foreach (regtypes rt in Enum.GetValues(typeof(regtypes)))
            {
                foreach (string[] w in chiplines(rt.ToString().ToUpper()))
                {
                    reginfo ri = new reginfo { number = int.Parse(w[2]), altname = "", size = int.Parse(w[3]),
                        rw = (readwrite)Enum.Parse(typeof(readwrite), w[4]), setable = w[5] == "Y" };
                    set(rt).Add(w[1], ri);
                }
            }
        }

        private Dictionary<string, reginfo> set(regtypes rt)
        {
            return rt == regtypes.creg ? creg : (rt == regtypes.mreg ? mreg : sreg);
        }

        private string keyof(int num, regtypes rt)
        {
            return set(rt).Where(kvp => kvp.Value.number == num).Select(kvp => kvp.Key).FirstOrDefault();
        }

        /// <summary>The set that holds a register of this name, or null.</summary>
        public regtypes? regset(string name)
        {
            foreach (regtypes rt in Enum.GetValues(typeof(regtypes)))
            {
                if (set(rt).ContainsKey(name.ToUpper())) { return rt; }
            }
            return null;
        }

        public reginfo? value(string name, regtypes rt)
        {
            reginfo ri;
            if (set(rt).TryGetValue(name.ToUpper(), out ri)) { return ri; }
            return null;
        }

        public bool isregisteralt(string name)
        {
            return altregset(name) != null;
        }

        /// <summary>The set of the register whose alt name this is, or null.</summary>
        public regtypes? altregset(string name)
        {
            foreach (regtypes rt in Enum.GetValues(typeof(regtypes)))
            {
                if (set(rt).Values.Any(ri => ri.altname.Equals(name, StringComparison.InvariantCultureIgnoreCase))) { return rt; }
            }
            return null;
        }

        public reginfo? altvalue(string name)
        {
            regtypes? rt = altregset(name);
            if (rt == null) { return null; }
            return set((regtypes)rt).Values.First(ri => ri.altname.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool setalt(string name, regtypes rt, string alt)
        {
            reginfo? ri = value(name, rt);
            if (ri == null) { return false; }
            reginfo r = ri.Value;
            r.altname = alt;
            set(rt)[name.ToUpper()] = r;
            return true;
        }

        /// <summary>The name of the register with this number, or null.</summary>
        public string valnum(int num, regtypes rt)
        {
            return keyof(num, rt);
        }

        public reginfo? valreg(decimal num, regtypes rt)
        {
            if (!isregisternum(num, rt)) { return null; }
            return set(rt)[keyof((int)num, rt)];
        }

        public bool isregisternum(decimal num, regtypes rt)
        {
            return num == decimal.Truncate(num) && keyof((int)num, rt) != null;
        }

        /// <summary>Whether the register can be preset; a name not in the set throws KeyNotFoundException.</summary>
        public bool issetable(string name, regtypes rt)
        {
            return set(rt)[name].setable;
        }

        /// <summary>Size in bits of the register with this number, 0 when there is none.</summary>
        public int regsize(int num, regtypes rt)
        {
            string key = keyof(num, rt);
            return key == null ? 0 : set(rt)[key].size;
        }

        /// <summary>True when the register was already preset to another value.</summary>
        public bool beenpreset(int num, regtypes rt, int val)
        {
            reginfo ri = set(rt)[keyof(num, rt)];
            return ri.preset && ri.resolvedvalue != val;
        }

        public void setpreset(int num, regtypes rt, int val)
        {
            string key = keyof(num, rt);
            reginfo ri = set(rt)[key];
            ri.resolvedvalue = val;
            ri.preset = true;
            set(rt)[key] = ri;
        }
    }
}
