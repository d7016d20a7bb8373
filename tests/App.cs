// Test helper: runs the start (example/) as its own process, as a user would, typing console commands
// and returning what it printed. The book server stand-in runs in the test on a free loopback port.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BookServer;

public sealed class App : IDisposable
{
    readonly StringWriter serverLog = new StringWriter();
    readonly BookServerHost server;

    /// <summary>The player's data folder: PlayerPrefs, the bundle cache and the temporary cache.</summary>
    public readonly string Data = Directory.CreateTempSubdirectory("arbook").FullName;
    public readonly string Url;

    public App()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new BookServerHost(port, Path.Combine(AppContext.BaseDirectory, "data"), TextWriter.Synchronized(serverLog));
        server.Start();
        Url = server.Url;
    }

    /// <summary>What the server printed: each request and each view log.</summary>
    public string ServerLog => serverLog.ToString();

    /// <summary>The token login that the login page sends, with this server's log and file addresses.</summary>
    public string Login => $"uniwebview://token?token=abc&log={Url}AppService/ViewLog&path={Url}Upload/";

    /// <summary>Starts the app at the scene (Home when null), types the commands, and returns all it printed.</summary>
    public string RunAt(string scene, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            Environment = { ["ARBOOK_DATA"] = Data, ["ARBOOK_SERVER"] = Url },
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        if (scene != null)
            start.ArgumentList.Add(scene);
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(60000))
            process.Kill();
        return output.Result + process.StandardError.ReadToEnd();
    }

    public string Run(params string[] commands) => RunAt(null, commands);

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(Data, true);
    }
}
