namespace JSON.GTA.Utilities
{
    /// <summary>
    /// File content helpers.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// Tells the image type by its leading bytes: FF D8 FF (JPEG), 89 "PNG", "GIF8".
        /// </summary>
        public static FileType GetFileType(byte[] datas)
        {
            // Each check reads only the first bytes; the order of checks does not matter, since
            // the three headers differ in their first byte.
            if (StartsWith(datas, 0xFF, 0xD8, 0xFF))
            {
                return FileType.Jpg;
            }
            if (StartsWith(datas, 0x89, (byte)'P', (byte)'N', (byte)'G'))
            {
                return FileType.Png;
            }
            if (StartsWith(datas, (byte)'G', (byte)'I', (byte)'F', (byte)'8'))
            {
                return FileType.Gif;
            }
            return FileType.Unknown;
        }

        private static bool StartsWith(byte[] datas, params byte[] head)
        {
            // A null array or one shorter than the header is no match, so GetFileType gives
            // Unknown rather than throwing.
            if (datas == null || datas.Length < head.Length)
            {
                return false;
            }
            for (int i = 0; i < head.Length; i++)
            {
                if (datas[i] != head[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
