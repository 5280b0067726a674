using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;

namespace SyreRen.File
{
    /// <summary>
    /// 图片帮助类
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 图片转base64（png）
        /// </summary>
        public static string ImageToBase64(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// 网址或本地路径的图片转base64
        /// </summary>
        public static string ImageToBase64(string path)
        {
            if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                using (WebClient client = new WebClient())
                {
                    return Convert.ToBase64String(client.DownloadData(path));
                }
            }
            return ImgToBase64String(path);
        }

        /// <summary>
        /// 本地图片文件转base64
        /// </summary>
        public static string ImgToBase64String(string path)
        {
            return Convert.ToBase64String(System.IO.File.ReadAllBytes(path));
        }

        /// <summary>
        /// 生成缩略图（jpg）
        /// </summary>
        /// <param name="originalImagePath">原图</param>
        /// <param name="thumbnailPath">缩略图</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="mode">W 指定宽、高按比例；H 指定高、宽按比例；其它 指定宽高</param>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
        {
            using (Image originalImage = Image.FromFile(originalImagePath))
            {
                if (mode == "W")
                {
                    height = originalImage.Height * width / originalImage.Width;
                }
                else if (mode == "H")
                {
                    width = originalImage.Width * height / originalImage.Height;
                }
                using (Bitmap bitmap = new Bitmap(width, height))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(originalImage, 0, 0, width, height);
                    }
                    bitmap.Save(thumbnailPath, ImageFormat.Jpeg);
                }
            }
        }
    }
}
