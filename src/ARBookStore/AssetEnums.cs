namespace ARBookStore
{
    /// <summary>
    /// Where the current asset was opened from; the asset screens go back there.
    /// </summary>
    public enum AssetSource
    {
        Scan,
        BookFileList,
        Ebook,
    }

    /// <summary>
    /// A bundle name ending in android, ios or windows is a Model; anything else plays as Vedio.
    /// None: no asset was found to play.
    /// </summary>
    public enum AssetType
    {
        Model,
        Vedio,
        None,
    }

    /// <summary>
    /// What the scan screen looks for: a page of the current book, or a book's activation code.
    /// </summary>
    public enum ScanTargetType
    {
        Asset,
        Book,
    }
}
