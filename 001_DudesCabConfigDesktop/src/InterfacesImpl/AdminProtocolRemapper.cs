/*
 * Fills the inherited ProtocolRemaps with a fixed table of three version entries, 1.9.0, 1.9.3 and
 * 1.9.6, listed in ascending order. Each entry pairs a HeadVersion with a list of command-code
 * pairs. The constructor only assigns this table, and any lookup against it belongs to the base
 * ProtocolRemapper.
 */
using System;
using System.Collections.Generic;
using DudesCabConfig.Interfaces;

namespace DudesCabConfig.Desktop.InterfacesImpl;

public class AdminProtocolRemapper : ProtocolRemapper
{
    /// <summary>
    /// Each instance builds its own new list and assigns it to the inherited ProtocolRemaps,
    /// replacing whatever that property held before.
    /// </summary>
    public AdminProtocolRemapper()
    {
        // Across the three entries the first codes stay the same while the second codes shift. For
        // example, 100 pairs with 4 at 1.9.0, with 6 at 1.9.3 and with 7 at 1.9.6.
        ProtocolRemaps = new List<ProtocolRemap>
        {
            new() { 
                // Only this entry has the identity pairs 2 to 2 and 3 to 3. Here codes 100 to 106
                // pair with 4 to 10 in order, and 110 keeps the same gap of ten by pairing with
                // 14. The later entries keep that gap too, with 110 pairing with 16 at 1.9.3 and
                // with 17 at 1.9.6.
                HeadVersion = new Version(1, 9, 0), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 2, (CommandCode) 2) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 3, (CommandCode) 3) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 100, (CommandCode) 4) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 101, (CommandCode) 5) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 102, (CommandCode) 6) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 103, (CommandCode) 7) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 104, (CommandCode) 8) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 105, (CommandCode) 9) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 106, (CommandCode) 10) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 110, (CommandCode) 14) }
                } 
            },
            new() 
            { 
                HeadVersion = new Version(1, 9, 3), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 100, (CommandCode) 6) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 101, (CommandCode) 7) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 102, (CommandCode) 8) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 103, (CommandCode) 9) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 104, (CommandCode) 10) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 105, (CommandCode) 11) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 106, (CommandCode) 12) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 110, (CommandCode) 16) }
                }
            },
            new() 
            { 
                HeadVersion = new Version(1, 9, 6), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 100, (CommandCode) 7) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 101, (CommandCode) 8) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 102, (CommandCode) 9) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 103, (CommandCode) 10) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 104, (CommandCode) 11) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 105, (CommandCode) 12) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 106, (CommandCode) 13) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 110, (CommandCode) 17) },
                }
            }
        };
    }

}
