using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Avalonia.Headless;
using DudesCabConfig.Utils;

namespace DudesCabConfig.Tests;

/// <summary>Static file server on a free loopback port, standing for the update server.</summary>
internal sealed class UpdateServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly Dictionary<string, byte[]> files = [];
    private readonly List<string> requests = [];

    public UpdateServer(DudesCabVersions versions)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Prefix = $"http://127.0.0.1:{port}/DudesCab";
        Serve("dude_versions.json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(versions)));
        _ = Task.Run(Run);
    }

    public string Prefix { get; }

    /// <summary>Paths asked for, relative to the prefix.</summary>
    public List<string> Requests { get { lock (requests) return [.. requests]; } }

    public void Serve(string path, byte[] content) => files["DudesCab/" + path] = content;

    public static byte[] Zip(string name, string text)
    {
        using var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
        return memory.ToArray();
    }

    private async Task Run()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            string path = context.Request.Url!.AbsolutePath.TrimStart('/');
            lock (requests) requests.Add(path["DudesCab/".Length..]);
            if (files.TryGetValue(path, out var body))
            {
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    /// <summary>Starts the program in its own headless session, with the update server setting pointing here.</summary>
    public async Task<StartRecord> StartApp(Func<string, string> answer)
    {
        Environment.SetEnvironmentVariable("DUDESCAB_SITE_URL", Prefix);
        try
        {
            var session = HeadlessUnitTestSession.StartNew(typeof(TestApp), AvaloniaTestIsolationLevel.PerTest);
            var record = await session.Dispatch(() => StartDriver.RunToMainWindow(answer), CancellationToken.None)
                .WaitAsync(TimeSpan.FromMinutes(2));
            _ = Task.Run(session.Dispose); // its Dispose does not return once the start has run
            return record;
        }
        finally
        {
            Environment.SetEnvironmentVariable("DUDESCAB_SITE_URL", NoUpdateServer.Url);
        }
    }

    public void Dispose() => listener.Close();
}
