/*
 * Drives the App harness with scripted commands (login, web-view links, clicks, touches, mouse
 * input, waits and looks) and checks the printed scene dumps and the server log for the flash page
 * and the 3D model screen. Open builds every script the same way: log in, select a book, open one
 * of its files, then run the extra steps, and Heart and Cube fix two model files used throughout.
 * Most tests split the output on "> look\n", so parts[n] is the text from the n-th look onward and
 * parts[0] is everything before the first look.
 */
using Xunit;

public class AssetTests
{
    /// <summary>
    /// The fixed prefix always comes first, so the token and the selected book exist before the
    /// file link is followed; the extra steps are spread in after it.
    /// </summary>
    static string[] Open(App app, string book, string file, params string[] more) =>
        [app.Login, "uniwebview://send_book_info?bookid=" + book, "uniwebview://file?" + file, .. more];

    /// <summary>
    /// Book 1's heart model under marker m2; the tests expect it to have highlight groups, the
    /// clips beat and open, and a question page.
    /// </summary>
    static string[] Heart(App app, params string[] more) => Open(app, "1", "fileId=f2&value=books/1/heart.android&markerId=m2", more);

    /// <summary>
    /// Book 2's cube model under marker m21; the tests use it as the model without structure
    /// display, animations or question page.
    /// </summary>
    static string[] Cube(App app, params string[] more) => Open(app, "2", "fileId=f21&value=books/2/cube.android&markerId=m21", more);

    [Fact]
    public void FlashPageOpensWithItsIdsAndBackReturnsToTheSource()
    {
        using var app = new App();
        // The bare "see" after "see page1" is what leaves the play button for the seen page, so
        // the click opens the flash page from the scan screen.
        var output = app.Run(app.Login, "uniwebview://send_book_info?bookid=1", "uniwebview://scan_book", "see page1", "see", "click btn_VideoPlay", "uniwebview://back");
        // Because the page was reached from a scan, back returns to ScanLoading rather than Home.
        Assert.Contains("scene: Vedio\npage: file:///android_asset/flash.html?token=abc&markerId=m1&fileId=f1\n> uniwebview://back\nscene: ScanLoading\n", output);
        // Opened from a file link instead, the same page leads to Home on flashback.
        output = app.Run(Open(app, "1", "fileId=f1&value=books/1/page1.mp4&markerId=m1", "uniwebview://flashback"));
        Assert.Contains("> uniwebview://flashback\nscene: Home\n", output);
    }

    [Fact]
    public void FlashCallbackRunsOnlyAFunctionNameAndTheBackKeyIsIgnored()
    {
        using var app = new App();
        var output = app.Run(Open(app, "1", "fileId=f1&value=books/1/page1.mp4&markerId=m1",
            "uniwebview://callback?function=player.pause", "uniwebview://callback?function=a;b", "key 4"));
        // EndsWith proves nothing is printed after the last two commands: the call with a
        // semicolon produces no js line and key 4 does nothing, while a plain dotted name runs as
        // player.pause().
        Assert.EndsWith("> uniwebview://callback?function=player.pause\njs: player.pause()\n> uniwebview://callback?function=a;b\n> key 4\n", output);
    }

