/*
 * Checks the scan screen: downloading a book's marker archive into the cache, retrying a failed
 * download, choosing among the files linked to a seen page, and leaving while cleaning the caches.
 * ScanBook logs in, selects a book and starts scanning, and Then appends further steps. One test
 * writes its own archive into the served Upload folder to check which zip entries get unpacked.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

public class ScanTests
{
    /// <summary>
    /// An empty file keeps the book's own marker archive; a "?file=" query makes the scan download
    /// that path under /Upload instead.
    /// </summary>
    static string[] ScanBook(App app, string book = "1", string file = "") =>
        new[] { app.Login, "uniwebview://send_book_info?bookid=" + book, "uniwebview://scan_book" + file };

    static string[] Then(string[] first, params string[] more) => [.. first, .. more];

    [Fact]
    public void ScanBookDownloadsAndUnpacksTheMarkers()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app), "see page1"));
        Assert.Contains("GET /Upload/books/1/markers.zip?token=abc\n", app.ServerLog);
        Assert.Contains("> uniwebview://scan_book\nscene: ScanLoading\nscene: Scan\n", output);
        Assert.True(File.Exists(Path.Combine(app.Data, "cache", "page1.fset")));
        // Each marker is listed once, so one seen page gives one file: the play button.
        Assert.Contains("> see page1\nsound\n", output);
    }

    [Fact]
    public void WithoutABookOrADownloadTheRetryMessageShowsAndConfirmingRetries()
    {
        using var app = new App();
        // With no login and no book there is nothing to download, so the retry message shows and
        // confirming it retries.
        var output = app.Run("uniwebview://scan_book", "look", "click btn_MessageMakeSure", "look");
        Assert.Equal("    txt_Message text=\"下载出现异常，点击确定重试\"", App.Look(output, "txt_Message"));
        output = app.Run(Then(ScanBook(app, "1", "?file=books/1/none.zip"), "look", "click btn_MessageMakeSure"));
        Assert.Equal("    txt_Message text=\"下载出现异常，点击确定重试\"", App.Look(output, "txt_Message"));
        // Counting the split pieces gives the number of requests: two, the first download and the
        // retry after confirming.
        Assert.Equal(2, app.ServerLog.Split("GET /Upload/books/1/none.zip").Length - 1);
    }

    [Fact]
    public void AFileThatIsNoZipStaysWithTheRetryMessage()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app, "1", "?file=books/1/heart.txt"), "look", "click btn_MessageMakeSure"));
        // A file that is not a zip never reaches the Scan scene.
        Assert.DoesNotContain("scene: Scan\n", output);
        Assert.Equal("    txt_Message text=\"下载出现异常，点击确定重试\"", App.Look(output, "txt_Message"));
        Assert.Equal(2, app.ServerLog.Split("GET /Upload/books/1/heart.txt").Length - 1);
    }

    [Fact]
    public void EntriesOutsideTheCacheAreSkippedAndSubfoldersAreUnpacked()
    {
        using var app = new App();
        // The archive goes into data/Upload/tests next to the test binaries, the folder the server
        // reads, and any archive left from an earlier run is deleted first.
        var zip = Path.Combine(Directory.CreateDirectory(Path.Combine(System.AppContext.BaseDirectory, "data", "Upload", "tests")).FullName, "outside.zip");
        File.Delete(zip);
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            // The list mixes a plain entry, one whose path climbs out of the cache with "../", a
            // folder entry, a file with no extension, a file inside that folder, and a repeated
            // marker name.
            foreach (var name in new[] { "page1.iset", "../outside.fset", "markers/", "README", "markers/page2.fset", "page1.fset" })
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(name.EndsWith('/') ? "" : name);
        }
        var output = app.Run(ScanBook(app, "1", "?file=tests/outside.zip"));
        Assert.Contains("scene: Scan\n", output);
        Assert.True(File.Exists(Path.Combine(app.Data, "cache", "page1.iset")));
        Assert.True(File.Exists(Path.Combine(app.Data, "cache", "markers", "page2.fset")));
        // The climbing entry must not land in the data folder next to the cache.
        Assert.False(File.Exists(Path.Combine(app.Data, "outside.fset")));
    }

    [Fact]
    public void ABookWithoutMarkerFileGoesStraightToScan()
    {
        using var app = new App();
        Assert.Contains("> uniwebview://scan_book\nscene: ScanLoading\nscene: Scan\n", app.Run(ScanBook(app, "2")));
        // Book 2 has no marker file, so nothing under /Upload is requested at all.
        Assert.DoesNotContain("/Upload/", app.ServerLog);
    }

    [Fact]
    public void APageWithOneFileShowsItsPlayButton()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app), "see page1", "see", "look"));
        Assert.Equal("  btn_VideoPlay", App.Look(output, "btn_VideoPlay"));
        // Only the video button shows, because page1's one file is a video.
        Assert.Equal("  btn_ModelPlay [off]", App.Look(output, "btn_ModelPlay"));
    }

    [Fact]
    public void APageWithSeveralFilesShowsTheListToChooseFrom()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app), "see page2", "see", "look", "click m3", "look"));
        // The list shows one entry per file of page2 with its title; clicking m3 hides the list
        // and shows that file's play button.
        Assert.Contains("  markerArea\n    m2\n      Text text=\"心脏模型\"\n    m3\n      Text text=\"心脏讲解视频\"\n    m4\n", output);
        Assert.Equal("  markerArea [off]", App.Look(output, "markerArea"));
        Assert.Equal("  btn_VideoPlay", App.Look(output, "btn_VideoPlay"));
    }

    [Fact]
    public void DisabledAndPremiumFilesShowTheirMessageAndConfirmingGoesHome()
    {
        using var app = new App();
        // m5 is the disabled file and m4 the premium one; each shows its message, and confirming
        // goes home, so the second round starts a new scan.
        var output = app.Run(Then(ScanBook(app), "see page2", "see", "click m5", "look", "click btn_MessageMakeSure",
            "uniwebview://scan_book", "see page2", "see", "click m4", "look", "click btn_MessageMakeSure"));
        Assert.Contains("txt_Message text=\"资源制作未完成\"\n", output);
        Assert.Equal("    txt_Message text=\"该资源是付费资源\"", App.Look(output, "txt_Message"));
        Assert.EndsWith("> click btn_MessageMakeSure\nscene: Home\npage: file:///android_asset/mybook.html?token=abc\n", output);
    }

    [Fact]
    public void PlayButtonsOpenVedioAndModel()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app), "see page1", "see", "click btn_VideoPlay", "uniwebview://back",
            "see page2", "see", "click m2", "click btn_ModelPlay"));
        Assert.Contains("> click btn_VideoPlay\nscene: Vedio\n", output);
        Assert.Contains("> click btn_ModelPlay\nscene: Model\n", output);
    }

    [Fact]
    public void BackClosesTheListThenAsksAndLeavingCleansTheCaches()
    {
        using var app = new App();
        var output = app.Run(Then(ScanBook(app), "see page2", "see", "click btn_Back", "look", "click btn_Back", "look",
            "click btn_BackCancel", "click btn_Back", "wait 0"));
        // The first back closes the list and hides both play buttons without leaving.
        Assert.Contains("  markerArea [off]\n  btn_VideoPlay [off]\n  btn_ModelPlay [off]\n", output);
        // The second back shows the confirm panel, which cancel closes again.
        Assert.Equal("  panel_Back", App.Look(output, "panel_Back"));
        // Opening a model first fills the bundle cache, so the later leave from the scan screen
        // has something to empty.
        output = app.Run(app.Login, "uniwebview://send_book_info?bookid=2", "uniwebview://file?fileId=f21&value=books/2/cube.android&markerId=m21",
            "click btn_Back", "uniwebview://send_book_info?bookid=1", "uniwebview://scan_book", "click btn_Back", "click btn_BackMakeSure");
        Assert.EndsWith("> click btn_BackMakeSure\nscene: Home\npage: file:///android_asset/mybook.html?token=abc\n", output);
        // The last marker file written is deleted, and the bundle cache is emptied.
        Assert.True(File.Exists(Path.Combine(app.Data, "cache", "page2.fset")));
        Assert.False(File.Exists(Path.Combine(app.Data, "cache", "page2.fset3")));
        Assert.False(Directory.Exists(Path.Combine(app.Data, "Caching")));
    }
}
