/*
 * Encodes a string as a 240 by 240 pixel QR code bitmap through ZXing.Net.
 */
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace SyreRen.File
{
    public static class QrCodeHelper
    {
        /// <summary>
        /// 通过ZXing.Net生成二维码
        /// </summary>
        public static Bitmap GenByZXingNet(string path)
        {
            var writer = new BarcodeWriter();

            writer.Format = BarcodeFormat.QR_CODE;
            // UTF-8 lets non-ASCII text such as Chinese be encoded; level H is the highest error
            // correction level, which gives more modules for the same text.
            writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
            writer.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            writer.Options.Height = writer.Options.Width = 240;
            // The margin is the quiet zone around the code, kept to one module.
            writer.Options.Margin = 1;

            // Encode throws if the text is too long to fit in a QR code at level H.
            BitMatrix bitmatrix = writer.Encode(path);

            Bitmap img = writer.Write(bitmatrix);
            return img;
        }
    }
}
