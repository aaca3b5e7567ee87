using System;
using System.Collections.Generic;

namespace DudesCabConfig.Interfaces;

/// <summary>
/// Remap table for boards from HeadVersion on: each tuple pairs the command code the program uses
/// with the code sent to such a board.
/// </summary>
public class ProtocolRemap
{
    public Version HeadVersion { get; set; } = new();
    public List<Tuple<CommandCode, CommandCode>> CommandRemaps { get; set; } = [];
}
