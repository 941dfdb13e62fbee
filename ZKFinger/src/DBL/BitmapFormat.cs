using System.IO;

namespace ZKFinger.DBL
{
    /// <summary>
    /// Turns the reader's raw image (one gray byte a pixel, top row first) into an 8-bit BMP.
    /// </summary>
    public class BitmapFormat
    {
        /// <summary>
        /// Writes the BMP into ms and rewinds it, so that new Bitmap(ms) reads it.
        /// </summary>
        public static void GetBitmap(byte[] buffer, int nWidth, int nHeight, ref MemoryStream ms)
        {
            int stride = (nWidth + 3) / 4 * 4;
            int offset = 14 + 40 + 256 * 4;
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)'B'); w.Write((byte)'M');
            w.Write(offset + stride * nHeight); w.Write(0); w.Write(offset);
            w.Write(40); w.Write(nWidth); w.Write(nHeight); w.Write((short)1); w.Write((short)8);
            w.Write(0); w.Write(stride * nHeight); w.Write(0); w.Write(0); w.Write(256); w.Write(0);
            for (int i = 0; i < 256; i++) w.Write(i * 0x010101);
            // BMP rows run from the bottom up, each padded to four bytes.
            for (int y = nHeight - 1; y >= 0; y--)
            {
                w.Write(buffer, y * nWidth, nWidth);
                w.Write(new byte[stride - nWidth]);
            }
            w.Flush();
            ms.Position = 0;
        }
    }
}
