using System.Text.RegularExpressions;
using Xunit;

namespace FXCoreCmdAsm.Tests;

// The chip jobs, through the stand-in FT260 and FXCore that the HidSharp library lists when
// FXCORE_STANDIN names the chip's state file.
public class ChipJobTests : ProgramRun
{
    string StateFile => Path.Combine(dir, "chip.state");

    (int code, string output) Chip(string input, params string[] args) => Run("FXCoreCmdAsm.dll", StateFile, input, args);

    (int code, string output) ChipAsm(string input, params string[] args)
    {
        File.WriteAllText(Path.Combine(dir, "prog.fxc"), FileJobTests.Prog);
        return Chip(input, [.. args, "prog.fxc"]);
    }

    byte[] State => File.ReadAllBytes(StateFile);

    [Fact]
    public void SerialNumberIsPrinted()
    {
        var (code, output) = Chip(null, "-s", "x");

        Assert.Equal(0, code);
        Assert.Equal("0X" + BitConverter.ToUInt32(State, 8).ToString("X8"), output.Trim());
    }

    [Fact]
    public void StatPrintsAllTwelveStatusBytesDecoded()
    {
        var (code, output) = Chip(null, "-stat", "x");

        Assert.Equal(0, code);
        string data = Regex.Match(output, @"Returned data:\s+0x(\w*)").Groups[1].Value;
        // serial, version 1.0, no slot, last command A55A (enter programming), result 0, flags 0
        Assert.Equal(BitConverter.ToUInt32(State, 8).ToString("X8") + "010000005AA50000", data);
        Assert.Contains("Command high byte 0xA5", output);
        Assert.Contains("Serial number 0x" + BitConverter.ToUInt32(State, 8).ToString("X8"), output);
    }

    [Fact]
    public void ProgramWritesSlotWithEveryChecksumAccepted()
    {
        var (code, output) = ChipAsm(null, "-p", "2");
        var (statcode, status) = Chip(null, "-statno", "x");

        Assert.Equal(0, code);
        Assert.Contains("Sending program write command to the dev board, 0X0C02", output);
        Assert.Equal(0, statcode);
        Assert.Contains("Program successfully received", status);
        Assert.Contains("CREGs register presets successfully received", status);
        Assert.Contains("Calculated checksum and received checksum matched", status);
        Assert.Contains("Program slots status 0x0004", status);
    }

    [Fact]
    public void HexFileIsWrittenToSlot()
    {
        Assert.Equal(0, ChipAsm(null, "-a").code);

        var (code, _) = Chip(null, "-x", "3", "prog.hex");

        Assert.Equal(0, code);
        Assert.Equal(0x1F, State[0]);
        Assert.Equal(0x08, State[4]);
    }

    [Fact]
    public void RunFromRamWaitsForAKeyThenRestores()
    {
        var (code, output) = ChipAsm("\n", "-r");

        Assert.Equal(0, code);
        Assert.Contains("0X0D00", output);
        Assert.True(output.IndexOf("press a key") < output.IndexOf("0X0E00"));
        Assert.Equal(0, State[12]);
        Assert.Equal(0x5A, State[2]);
    }

    [Fact]
    public void RunFromRamAndExitLeavesTheChipInRamRun()
    {
        var (code, output) = ChipAsm(null, "-re");

        Assert.Equal(0, code);
        Assert.Contains("leaving FXCore in run from ram mode", output);
        Assert.Equal(2, State[12]);
    }

    [Fact]
    public void ExitFromRamRunReturnsToRunMode()
    {
        ChipAsm(null, "-re");

        var (code, _) = Chip(null, "-ee", "x");

        Assert.Equal(0, code);
        Assert.Equal(0, State[12]);
    }

    [Fact]
    public void AddressWithNoChipIsNotAcknowledged()
    {
        var (code, output) = Chip(null, "-i", "0x31", "-s", "x");

        Assert.Equal(1, code);
        Assert.Contains("Slave address was not acknowledged", output);
    }

    [Fact]
    public void NoBoardWithoutTheStandIn()
    {
        var (code, output) = Run("FXCoreCmdAsm.dll", null, null, "-s", "x");

        Assert.Equal(1, code);
        Assert.Contains("There was an error opening the dev board", output);
    }
}
