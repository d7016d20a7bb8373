// The start: registers the scenes in build order, each with a builder that creates the real classes
// and sets their serialized fields as a Unity scene would, then hands the console to the player.
// dotnet run --project example -- [SceneName] [--server URL]; the server also comes from ARBOOK_SERVER.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        int serverArgument = Array.IndexOf(args, "--server");
        Scenes.Server = serverArgument >= 0 ? args[serverArgument + 1]
            : Environment.GetEnvironmentVariable("ARBOOK_SERVER") ?? "http://127.0.0.1:5080/";
        Player.DataPath = Environment.GetEnvironmentVariable("ARBOOK_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ARBookReader");
        Player.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        Player.AddScene("Home", Scenes.Home);
        Player.AddScene("ScanLoading", Scenes.ScanLoading);
        Player.AddScene("Scan", Scenes.Scan);
        Player.AddScene("Vedio", Scenes.Vedio);
        Player.AddScene("Model", Scenes.Model);
        Player.AddScene("Top", Scenes.Top);
        Player.AddScene("LocalHTML", Scenes.LocalHTML);
        Player.AddScene("Assembly", Scenes.Assembly);

        Player.Run(args.Where((a, i) => !a.StartsWith("--") && (serverArgument < 0 || i != serverArgument + 1)).FirstOrDefault() ?? "Home");
    }
}
