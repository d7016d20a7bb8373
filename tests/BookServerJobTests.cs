/*
 * Checks the web-view commands that reach the book server or pick a page: fetching book info with
 * the token, opening e-books, following file links of the selected book, and activating a book
 * from a scanned QR code. Each test runs scripts through a fresh App and reads both the printed
 * output and the server log.
 */
using Xunit;

public class BookServerJobTests
{
    [Fact]
    public void SendBookInfoFetchesTheBookWithTheTokenAndAnUnknownIdOnlyLogs()
    {
        using var app = new App();
        // An unknown book id only logs the server's 404, and back still returns to the page of
        // book 1, the book selected earlier.
        var output = app.Run(app.Login, "uniwebview://send_book_info?bookid=1", "uniwebview://send_book_info?bookid=9", "uniwebview://back");
        Assert.Contains("GET /AppService/GetMapping/1?token=abc\n", app.ServerLog);
        Assert.Contains("> uniwebview://send_book_info?bookid=9\nlog: Book::404 Not Found\n", output);
        Assert.EndsWith("> uniwebview://back\npage: file:///android_asset/book.html?id=1&token=abc\n", output);
    }

    [Fact]
    public void EBookOpensItsIndexOrAlertsWhenMissing()
    {
        using var app = new App();
        var output = app.Run($"uniwebview://ebook?arg={app.Url}ebooks/示例图书/Upload/page1.mp4", $"uniwebview://ebook?arg={app.Url}ebooks/无/Upload/x.mp4");
        // The e-book folder name between ebooks/ and /Upload is percent-encoded into the
        // index.html address.
        Assert.Contains($"page: {app.Url}ebooks/%E7%A4%BA%E4%BE%8B%E5%9B%BE%E4%B9%A6/index.html\n", output);
        // When no such e-book exists, a web alert is run instead.
        Assert.EndsWith("x.mp4\njs: weui.alert('电子书制作中')\n", output);
    }

    [Fact]
    public void FileAndEBookLinksOpenTheVedioOrModelScreen()
    {
        using var app = new App();
        // Between the two links, back leaves the Vedio screen again so that the next link starts
        // from the home page.
        var output = app.Run(app.Login, "uniwebview://send_book_info?bookid=1", "uniwebview://file2?href=page1.mp4", "uniwebview://back",
            "uniwebview://file?fileId=f2&value=books/1/heart.android&markerId=m2");
        Assert.Contains("> uniwebview://file2?href=page1.mp4\nscene: Vedio\n", output);
        Assert.Contains("> uniwebview://file?fileId=f2&value=books/1/heart.android&markerId=m2\nscene: Model\n", output);
        // Links that match no file of the book leave the home page showing.
        output = app.Run(app.Login, "uniwebview://send_book_info?bookid=1", "uniwebview://file?fileId=f9&value=none&markerId=m9", "uniwebview://file2?href=none.mp4");
        // EndsWith proves neither unknown link printed anything.
        Assert.EndsWith("> uniwebview://file?fileId=f9&value=none&markerId=m9\n> uniwebview://file2?href=none.mp4\n", output);
    }

    [Fact]
    public void AddBookByQrActivatesTheScannedCode()
    {
        using var app = new App();
        // The first code is valid and the second is not; each look dumps the message, and
        // confirming the last message leads home.
        var output = app.Run(app.Login, "uniwebview://add_book_by_qr", "code AR-2026-0001", "look", "code nope", "look", "click btn_MessageMakeSure");
        Assert.Contains("> uniwebview://add_book_by_qr\nscene: Scan\n", output);
        Assert.Contains("> code AR-2026-0001\nlog: AR-2026-0001\nsound\n", output);
        // The scanned code is sent as the hash query along with the token.
        Assert.Contains("GET /AppService/ActiveBook/?token=abc&hash=AR-2026-0001\n", app.ServerLog);
        Assert.Contains("txt_Message text=\"激活成功：示例图书\"\n", output);
        Assert.Equal("    txt_Message text=\"激活码无效\"", App.Look(output, "txt_Message"));
        Assert.EndsWith("scene: Home\npage: file:///android_asset/mybook.html?token=abc\n", output);
    }
}
