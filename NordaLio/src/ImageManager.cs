/*
 * Splits an image file into pieces with System.Drawing. Cut writes fixed-size captioned tiles to
 * disk, GetImage and GetImagePath make vertical strips, and GetImgAllList and GetImgAllListOld
 * return a requested number of strips by repeating one cut. The Old path redraws each strip onto
 * white through Graphics, while GetImgCutList copies raw bytes with ImgCut and GetSourceByteAt so
 * the source pixel format is kept. Both give the first width % num strips one extra column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using AlriRo;
using System.Drawing.Drawing2D;

namespace NordaLio
{
    public class ImageManager
    {
        /// <summary>
        /// 根据图片取百分比，平铺画布上
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="savePath"></param>
        /// <param name="fileExt"></param>
        public static void Cut(string url, int width, int height, string savePath, string fileExt, string logofile)
        {

            Bitmap originalImage = new Bitmap(url);

            // The tile counts round up: an image 250 px wide cut into 100 px tiles gives 3
            // columns, and the last column holds only 50 source columns.
            decimal row = Math.Ceiling((decimal)originalImage.Height / (decimal)height);
            decimal col = Math.Ceiling((decimal)originalImage.Width / (decimal)width);

            for (decimal i = 0; i < row; i++)
            {

                for (decimal j = 0; j < col; j++)
                {

                    // Names follow row,column, e.g. 0,2.png for the third tile of the first row.
                    string fileName = i.ToString() + "," + j.ToString() + "." + fileExt;

                    // A new Bitmap starts fully transparent, so pixels past the source edge in the
                    // last tile row or column stay transparent.
                    Bitmap templateImage = new Bitmap(width, height);

                    for (int x = 0; x < width; x++)
                    {

                        for (int y = 0; y < height; y++)
                        {

                            // The bounds check skips source coordinates past the image edge, which
                            // occur only in the last tile row or column.
                            if (j * width + x < originalImage.Width && i * height + y < originalImage.Height)
                            {

                                templateImage.SetPixel(x, y, originalImage.GetPixel((int)(j * width + x), (int)(i * height + y)));

                            }

                        }

                    }
                    Graphics gs = Graphics.FromImage(templateImage);
                    // Draws the fixed caption at x 60 and half the tile height, in WhiteSmoke at
                    // alpha 70 of 255, so the tile shows through.
                    gs.DrawString("示例公司", new System.Drawing.Font("黑体", 20), new SolidBrush(Color.FromArgb(70, Color.WhiteSmoke)), 60, height / 2);//设置坐标
                    ImageFormat imageType = ImageFormat.Png;

                    // Only png, bmp and gif are matched, ignoring case. Any other extension keeps
                    // the Png format, while the file name keeps the given extension.
                    switch (fileExt.ToLower())
                    {
                        case "png":
                            imageType = ImageFormat.Png;
                            break;
                        case "bmp":
                            imageType = ImageFormat.Bmp;
                            break;
                        case "gif":
                            imageType = ImageFormat.Gif;
                            break;
                        default:
                            break;
                    }

                    templateImage.Save(savePath + "//" + fileName, imageType);

                }


            }
        }

        /// <summary>
        /// 图片切割
        /// </summary>
        /// <param name="path"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static Image[] GetImage(string path, int num)
        {
            List<Bitmap> list = new List<Bitmap>();
            try
            {
                Image image = Image.FromFile(path);
                // For a 103 px wide image and num 4, width is 25 and difValue is 3. Strips 0 to 2
                // take source x 0, 25 and 50 at 25 px each. The last strip takes x 75 for 28 px
                // and draws it into a 26 px bitmap, so that strip is rescaled horizontally.
                int width = image.Width / num;
                int difValue = image.Width % num;
                Bitmap dBitm = null;
                for (int i = 0; i < num; i++)
                {
                    if (i == num - 1)
                    {
                        dBitm = new Bitmap(width + 1, image.Height);
                        using (Graphics gc = Graphics.FromImage(dBitm))
                        {
                            gc.Clear(Color.White);
                            Rectangle SRect = new Rectangle(i * width, 0, width + difValue, image.Height);
                            gc.DrawImage(image, new Rectangle(0, 0, dBitm.Width, dBitm.Height), SRect, GraphicsUnit.Pixel);
                        }
                    }
                    else
                    {
                        dBitm = new Bitmap(width, image.Height);
                        using (Graphics gc = Graphics.FromImage(dBitm))
                        {
                            gc.Clear(Color.White);
                            Rectangle SRect = new Rectangle(i * width, 0, width, image.Height);
                            gc.DrawImage(image, new Rectangle(0, 0, dBitm.Width, dBitm.Height), SRect, GraphicsUnit.Pixel);
                        }
                    }
                    list.Add(dBitm);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
            // After an exception, such as DivideByZeroException when num is 0, only the strips
            // finished before it are returned.
            Image[] bitmaps = list.ToArray();
            return bitmaps;
        }

        /// <summary>
        /// Splits the width into num strips that together cover every column. For 103 px and num 4,
        /// width 25 and difValue 3 give strips 26, 26, 26 and 25 px wide at x 0, 26, 52 and 78.
        /// Each strip is drawn onto a white background, and exceptions reach the caller.
        /// </summary>
        private static List<Bitmap> GetImgCutListOld(Image image, int num)
        {
            List<Bitmap> imglist = new List<Bitmap>();
            int width = image.Width / num;
            int difValue = image.Width % num;
            Bitmap dBitm = null;
            for (int i = 0; i < num; i++)
            {
                // Strips before index difValue are one column wider; later strips are shifted
                // right by difValue to step past those extra columns.
                if (i < difValue)
                {
                    dBitm = new Bitmap(width + 1, image.Height);
                    using (Graphics gc = Graphics.FromImage(dBitm))
                    {
                        gc.Clear(Color.White);
                        Rectangle SRect = new Rectangle(i * (width + 1), 0, width + 1, image.Height);
                        gc.DrawImage(image, new Rectangle(0, 0, dBitm.Width, dBitm.Height), SRect, GraphicsUnit.Pixel);
                    }
                }
                else
                {
                    dBitm = new Bitmap(width, image.Height);
                    using (Graphics gc = Graphics.FromImage(dBitm))
                    {
                        gc.Clear(Color.White);
                        Rectangle SRect = new Rectangle((i * width) + difValue, 0, width, image.Height);
                        gc.DrawImage(image, new Rectangle(0, 0, dBitm.Width, dBitm.Height), SRect, GraphicsUnit.Pixel);
                    }
                }
                imglist.Add(dBitm);
            }
            return imglist;
        }

        /// <summary>
        /// Uses the same partition as GetImgCutListOld, but copies raw bytes through ImgCut, so the
        /// strips keep the source pixel format instead of being redrawn onto white.
        /// </summary>
        private static List<Bitmap> GetImgCutList(Bitmap image, int num)
        {
            List<Bitmap> imglist = new List<Bitmap>();
            int width = image.Width / num;
            int difValue = image.Width % num;

            for (int i = 0; i < num; i++)
            {
                if (i < difValue)
                {
                    Bitmap bitmap = ImgCut(image, width + 1, i * (width + 1));
                    imglist.Add(bitmap);
                }
                else
                {
                    Bitmap bitmap = ImgCut(image, width, (i * width) + difValue);
                    imglist.Add(bitmap);
                }
            }
            return imglist;
        }

        /// <summary>
        /// Copies columns xw to xw + w - 1 of every row into a new bitmap of the same pixel format.
        /// It copies all bytes of each strip row, using the bits per pixel of the pixel format,
        /// so the strip matches the source for any format whose strip starts on a byte boundary.
        /// </summary>
        private static unsafe Bitmap ImgCut(Bitmap bitmap, int w, int xw)
        {
            Bitmap dest = null;
            try
            {
                BitmapData sourceData, destData;
                var bufferWidth = w;
                var bufferHeight = bitmap.Height;

                dest = new Bitmap(bufferWidth, bufferHeight, bitmap.PixelFormat);
                // Copying the palette keeps indexed formats showing the same colors in the strip.
                dest.Palette = bitmap.Palette;

                // Locking a region that starts at column xw makes Scan0 point at the strip's first
                // pixel. Later offsets count from there, while Stride still steps over whole
                // source rows.
                sourceData = bitmap.LockBits(new Rectangle(xw, 0, bufferWidth, bufferHeight), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                try
                {
                    destData = dest.LockBits(new Rectangle(0, 0,
                            bufferWidth, bufferHeight), ImageLockMode.WriteOnly, dest.PixelFormat);
                    try
                    {
                        // Factors of 1.0 make GetSourceByteAt read byte x of row y directly, with
                        // no scaling.
                        double xFactor = 1.0;
                        double yFactor = 1.0;
                        var sourceStride = sourceData.Stride;
                        var sourceScan0 = sourceData.Scan0;
                        var destScan0 = destData.Scan0;
                        var destination = (byte*)(void*)destScan0;
                        // Skips the padding at the end of each destination row. Stride is rounded
                        // up to a multiple of 4, so a row of 10 bytes gives a stride of 12 and 2
                        // skipped bytes.
                        var nOffset = destData.Stride - (Image.GetPixelFormatSize(dest.PixelFormat) * dest.Width + 7) / 8;
                        // Bytes per strip row, rounded up: at 24 bits per pixel, a 10 px strip
                        // gives (240 + 7) / 8 = 30 bytes.
                        var nWidth = (Image.GetPixelFormatSize(dest.PixelFormat) * dest.Width + 7) / 8;
                        for (int y = 0; y < dest.Height; ++y)
                        {
                            for (int x = 0; x < nWidth; ++x)
                            {
                                *destination++ = GetSourceByteAt(x, y, sourceScan0, xFactor, yFactor, sourceStride);
                            }
                            destination += nOffset;
                        }
                    }
                    finally
                    {
                        dest.UnlockBits(destData);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(sourceData);
                }
            }
            catch (Exception e)
            {
                // On failure the stack trace is logged and dest is still returned. It may be
                // partly copied, or null if the failure came before it was created.
                string msg = e.StackTrace;
                LogHelper.WriteMsg("ImgCut=" + msg);
            }
            return dest;
        }

        /// <summary>
        /// Reads the byte that lies floor(y * yFactor) rows of sourceStride bytes plus floor(x *
        /// xFactor) bytes past sourceScan0. For x 5, y 2, stride 64 and factors of 1, that is
        /// offset 133.
        /// </summary>
        private static unsafe byte GetSourceByteAt(int x, int y, IntPtr sourceScan0, double xFactor, double yFactor, int sourceStride)
        {
            return *(byte*)(void*)(sourceScan0 + (int)Math.Floor(y * yFactor) * sourceStride + (int)Math.Floor(x * xFactor));
        }

        /// <summary>
        /// Builds total strips. When total exceeds num, it repeats the num-strip cut total / num
        /// times, then appends a cut of the whole image into total % num strips. For total 10 and
        /// num 4, that gives two rounds of 4 quarter-width strips plus 2 half-width strips.
        /// </summary>
        public static List<Bitmap> GetImgAllListOld(string path, int total, int num = 4)
        {
            List<Bitmap> list = new List<Bitmap>();
            try
            {
                Image image = Image.FromFile(path);
                if (total > num)
                {
                    int loop = total / num;
                    int dif = total % num;
                    List<Bitmap> bitmaps = GetImgCutListOld(image, num);
                    for (int i = 0; i < loop; i++)
                    {
                        // Each round adds the same Bitmap instances, so repeated entries share one
                        // object, and disposing one affects its repeats.
                        list.AddRange(bitmaps);
                    }
                    if (dif >= 1)
                    {
                        List<Bitmap> bitmaps1 = GetImgCutListOld(image, dif);
                        list.AddRange(bitmaps1);
                    }
                }
                else
                {
                    list = GetImgCutListOld(image, total);
                }
            }
            catch (Exception e)
            {
                // Any failure, including the division by zero when total is 0, is logged and gives
                // an empty list rather than a partial one.
                list = new List<Bitmap>();
                string msg = e.Message;
                LogHelper.WriteMsg(msg);
            }
            return list;
        }

        /// <summary>
        /// Uses the same count logic as GetImgAllListOld, but the strips come from GetImgCutList
        /// and keep the source pixel format.
        /// </summary>
        public static List<Bitmap> GetImgAllList(string path, int total, int num = 4)
        {
            List<Bitmap> list = new List<Bitmap>();
            try
            {
                Bitmap image = new Bitmap(path);
                if (total > num)
                {
                    int loop = total / num;
                    int dif = total % num;
                    List<Bitmap> bitmaps = GetImgCutList(image, num);
                    for (int i = 0; i < loop; i++)
                    {
                        list.AddRange(bitmaps);
                    }
                    if (dif >= 1)
                    {
                        List<Bitmap> bitmaps1 = GetImgCutList(image, dif);
                        list.AddRange(bitmaps1);
                    }
                }
                else
                {
                    list = GetImgCutList(image, total);
                }
            }
            catch (Exception e)
            {
                list = new List<Bitmap>();
                string msg = e.Message;
                LogHelper.WriteMsg(msg);
            }
            return list;
        }
        /// <summary>
        /// Cuts num strips of Width / num px each, so the Width % num rightmost columns are left
        /// out. Each strip is saved under a fixed directory as the index followed by .gif, and the
        /// paths are returned. After an exception, only the paths saved before it are returned.
        /// </summary>
        public static string[] GetImagePath(string path, int num)
        {
            List<string> list = new List<string>();
            try
            {
                Image image = Image.FromFile(path);
                int width = image.Width / num;
                Bitmap dBitm = null;

                for (int i = 0; i < num; i++)
                {
                    string path1 = "D:\\data\\11\\lala" + i.ToString() + ".gif";
                    dBitm = new Bitmap(width, image.Height);
                    using (Graphics gc = Graphics.FromImage(dBitm))
                    {
                        gc.Clear(Color.White);
                        Rectangle SRect = new Rectangle(i * width, 0, width, image.Height);
                        gc.DrawImage(image, new Rectangle(0, 0, dBitm.Width, dBitm.Height), SRect, GraphicsUnit.Pixel);
                        dBitm.Save(path1);
                    }
                    list.Add(path1);
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
            return list.ToArray();
        }
    }
}
