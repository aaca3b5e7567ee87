using System.Diagnostics;
using Xunit;

namespace FXCoreCmdAsm.Tests;

// The file jobs, on a small program written into a fresh folder.
public class FileJobTests : ProgramRun
{
    public const string Prog = """
        ; test program
        .equ three 3
        .equ half 0.5
        .mem buf 10
        .creg r1 0.5
        .mreg mr5 0x1234
        .sreg pin 5
        .rn acc r2
        start:
            ldi r0, three
            ldf acc, half
            wrdel buf, r0
            rddel r3, buf#
            movcm r4, mr5
            jz r0, done
            shli r1, 3
        done: nop
        """;

    [Fact]
    public void AssemblesToListing()
    {
        var (code, _, lst) = Asm(Prog);

        Assert.Equal(0, code);
        Assert.Contains("Line 0002: THREE - Resolved value: 3", lst);
        Assert.Contains("Memory  - BUF: Start at 0 End at 10", lst);
        Assert.Contains("R1(): 0x40000000", lst);
        Assert.Contains("R2(ACC): 0x00000000", lst);
        Assert.Contains("DONE : 0007", lst);
        Assert.Contains("0010 : 0000 : 15000003 : START: LDI    R0(0x00) THREE(0x0003)", lst);
        Assert.Contains(": 05000001 :", lst); // jz r0, done: offset 1 from pc 5 to pc 7
        Assert.Contains("Total instructions: 8", lst);
    }

    [Fact]
    public void WritesIntelHexWithFourRegions()
    {
        var (code, _, _) = Asm(Prog, "-a");

        Assert.Equal(0, code);
        var records = File.ReadAllLines(Path.Combine(dir, "prog.hex")).Select(l => Convert.FromHexString(l[1..])).ToList();
        Assert.All(records, r => Assert.Equal(0, r.Sum(b => b) & 0xFF));
        Assert.Equal(new byte[] { 0, 0, 0, 1, 0xFF }, records[^1]);
        var bytes = new Dictionary<int, int>();
        foreach (var r in records.Where(r => r[3] == 0)) { int region = ((r[1] << 8) | r[2]) >> 11; bytes[region] = bytes.GetValueOrDefault(region) + r[0]; }
        Assert.Equal(new Dictionary<int, int> { [0] = 514, [1] = 66, [2] = 50, [3] = 8 * 4 + 2 }, bytes);
    }

    [Fact]
    public void WritesCHeader()
    {
        var (code, _, _) = Asm(Prog, "-c", "SIZEPRE", "ARRPRE");

        Assert.Equal(0, code);
        string h = File.ReadAllText(Path.Combine(dir, "prog.h"));
        Assert.Contains("SIZEPRE prog_size[] = {\n0x0202, 0x42, 0x32, 0x0022\n};", h.ReplaceLineEndings("\n"));
        Assert.Contains("ARRPRE prog_prg[] = {\n0x03, 0x00, 0x00, 0x15, ", h.ReplaceLineEndings("\n"));
    }

    [Theory]
    [InlineData("    frob r0, 1\n", "\"FROB\" - FROB\" is not a valid mnemonic")]
    [InlineData("    ldi r0, nosuch\n", "parameter: NOSUCH is not resolved.")]
    public void AssemblyErrorExitsOneWithItsMessage(string source, string message)
    {
        var (code, output, lst) = Asm(source);

        Assert.Equal(1, code);
        Assert.Contains("ERROR: Error assembling code", output);
        Assert.Contains(message, lst);
    }

    [Fact]
    public void IntegerSuffixResolvesASymbolOperand()
    {
        var (code, _, lst) = Asm(".equ three 3.7\n    ldi r0, three.I\n");

        Assert.Equal(0, code);
        Assert.Contains("15000003 :   LDI    R0(0x00) THREE.I(0x0003)", lst);
    }

    [Fact]
    public void EquIForcesTheSymbolToAnInteger()
    {
        var (code, _, lst) = Asm(".equ.i half 0.5\n    ldf r0, half\n");

        Assert.Equal(0, code);
        Assert.Contains("HALF - Resolved value: 0", lst);
        Assert.Contains("16000000 :   LDF", lst);
    }

    [Fact]
    public void BlockCommentsPassThePreprocessorAndAssembler()
    {
        File.WriteAllText(Path.Combine(dir, "prog.fxc"), "/* a block\n   comment */\nstart: ldi r0, 1 /* inline */\n");
        Assert.Equal(0, Run("FXCorePreProc.dll", null, null, "prog.fxc").code);

        var (code, _) = Run("FXCoreCmdAsm.dll", null, null, "prog.fxo");

        Assert.Equal(0, code);
        Assert.Contains("15000001 : START: LDI", File.ReadAllText(Path.Combine(dir, "prog.lst")));
    }
}