    [Fact]
    public void ModelLoadsItsBundleWithTheTokenAndPostsTheViewLog()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "look"));
        Assert.Contains("  txt_Title text=\"心脏模型\"\n", output);
        Assert.Contains("  panel_Loading [off]\n  heart clips=beat,open", output);
        // The bundle path comes from the file's value, prefixed with /Upload/ and given the login
        // token as its query.
        Assert.Contains("GET /Upload/books/1/heart.android?token=abc\n", app.ServerLog);
        Assert.Contains("view log: fileId=f2 token=abc\n", app.ServerLog);
        // A value that names no bundle shows the failure message and still hides the loading
        // panel.
        output = app.Run(Open(app, "2", "fileId=f22&value=books/2/missing.android&markerId=m22", "look"));
        Assert.Contains("    txt_Message text=\"模型加载失败\"\n", output);
        Assert.Contains("  panel_Loading [off]\n", output);
    }

    [Fact]
    public void StructureMakesOtherPartsTransparentAndClosingRestoresThem()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click toggle_Structure", "look", "click hl_ventricle", "look", "click toggle_Structure", "look"));
        var parts = output.Split("> look\n");
        Assert.Contains("  panel_Structure alpha=1\n", parts[1]);
        // With structure on and nothing chosen, every material of every highlight group becomes
        // transparent, one entry per original material.
        Assert.Contains("    hl_atrium position=(1, 0, 0) materials=transparent\n    hl_ventricle position=(-1, 0, 0) materials=transparent,transparent\n", parts[1]);
        // Choosing hl_ventricle gives back its own materials, red and white, while hl_atrium stays
        // transparent.
        Assert.Contains("    hl_atrium position=(1, 0, 0) materials=transparent\n    hl_ventricle position=(-1, 0, 0) materials=red,white\n", parts[2]);
        // Closing structure restores every group, including valve, which the earlier dumps did not
        // check.
        Assert.Contains("    hl_atrium position=(1, 0, 0) materials=red\n    hl_ventricle position=(-1, 0, 0) materials=red,white\n    valve position=(0, 1, 0) materials=white\n", parts[3]);
        // A spaced file name, repeated renderer names and a highlight group deep in the model.
        output = app.Run(Open(app, "2", "fileId=f23&value=books/2/blood vessels.android&markerId=m23", "click toggle_Structure", "click hl_aorta", "look"));
        // The extra indentation shows wall sits under hl_aorta; it keeps red because its highlight
        // group was chosen, while the sibling hl_vein stays transparent.
        Assert.Contains("        wall position=(-1, 1, 0) materials=red\n    hl_vein position=(0, -1, 0) materials=transparent\n", output);
        output = app.Run(Cube(app, "click toggle_Structure", "look"));
        Assert.Contains("    txt_Message text=\"当前模型无结构展示\"\n", output);
        // With no structure to show, the toggle is turned back off.
        Assert.Equal("  toggle_Structure toggle=off", App.Look(output, "toggle_Structure"));
    }

    [Fact]
    public void ViewTogglesTurnTheCameraAndResetReturnsToTheFirstView()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click toggle_View", "look", "click toggle_Top", "look", "click btn_Reset", "look"));
        var parts = output.Split("> look\n");
        // Side view yaws the pivot by 90 and puts the camera 5 units out on negative x, switched
        // to orthographic with size 2.5.
        Assert.Contains("  CameraPivot rotation=(0, 90, 0)\n    MainCamera position=(-5, 0, 0) rotation=(0, 90, 0) camera=on orthographic size=2.5\n", parts[1]);
        // Top view pitches the pivot by 90 instead, so the same 5 units put the camera at y 5.
        Assert.Contains("  CameraPivot rotation=(90, 0, 0)\n    MainCamera position=(0, 5, 0) rotation=(90, 0, 0) camera=on orthographic size=2.5\n", parts[2]);
        // Reset drops both rotations and orthographic mode, back to the first view at (0, 0, -5),
        // and turns the view toggle and panel off.
        Assert.Contains("  CameraPivot\n    MainCamera position=(0, 0, -5) camera=on\n", parts[3]);
        Assert.Contains("  toggle_View toggle=off\n", parts[3]);
        Assert.Contains("  panel_View alpha=0\n", parts[3]);
    }

    [Fact]
    public void ExplodedViewMovesPartsOutAndLinkedPartsWithTheirLead()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click toggle_Boom", "slide slider_Boom 1", "look", "click toggle_Boom", "look"));
        var parts = output.Split("> look\n");
        // At slider 1, hl_atrium moves from x 1 to 11 and hl_ventricle from -1 to -11; valve,
        // linked to hl_atrium as its lead, moves by the same +10 to (10, 1, 0).
        Assert.Contains("    hl_atrium position=(11, 0, 0) materials=red\n    hl_ventricle position=(-11, 0, 0) materials=red,white\n    valve position=(10, 1, 0) materials=white\n", parts[1]);
        // Turning exploded view off puts every part back at its first position.
        Assert.Contains("    hl_atrium position=(1, 0, 0) materials=red\n    hl_ventricle position=(-1, 0, 0) materials=red,white\n    valve position=(0, 1, 0) materials=white\n", parts[2]);
    }

    [Fact]
    public void VRHandsTheViewToTheEyeCamerasAndOffGivesTheMainCameraBack()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click toggle_VR", "tilt 0.5 0 0 0.866", "wait 1", "look", "click toggle_VR", "look"));
        var parts = output.Split("> look\n");
        // In VR the main camera is switched off and CameraLeft renders; after the wait both
        // VRCamera and CameraLeft carry the pitch taken from the tilt, 30 degrees here.
        Assert.Contains("    MainCamera position=(0, 0, -5) camera=off\n    VRCamera rotation=(30, 0, 0)\n      CameraLeft rotation=(30, 0, 0) camera=on\n", parts[1]);
        // Leaving VR turns the main camera on again and CameraLeft off, but the VR rotation is
        // left as it was.
        Assert.Contains("    MainCamera position=(0, 0, -5) camera=on\n    VRCamera rotation=(30, 0, 0)\n      CameraLeft rotation=(30, 0, 0) camera=off\n", parts[2]);
    }

    [Fact]
    public void AnimationListPlaysAClipAndHelpShowsAndHides()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click toggle_Animation", "click open", "look", "click toggle_Help", "look", "click toggle_Help", "look"));
        var parts = output.Split("> look\n");
        // The list holds one toggle per clip, and only the clicked clip is on.
        Assert.Contains("  panel_Animation alpha=1\n    sv_Animation\n      Content\n        beat toggle=off\n          Text text=\"beat\"\n        open toggle=on\n", parts[1]);
        // Clicking a clip starts it from its first frame, shown as pose open@0.
        Assert.Contains("  heart clips=beat,open playing=open pose=open@0\n", parts[1]);
        Assert.Contains("  panel_Help alpha=1\n", parts[2]);
        Assert.Contains("  panel_Help alpha=0\n", parts[3]);
        output = app.Run(Cube(app, "click toggle_Animation", "look"));
        Assert.Contains("    txt_Message text=\"当前模型无动画\"\n", output);
    }

    [Fact]
    public void BackAsksForTheQuestionPageOnlyWhenTheAssetHasOne()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "click btn_Back", "look", "click btn_BackMakeSure", "uniwebview://back"));
        // Heart has a question page, so back shows the confirm panel rather than leaving.
        Assert.Equal("  panel_Back", App.Look(output, "panel_Back"));
        // Confirming cleans the web-view cache and opens question.html with the token and the
        // file's marker; back from there goes to Home and the book list.
        Assert.EndsWith("> click btn_BackMakeSure\nwebview cache cleaned\npage: file:///android_asset/question.html?token=abc&markerId=m2\n"
            + "> uniwebview://back\nscene: Home\npage: file:///android_asset/mybook.html?token=abc\n", output);
        // Cube has no question page, so back goes straight to Home.
        Assert.Contains("> click btn_Back\nscene: Home\n", app.Run(Cube(app, "click btn_Back")));
    }

    [Fact]
    public void TouchOrbitsPansAndZoomsWithinRangeAndOrthographicSnaps()
    {
        using var app = new App();
        // A bare "touch" lifts all fingers and ends the gesture. The groups are: a one-finger
        // drag, a three-finger drag, a two-finger spread, an oversized spread, and a drag in side
        // view.
        var output = app.Run(Heart(app, "touch 100,100", "touch 200,100", "touch", "look",
            "touch 100,100 200,100 300,100", "touch 200,100 300,100 400,100", "touch", "look",
            "touch 100,100 200,100", "touch 50,100 250,100", "touch 0,100 300,100", "touch", "look", "touch 100,100 200,100", "touch 0,100 2000,100", "touch", "look",
            "click toggle_View", "touch 100,100", "touch 200,100", "look", "touch", "look"));
        var parts = output.Split("> look\n");
        // A 100-pixel one-finger drag gives a yaw of 20 degrees.
        Assert.Contains("  CameraPivot rotation=(0, 20, 0)\n", parts[1]);
        // A three-finger drag of 100 pixels pans the pivot along the camera's turned right axis,
        // so the move has an x and a z part.
        Assert.Contains("  CameraPivot position=(-0.23, 0, 0.09) rotation=(0, 20, 0)\n", parts[2]);
        // Camera position is the pivot plus the orbit distance along the yaw: spreading from 100
        // to 300 pixels apart leaves 3 units, so x = -0.23 - 3·sin 20 ≈ -1.26 and z = 0.09 - 3·cos
        // 20 ≈ -2.73.
        Assert.Contains("    MainCamera position=(-1.26, 0, -2.73) rotation=(0, 20, 0)", parts[3]);
        // The oversized spread stops at 1 unit from the pivot: -0.23 - sin 20 ≈ -0.58 and 0.09 -
        // cos 20 ≈ -0.85.
        Assert.Contains("    MainCamera position=(-0.58, 0, -0.85) rotation=(0, 20, 0)", parts[4]);
        // In side view a drag still turns the pivot while the finger is down, from 90 to 110.
        Assert.Contains("  CameraPivot rotation=(0, 110, 0)\n", parts[5]);
        // Lifting the finger snaps the orthographic view back to 90.
        Assert.Contains("  CameraPivot rotation=(0, 90, 0)\n", parts[6]);
    }

    [Fact]
    public void MouseOrbitsPansAndZoomsWithDamping()
    {
        using var app = new App();
        var output = app.Run(Heart(app, "mouse 1 100 0", "look", "mouse 2 0 100", "look", "wheel 1", "look", "wait 1", "look"));
        var parts = output.Split("> look\n");
        // A 100-unit mouse orbit also yaws 20 degrees, with the camera 5 units out: -5·sin 20 ≈
        // -1.71 and -5·cos 20 ≈ -4.7.
        Assert.Contains("  CameraPivot rotation=(0, 20, 0)\n    MainCamera position=(-1.71, 0, -4.7)", parts[1]);
        // A pan of 100 upward moves the pivot down by 2.5.
        Assert.Contains("  CameraPivot position=(0, -2.5, 0) rotation=(0, 20, 0)\n", parts[2]);
        // Right after the wheel the camera has moved only partway in, about 2.2 units from the
        // pivot.
        Assert.Contains("    MainCamera position=(-0.75, -2.5, -2.07)", parts[3]);
        // After a second of damping it has reached 1 unit, the same nearest distance that touch
        // zoom stops at.
        Assert.Contains("    MainCamera position=(-0.34, -2.5, -0.94)", parts[4]);
    }
}
