using System.Diagnostics;
using Xunit;

namespace FXCorePreProc.Tests;

// Each test starts the built program as its command line does (`dotnet FXCorePreProc.dll ...`)
// on a library and a program written into a fresh folder.
public class PreProcTests : IDisposable
{
    const string Library = """
        <library>
        <name>mylib</name>
        <desc>Test library</desc>
        <sub>
        <name>delay</name>
        <desc>Delays a signal</desc>
        <param><name>inreg</name><type>creg</type><desc>input register</desc></param>
        <code>
        .mem buf 100
        loop:
        wrdel buf, inreg
        rddel r3, buf#-1
        jmp loop
        </code>
        </sub>
        <sub>
        <name>useglobal</name>
        <desc>Reads the program's own buf</desc>
        <!-- no parameters -->
        <code>
        rddel r5, buf
        </code>
        </sub>
        <sub>
        <name>jumpto</name>
        <desc>Jumps on zero</desc>
        <param><name>target</name><type>label</type><desc>where to jump</desc></param>
        <code>
        jz r0, target
        </code>
        </sub>
        <sub>
        <name>gain</name>
        <desc>Defines twice the gain</desc>
        <param><name>g</name><type>number</type><desc>gain</desc></param>
        <code>
        .equ gg g*2
        </code>
        </sub>
        </library>
        """;

    readonly string dir = Directory.CreateTempSubdirectory("fxpp").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    (int code, string output) Run(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FXCorePreProc.dll"));
        foreach (string a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi);
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }

    // Writes the library to libs/mylib.fxl and the program to prog.fxc, runs `-l libs prog.fxc`
    // and returns the exit code, the console output and prog.fxo.
    (int code, string output, string fxo) Expand(string program)
    {
        Directory.CreateDirectory(Path.Combine(dir, "libs"));
        File.WriteAllText(Path.Combine(dir, "libs", "mylib.fxl"), Library);
        File.WriteAllText(Path.Combine(dir, "prog.fxc"), program);
        var (code, output) = Run("-l", "libs", "prog.fxc");
        string fxo = Path.Combine(dir, "prog.fxo");
        return (code, output, File.Exists(fxo) ? File.ReadAllText(fxo) : "");
    }

    [Fact]
    public void LibraryCallIsExpandedIntoFxoAndListing()
    {
        var (code, _, fxo) = Expand("start: @mylib.delay(r1)\n");

        Assert.Equal(0, code);
        Assert.Contains("start:\n// start: @mylib.delay(r1)\n.MEM BUF_1 100 ", fxo.ReplaceLineEndings("\n"));
        Assert.Contains("LOOP_1: ", fxo);
        Assert.Contains("WRDEL\tBUF_1,\tR1\t// Library: \"mylib\" Subroutine: \"delay\" -- matching INREG with R1", fxo);
        Assert.Contains("JMP\tLOOP_1\t", fxo);
        Assert.Contains("Expanding: start: @mylib.delay(r1)", File.ReadAllText(Path.Combine(dir, "prog.fpl")));
    }

    [Fact]
    public void CommentRightAfterAWordEndsWithItsLine()
    {
        var (code, _, fxo) = Expand("start: nop;first\n.mem buf 10\n");

        Assert.Equal(0, code);
        Assert.Contains(".MEM\tBUF\t10", fxo);
    }

    [Fact]
    public void DumpPrintsTheLibrarysSubs()
    {
        File.WriteAllText(Path.Combine(dir, "mylib.fxl"), Library);

        var (code, output) = Run("-d", "mylib.fxl");

        Assert.Equal(0, code);
        Assert.Contains("Library name: mylib", output);
        Assert.Contains("Subroutine name: delay", output);
        Assert.Contains("Parameter name: inreg", output);
        Assert.Contains("Subroutine name: gain", output);
    }

    [Fact]
    public void WrongParameterCountStopsWithExitCode1()
    {
        var (code, output, _) = Expand("@mylib.delay(r1, r2)\n");

        Assert.Equal(1, code);
        Assert.Contains("ERROR: Parameter counts do not match at line 1 : @mylib.delay(r1, r2)", output);
    }

    [Fact]
    public void MemoryNameWithSuffixInsideAnExpressionIsMadeLocal()
    {
        var (code, _, fxo) = Expand("@mylib.delay(r1)\n");

        Assert.Equal(0, code);
        Assert.Contains("RDDEL\tR3,\tBUF_1#-1\t", fxo);
    }

    [Fact]
    public void LocalMemoryOfAnEarlierCallDoesNotRenameAGlobal()
    {
        var (code, _, fxo) = Expand(".mem buf 10\n@mylib.delay(r1)\n@mylib.useglobal()\n");

        Assert.Equal(0, code);
        Assert.Contains("RDDEL\tR5,\tBUF\t", fxo);
    }

    [Fact]
    public void LabelPassedToAJumpIsSubstitutedWithoutSuffix()
    {
        var (code, _, fxo) = Expand("@mylib.jumpto(out)\nout:\n");

        Assert.Equal(0, code);
        Assert.Contains("JZ\tR0,\tOUT\t", fxo);
    }

    [Fact]
    public void ParameterInsideADirectiveExpressionIsSubstituted()
    {
        var (code, _, fxo) = Expand("@mylib.gain(3)\n");

        Assert.Equal(0, code);
        Assert.Contains(".EQU GG 3*2 ", fxo);
    }

    [Fact]
    public void HelpNamesTheListingThatIsWritten()
    {
        var (code, output) = Run("-h");

        Assert.Equal(0, code);
        Assert.Contains(".fpl", output);
        Assert.DoesNotContain(".lst", output);
    }
}
