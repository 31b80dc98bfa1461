namespace JSON.GTA.Utilities
{
    /// <summary>
    /// Image file types told apart by their leading bytes.
    /// </summary>
    public enum FileType
    {
        Unknown,
        Jpg,
        Png,
        Gif
    }
}
