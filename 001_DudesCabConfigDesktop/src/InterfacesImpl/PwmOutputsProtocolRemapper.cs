/*
 * Fills the inherited ProtocolRemaps with three version entries, 1.9.0, 1.9.3 and 1.9.6. Each
 * entry pairs the consecutive codes 113, 114 and 115 with a consecutive run of second codes. The
 * constructor only assigns this table, and how the table is consulted belongs to the base class.
 */
using System;
using System.Collections.Generic;
using DudesCabConfig.Interfaces;

namespace DudesCabConfig.Desktop.InterfacesImpl;
public class PwmOutputsProtocolRemapper : ProtocolRemapper
{
    public PwmOutputsProtocolRemapper()
    {
        // A new list is built for each instance and replaces whatever ProtocolRemaps held before.
        ProtocolRemaps = new List<ProtocolRemap>
        {
            new() 
            { 
                // The run of second codes starts at 3 here, at 6 for 1.9.3 and at 7 for 1.9.6. So
                // 115 pairs with 5, 8 and 9 in those three versions.
                HeadVersion = new Version(1, 9, 0), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 113, (CommandCode) 3) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 114, (CommandCode) 4) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 115, (CommandCode) 5) }
                }
            },
            new() 
            { 
                HeadVersion = new Version(1, 9, 3), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 113, (CommandCode) 6) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 114, (CommandCode) 7) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 115, (CommandCode) 8) }
                }
            },
            new() 
            { 
                HeadVersion = new Version(1, 9, 6), 
                CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                {
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 113, (CommandCode) 7) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 114, (CommandCode) 8) },
                    { new Tuple<CommandCode, CommandCode>((CommandCode) 115, (CommandCode) 9) }
                }
            }
        };
    }
}
