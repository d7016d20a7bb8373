/*
 * Runs an App through scripted commands in named scenes and checks its text output: the Top
 * countdown and web view, local HTML loading, scene switching by button, and the Assembly scene's
 * log.
 */
using Xunit;

public class SampleTests
{
    [Fact]
    public void TopCountsDownThenShowsTheWebView()
    {
        using var app = new App();
        var output = app.RunAt("Top", "wait 1", "look", "wait 9", "look", "wait 2", "look");
        // Text before the first look lands in parts[0], so parts[1] to parts[3] hold what each of
        // the three looks printed.
        var parts = output.Split("> look\n");
        Assert.Contains("  txt_CountDown text=\"Show web view in 9s\"\n  WebView [off]\n", parts[1]);
        // By this point ten seconds have passed, so the countdown reads 0s and the web view is
        // shown.
        Assert.Contains("  txt_CountDown text=\"Show web view in 0s\"\n  WebView\n", parts[2]);
        // Two more seconds still read 0s, so the countdown stops at zero.
        Assert.Contains("  txt_CountDown text=\"Show web view in 0s\"\n", parts[3]);
    }

    [Fact]
    public void LocalHTMLLoadsAFileAndAText()
    {
        using var app = new App();
        var output = app.RunAt("LocalHTML", "click btn_File", "click btn_Text");
        // EndsWith ignores whatever the scene prints on load.
        Assert.EndsWith("> click btn_File\npage: file:///android_asset/landing.html\n> click btn_Text\nhtml: Local HTML text\n", output);
    }

    [Fact]
    public void NavigatorLoadsTheSceneAtItsBuildIndex()
    {
        using var app = new App();
        var output = app.RunAt("Top", "click btn_LocalHTML", "click btn_Top");
        Assert.EndsWith("> click btn_LocalHTML\nscene: LocalHTML\n> click btn_Top\nscene: Top\n", output);
    }

    [Fact]
    public void AssemblyFillsAnchorsInDependencyOrderAndTakesPartsOut()
    {
        using var app = new App();
        // Equal compares the whole output, so any extra or reordered log line fails the test.
        Assert.Equal("scene: Assembly\n"
            + "log: Gear(2) takes Gear, ready: False\n"
            + "log: Base assembled at (0, 0, 0), anchor collider: False\n"
            + "log: Gear(2) ready: True\n"
            + "log: Gear assembled at (0, 1, 0), spare stays at (5, 0, 0)\n"
            + "log: Base ready to disassemble: False\n"
            + "log: Disassembled Gear to Root, anchor collider: True\n"
            + "log: Base ready to disassemble: True\n", app.RunAt("Assembly"));
    }
}
