/*
 * Tests of the Home scene, run through App: each test gets a fresh App with its own book server
 * and data folder, runs the app process with console commands, and checks the printed transcript.
 * Every command is echoed as a "> " line, so the asserts can pin down which page, js or open line
 * follows which command. Several tests run the process more than once on one App, and settings
 * that one run saves in the data folder are read by the next run.
 */
using System.IO;
using Xunit;

public class HomeTests
{
    const string Landing = "page: file:///android_asset/landing.html\n";

    [Fact]
    public void StartShowsTheLandingPageAndHidesTheLoadingImage()
    {
        using var app = new App();
        var output = app.Run("look");
        Assert.StartsWith("scene: Home\n" + Landing, output);
        Assert.Equal("  image_Loading [off]", App.Look(output, "image_Loading"));
    }

    [Fact]
    public void ReloadReturnsToTheLastContentPageAndAFailedLoadShowsTheErrorPage()
    {
        using var app = new App();
        // The steps are: log in, open the settings page, then reload, which goes back to the book
        // list rather than the settings page. Next an ebook is opened, key 4 runs returnback(),
        // the server stops, and a reload of the ebook page is tried again.
        var output = app.Run(app.Login, "uniwebview://setting", "uniwebview://reload",
            $"uniwebview://ebook?arg={app.Url}ebooks/示例图书/Upload/a.mp4", "key 4", App.StopServer, "uniwebview://reload", "key 4");
        // The ebook argument names a file in the book's Upload folder, yet the page the app opens
        // is index.html of the book folder, with the name percent-encoded.
        var ebook = $"{app.Url}ebooks/%E7%A4%BA%E4%BE%8B%E5%9B%BE%E4%B9%A6/index.html";
        Assert.Contains("> uniwebview://reload\npage: file:///android_asset/mybook.html?token=abc\n", output);
        // With the server gone, the reload fails; the failure line holds the reason in
        // parentheses.
        Assert.Contains($"page: {ebook}\n> key 4\njs: returnback()\n> wait 0\n> uniwebview://reload\npage failed: {ebook} (", output);
        // The error page follows the failure, and the last key 4 on that page prints nothing more,
        // which EndsWith checks.
        Assert.EndsWith(")\npage: file:///android_asset/error.html\n> key 4\n", output);
    }

    [Fact]
    public void ExitEndsTheApp()
    {
        using var app = new App();
        // The exit command ends the process, so the look after it prints nothing, and the whole
        // transcript can be compared.
        Assert.Equal("scene: Home\n" + Landing + "> uniwebview://exit\n", app.Run("uniwebview://exit", "look"));
    }

    [Fact]
    public void StartOpensLoginUnlessRememberedOnTheDefaultServer()
    {
        using var app = new App();
        Assert.Contains("> uniwebview://start\npage: file:///android_asset/login.html\n", app.Run("uniwebview://start"));
        // Empty ip and port without useCustomServer keep the default server; with rememberMe on,
        // the login made in this run is kept for the next start.
        app.Run("uniwebview://server?ip=&port=&rememberMe=on", app.Login);
        Assert.Contains("> uniwebview://start\npage: file:///android_asset/mybook.html?token=abc\n", app.Run("uniwebview://start"));
        // With a custom server saved, start opens login again even though rememberMe is on.
        app.Run("uniwebview://server?ip=127.0.0.1&port=1&useCustomServer=on&rememberMe=on");
        Assert.Contains("> uniwebview://start\npage: file:///android_asset/login.html\n", app.Run("uniwebview://start"));
    }

    [Fact]
    public void TokenLoginOpensTheBookListAndIsSaved()
    {
        using var app = new App();
        Assert.Contains("page: file:///android_asset/mybook.html?token=abc\n", app.Run(app.Login));
        // The app keeps PlayerPrefs as JSON in the data folder, so the log and file addresses from
        // the login show up there.
        var saved = File.ReadAllText(Path.Combine(app.Data, "PlayerPrefs.json"));
        Assert.Contains($"AppService/ViewLog/", saved);
        Assert.Contains($"{app.Url}Upload/", saved);
    }

    [Fact]
    public void ServerSettingsAreSavedAndShownOnTheSettingPage()
    {
        using var app = new App();
        Assert.Contains("js: init('http://127.0.0.1:1/')\n",
            app.Run("uniwebview://server?ip=127.0.0.1&port=1&useCustomServer=on&rememberMe=on"));
        var output = app.Run("uniwebview://setting", "uniwebview://server?ip=127.0.0.1&port=2");
        // The setting page is opened with the values the first run saved. The second server
        // command, which leaves out useCustomServer, makes init show the test server's address
        // again.
        Assert.Contains("page: file:///android_asset/setting.html?useCustomServer=True&ip=127.0.0.1&port=1&rememberMe=True\n", output);
        Assert.Contains($"js: init('{app.Url}')\n", output);
    }

    [Fact]
    public void AboutUpdateVersionAndGetBookOpenTheirAddresses()
    {
        using var app = new App();
        var output = app.Run("uniwebview://about", "uniwebview://updateversion", "uniwebview://getbook");
        Assert.Contains($"open: {app.Url}about.html\n> uniwebview://updateversion\nopen: {app.Url}update.html\n"
            + $"> uniwebview://getbook\nopen: {app.Url}ebook/index.html\n", output);
    }

    [Fact]
    public void RunJsInitAndSystemInfoGiveTheDeviceId()
    {
        using var app = new App();
        var output = app.Run("uniwebview://runjs?function=init", "uniwebview://systeminfo");
        // The device id is the hex third argument of init, and systeminfo must alert the same id.
        var id = System.Text.RegularExpressions.Regex.Match(output, $"js: init\\('{app.Url}','1.0.0','([0-9a-f]+)'\\)").Groups[1].Value;
        Assert.NotEmpty(id);
        Assert.Contains($"js: weui.alert('设备编号：{id}')\n", output);
    }

    [Fact]
    public void CleanCacheEmptiesTheBundleCache()
    {
        using var app = new App();
        var caching = Path.Combine(app.Data, "Caching");
        // Opening book 2's file downloads its bundle, and the bundle is kept as one file in the
        // Caching folder.
        app.Run(app.Login, "uniwebview://send_book_info?bookid=2", "uniwebview://file?fileId=f21&value=books/2/cube.android&markerId=m21");
        Assert.Single(Directory.GetFiles(caching));
        app.Run("uniwebview://CleanCache");
        // CleanCache deletes the whole folder, so the check is that the folder is gone, not that
        // it is empty.
        Assert.False(Directory.Exists(caching));
    }
}
