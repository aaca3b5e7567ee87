using FXCore;
using FXCoreAsm;
using Xunit;

namespace FXCoreCmdAsm.Tests;

// The symbol, expression and register rules that the assembler rests on, through the program's
// own SymbolTable, Assembler and FXCoreIC on a source file written by the test.
public class RuleTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("fxrules").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    (bool ok, string lst, SymbolTable table, Assembler asm) Assemble(string source)
    {
        string src = Path.Combine(dir, "p.fxc"), lst = Path.Combine(dir, "p.lst");
        File.WriteAllText(src, source);
        File.Delete(lst);
        var table = new SymbolTable(src, lst);
        bool ok = table.loadTable();
        var asm = new Assembler(src, lst, ref table);
        ok = ok && asm.assemble();
        return (ok, File.ReadAllText(lst), table, asm);
    }

    [Fact]
    public void ExpressionsResolveSymbolsReservedWordsAndRegisters()
    {
        var (ok, lst, _, asm) = Assemble(".equ a 2\n.equ b (a+1)*3-one\n.equ c -a*2+3*4\n.equ d b/4\n.equ e 2*-a+1\n.equ f one\n    ldi r0, b+1\n    ldi r1, r3*2\n");

        Assert.True(ok, lst);
        Assert.Contains("B - Resolved value: 8", lst);
        Assert.Contains("C - Resolved value: 8", lst);
        Assert.Contains("D - Resolved value: 2", lst);
        Assert.Contains("E - Resolved value: -3", lst);
        Assert.Contains("F - Resolved value: 1", lst);
        Assert.Equal(0x15000009u, asm.program[0].machine);
        Assert.Equal(0x15010006u, asm.program[1].machine);
    }

    [Fact]
    public void FractionsReadTheSameWhereTheDecimalSeparatorIsAComma()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
        try
        {
            var (ok, lst, table, _) = Assemble(".equ h 0.25*2\n.creg r1 0.5\n    ldf r0, 0.5\n");

            Assert.True(ok, lst);
            Assert.Equal(0.5m, table.symbolVal("H").Value.rvalue);
            Assert.Contains("R1(): 0x40000000", lst);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(".equ a 1\n.equ a 2\n", "symbol has already been declared.")]
    [InlineData(".equ r0 1\n", "Symbol name R0 is a register name")]
    [InlineData(".equ zero 1\n", "Symbol name ZERO is a reserved word")]
    [InlineData(".equ x y\n", "X - Unable to resolve value")]
    [InlineData(".foo x 1\n", "unknown directive FOO")]
    [InlineData(".equ x\n", "missing parameters.")]
    [InlineData(".equ x 0xZZ\n", "invalid numeric value 0XZZ")]
    public void SymbolErrorsFailTheTable(string source, string message)
    {
        var (ok, lst, _, _) = Assemble(source);

        Assert.False(ok);
        Assert.Contains(message, lst);
    }

    [Fact]
    public void MemoryBlocksGetBaseEndAndLengthSymbols()
    {
        var (ok, lst, table, asm) = Assemble(".mem a 4\n.mem b 0\n    rddel r0, a#\n    wrdel b, r0\n    rddel r1, a!\n");

        Assert.True(ok, lst);
        Assert.Contains("Memory  - B: Start at 5 End at 5", lst);
        Assert.Equal(4m, table.symbolVal("A!").Value.rvalue);
        Assert.Equal(new uint[] { 0x0D000004, 0x08000005, 0x0D010004 }, asm.program.Select(c => c.machine));
    }

    [Theory]
    [InlineData(".sreg in0 1\n", "not presetable IN0")]
    [InlineData(".sreg pin 300\n", "Register preset value exceeds size")]
    [InlineData(".sreg pin -200\n", "Register preset value exceeds size")]
    [InlineData(".creg r1 1\n.creg r1 2\n", "multiple preset values to the same register")]
    [InlineData(".creg nosuch 1\n", "preset non-existant register NOSUCH")]
    [InlineData(".rn acc r2\n.rn acc r3\n", "Alt name ACC already in use")]
    [InlineData(".rn acc r2\n.mreg acc 1\n", "preset register ACC with the wrong directive")]
    [InlineData("    movcs r0, out0\n", "OUT0 is wrong type of register.")]
    [InlineData("    movcm r0, r1\n", "No memory register found by the name of R1")]
    [InlineData("    ldi r0, 70000\n", "invalid range for imm16.")]
    [InlineData("    ldi r0, 0b12\n", "invalid numeric value")]
    [InlineData("    jz r0, end\nend:\n", "attempting to jump past end of program.")]
    public void RegisterAndOperandRulesAreChecked(string source, string message)
    {
        var (ok, lst, _, _) = Assemble(source);

        Assert.False(ok);
        Assert.Contains(message, lst);
    }

    [Fact]
    public void ImagesCarryPresetsWordsAndChecksum()
    {
        var (ok, lst, table, asm) = Assemble(".creg r1 1\n.creg r1 1\n.mreg mr1 0x01020304\n.sreg pin 0x80\n.rn acc r2\n    ldi acc, 0x1234.L\n    ldi acc, 0x12345678.U\n");
        Assert.True(ok, lst);
        var ic = new FXCoreIC();
        byte[] buf = new byte[4098];

        Assert.Equal(514, ic.buildmreg(ref table, ref buf));
        Assert.Equal(new byte[] { 4, 3, 2, 1 }, buf[4..8]);
        Assert.Equal(new byte[] { 10, 0 }, buf[512..514]);
        Assert.Equal(66, ic.buildcreg(ref table, ref buf));
        Assert.Equal(1, buf[4]);
        Assert.Equal(50, ic.buildsfr(ref table, ref buf));
        Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, buf[0..4]);
        Assert.Equal(10, ic.buildprg(ref asm, ref buf));
        Assert.Equal(new byte[] { 0x34, 0x12, 2, 0x15, 0x34, 0x12, 2, 0x15, 186, 0 }, buf[0..10]);
    }
}
