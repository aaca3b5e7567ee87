/*
 * Fills the inherited ProtocolRemaps with two version entries, 1.9.3 and 1.9.6, that pair codes
 * 116 and 117 with second codes. Unlike the other remappers shown here, it has no 1.9.0 entry.
 */
using System;
using System.Collections.Generic;
using DudesCabConfig.Interfaces;

namespace DudesCabConfig.Desktop.InterfacesImpl
{
    public class MxOutputsProtocolRemapper : ProtocolRemapper
    {

        public MxOutputsProtocolRemapper()
        {
            ProtocolRemaps = new List<ProtocolRemap>
            {
                new() 
                { 
                    // From 1.9.3 to 1.9.6 both second codes rise by one. Code 116 pairs with 7 and
                    // then 8, and 117 pairs with 11 and then 12.
                    HeadVersion = new Version(1, 9, 3), 
                    CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                    {
                        { new Tuple<CommandCode, CommandCode>((CommandCode)116, (CommandCode)7) },
                        { new Tuple<CommandCode, CommandCode>((CommandCode)117, (CommandCode)11) }
                    }
                },
                new() 
                { 
                    HeadVersion = new Version(1, 9, 6), 
                    CommandRemaps = new List<Tuple<CommandCode, CommandCode>>
                    {
                        { new Tuple<CommandCode, CommandCode>((CommandCode) 116, (CommandCode) 8) },
                        { new Tuple<CommandCode, CommandCode>((CommandCode) 117, (CommandCode) 12) }
                    }
                }
            };
        }
    }
}
