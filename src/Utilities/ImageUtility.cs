using System;
using System.IO;
using System.Net;
using SkiaSharp;

namespace JSON.GTA.Utilities
{
    /// <summary>
    /// Downloads images and converts them between formats.
    /// </summary>
    public static class ImageUtility
    {
        /// <summary>
        /// Returns the bytes at the URL (http, https or file).
        /// </summary>
        public static byte[] DownloadImage(string url)
        {
            using (var response = WebRequest.Create(url).GetResponse())
            using (var stream = response.GetResponseStream())
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Decodes the image and encodes it as the given type. Without force, bytes that already
        /// are of that type come back as they are.
        /// </summary>
        /// <exception cref="ArgumentException">The bytes are no image that can be decoded.</exception>
        /// <exception cref="NotSupportedException">The type cannot be encoded.</exception>
        public static byte[] ConvertImageFormatTo(byte[] datas, FileType fileType, bool force)
        {
            if (!force && FileUtility.GetFileType(datas) == fileType)
            {
                return datas;
            }
            using (var bitmap = SKBitmap.Decode(datas))
            {
                if (bitmap == null)
                {
                    throw new ArgumentException("无法识别的图片数据。", "datas");
                }
                var format = fileType switch
                {
                    FileType.Jpg => SKEncodedImageFormat.Jpeg,
                    FileType.Png => SKEncodedImageFormat.Png,
                    FileType.Gif => SKEncodedImageFormat.Gif,
                    _ => throw new NotSupportedException("无法转换为" + fileType + "格式。")
                };
                using (var data = bitmap.Encode(format, 100))
                {
                    if (data == null)
                    {
                        throw new NotSupportedException("无法转换为" + fileType + "格式。");
                    }
                    return data.ToArray();
                }
            }
        }
    }
}
