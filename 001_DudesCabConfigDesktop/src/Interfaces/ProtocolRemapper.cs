using System;
using System.Collections.Generic;
using System.Linq;

namespace DudesCabConfig.Interfaces;

/// <summary>
/// Base of the remappers: they fill ProtocolRemaps in ascending HeadVersion order, this class
/// does the lookup and the version matching.
/// </summary>
public class ProtocolRemapper
{
    public List<ProtocolRemap> ProtocolRemaps { get; protected set; } = [];

    /// <summary>
    /// The code to send for <paramref name="command"/> to a board running <paramref name="boardVersion"/>:
    /// the table that applies is the last one whose HeadVersion is not above the board's version.
    /// Null when the board is older than the first table, or when that table lists no such code.
    /// </summary>
    public CommandCode? Remap(CommandCode command, Version boardVersion)
    {
        var remap = ProtocolRemaps.LastOrDefault(R => R.HeadVersion <= boardVersion);
        return remap?.CommandRemaps.FirstOrDefault(T => T.Item1 == command)?.Item2;
    }
}
