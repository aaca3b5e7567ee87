using System.Diagnostics;

namespace FXCoreCmdAsm.Tests;

// Runs the built programs as their command lines do (`dotnet FXCoreCmdAsm.dll ...`) in a fresh
// folder, with standard input given and the stand-in FT260 (FXCORE_STANDIN) selected or not.
public abstract class ProgramRun : IDisposable
{
    protected readonly string dir = Directory.CreateTempSubdirectory("fxasm").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    protected (int code, string output) Run(string program, string standin, string input, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardInput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
        foreach (string a in args) psi.ArgumentList.Add(a);
        psi.Environment["FXCORE_STANDIN"] = standin;
        using var p = Process.Start(psi);
        p.StandardInput.Write(input ?? "");
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }

    protected (int code, string output, string lst) Asm(string source, params string[] options)
    {
        File.WriteAllText(Path.Combine(dir, "prog.fxc"), source);
        var (code, output) = Run("FXCoreCmdAsm.dll", null, null, [.. options, "prog.fxc"]);
        string lst = Path.Combine(dir, "prog.lst");
        return (code, output, File.Exists(lst) ? File.ReadAllText(lst) : "");
    }
}
