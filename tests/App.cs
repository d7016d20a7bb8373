// Test helper: runs the start (example/) as its own process, as a user would, typing console commands
// and returning what it printed. The book server stand-in runs in the test on a free loopback port.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BookServer;

public sealed class App : IDisposable
{
    readonly StringWriter serverLog = new StringWriter();
    readonly BookServerHost server;

    /// <summary>The player's data folder: PlayerPrefs, the bundle cache and the temporary cache.</summary>
    public readonly string Data = Directory.CreateTempSubdirectory("arbook").FullName;
    public readonly string Url;

    /// <summary>A step of Run: the book server stops there.</summary>
    public const string StopServer = "(stop the book server)";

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
        var output = new StringBuilder();
        string Output()
        {
            lock (output)
                return output.ToString();
        }
        DataReceivedEventHandler read = (_, e) =>
        {
            lock (output)
                output.Append(e.Data == null ? "" : e.Data + "\n");
        };
        process.OutputDataReceived += read;
        process.ErrorDataReceived += read;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        foreach (var command in commands)
        {
            if (command != StopServer)
            {
                process.StandardInput.WriteLine(command);
                continue;
            }
            // Once the app has run every command before this one, the server goes away.
            process.StandardInput.WriteLine("wait 0");
            SpinWait.SpinUntil(() => Output().Contains("> wait 0"), 30000);
            server.Dispose();
        }
        process.StandardInput.Close();
        if (!process.WaitForExit(60000))
            process.Kill();
        process.WaitForExit();
        return Output();
    }

    public string Run(params string[] commands) => RunAt(null, commands);

    /// <summary>The last line that `look` printed for the named object.</summary>
    public static string Look(string output, string name) =>
        Array.FindLast(output.Split('\n'), l => l.TrimStart().StartsWith(name + " ") || l.Trim() == name);

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(Data, true);
    }
}
