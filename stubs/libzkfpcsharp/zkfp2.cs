// Reader stand-in (not the ZK SDK or a reader): zkfp and zkfp2 with the members that ZKFinger
// calls. The reader opens whenever the folder that the setting ZKFP_SCANS names exists; its sensor
// is fixed at 300 x 400 pixels and 500 dpi. Scans are grayscale image files taken in name order as
// they appear in that folder, each after those already taken, and a scan of another size is drawn
// to the sensor's size. A template is the mean gray of each cell of a 16 x 16 grid over the scan, and
// two templates score from 0 to 100 by how alike those cells are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace libzkfpcsharp
{
    public class zkfp
    {
        public const int ZKFP_ERR_OK = 0;
        public const int ZKFP_ERR_NO_DEVICE = -3;
        public const int ZKFP_ERR_INVALID_PARAM = -5;
        public const int ZKFP_ERR_INVALID_HANDLE = -7;
        public const int ZKFP_ERR_CAPTURE = -8;
        public const int ZKFP_ERR_NOT_MATCH = -20;
    }

    public static class zkfp2
    {
        const int Grid = 16, Width = 300, Height = 400, Dpi = 500;
        /// <summary>The lowest score that DBIdentify takes as a match.</summary>
        public const int MatchThreshold = 70;

        class Reader { public string Last = ""; }
        static readonly Dictionary<IntPtr, Reader> readers = new Dictionary<IntPtr, Reader>();
        static readonly Dictionary<IntPtr, Dictionary<int, byte[]>> dbs = new Dictionary<IntPtr, Dictionary<int, byte[]>>();
        static int nextHandle = 1;

        static string Folder { get { return Environment.GetEnvironmentVariable("ZKFP_SCANS") ?? ""; } }

        static string[] Scans()
        {
            return Directory.GetFiles(Folder).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
        }

        public static int Init() { return zkfp.ZKFP_ERR_OK; }
        public static int Terminate() { return zkfp.ZKFP_ERR_OK; }
        public static int GetDeviceCount() { return Directory.Exists(Folder) ? 1 : 0; }

        public static IntPtr OpenDevice(int index)
        {
            if (index < 0 || index >= GetDeviceCount()) return IntPtr.Zero;
            lock (readers) { readers[new IntPtr(nextHandle)] = new Reader(); return new IntPtr(nextHandle++); }
        }

        public static int CloseDevice(IntPtr devHandle)
        {
            lock (readers) return readers.Remove(devHandle) ? zkfp.ZKFP_ERR_OK : zkfp.ZKFP_ERR_INVALID_HANDLE;
        }

        public static IntPtr DBInit()
        {
            lock (dbs) { dbs[new IntPtr(nextHandle)] = new Dictionary<int, byte[]>(); return new IntPtr(nextHandle++); }
        }

        public static int DBFree(IntPtr dbHandle)
        {
            lock (dbs) return dbs.Remove(dbHandle) ? zkfp.ZKFP_ERR_OK : zkfp.ZKFP_ERR_INVALID_HANDLE;
        }

        /// <summary>Code 1 gives the sensor's width, 2 its height, 3 its dpi, as four bytes.</summary>
        public static int GetParameters(IntPtr devHandle, int code, byte[] paramValue, ref int size)
        {
            Reader r;
            lock (readers) if (!readers.TryGetValue(devHandle, out r)) return zkfp.ZKFP_ERR_INVALID_HANDLE;
            if (code < 1 || code > 3 || size < 4) return zkfp.ZKFP_ERR_INVALID_PARAM;
            BitConverter.GetBytes(code == 1 ? Width : code == 2 ? Height : Dpi).CopyTo(paramValue, 0);
            size = 4;
            return zkfp.ZKFP_ERR_OK;
        }

        public static bool ByteArray2Int(byte[] buf, ref int value)
        {
            if (buf == null || buf.Length < 4) return false;
            value = BitConverter.ToInt32(buf, 0);
            return true;
        }

        /// <summary>
        /// Takes the next scan: its gray pixels go into imgBuffer and its template into template.
        /// With no new scan there is no finger, and ZKFP_ERR_CAPTURE is returned; so it is for a
        /// scan still being written, which is taken on a later call.
        /// </summary>
        public static int AcquireFingerprint(IntPtr devHandle, byte[] imgBuffer, byte[] template, ref int size)
        {
            Reader r;
            lock (readers) if (!readers.TryGetValue(devHandle, out r)) return zkfp.ZKFP_ERR_INVALID_HANDLE;
            string file = Directory.Exists(Folder) ? Scans().FirstOrDefault(f => string.CompareOrdinal(Path.GetFileName(f), r.Last) > 0) : null;
            if (file == null) return zkfp.ZKFP_ERR_CAPTURE;
            long[] sum = new long[Grid * Grid];
            int[] count = new int[Grid * Grid];
            using (Bitmap bmp = new Bitmap(Width, Height))
            {
                try
                {
                    using (Image scan = Image.FromFile(file))
                    using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(scan, 0, 0, Width, Height);
                }
                catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
                {
                    return zkfp.ZKFP_ERR_CAPTURE;
                }
                r.Last = Path.GetFileName(file);
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        byte gray = (byte)((c.R + c.G + c.B) / 3);
                        if (y * Width + x < imgBuffer.Length) imgBuffer[y * Width + x] = gray;
                        int cell = y * Grid / Height * Grid + x * Grid / Width;
                        sum[cell] += gray;
                        count[cell]++;
                    }
            }
            for (int i = 0; i < sum.Length; i++) template[i] = (byte)(sum[i] / count[i]);
            size = sum.Length;
            return zkfp.ZKFP_ERR_OK;
        }

        /// <summary>100 for equal templates, less by two for each gray level of mean difference.</summary>
        public static int DBMatch(IntPtr dbHandle, byte[] temp1, byte[] temp2)
        {
            double diff = 0;
            for (int i = 0; i < Grid * Grid; i++) diff += Math.Abs(temp1[i] - temp2[i]);
            return Math.Max(0, 100 - (int)Math.Round(2 * diff / (Grid * Grid)));
        }

        /// <summary>One template whose cells are the means of the three given.</summary>
        public static int DBMerge(IntPtr dbHandle, byte[] temp1, byte[] temp2, byte[] temp3, byte[] regTemp, ref int regTempLen)
        {
            for (int i = 0; i < Grid * Grid; i++) regTemp[i] = (byte)((temp1[i] + temp2[i] + temp3[i]) / 3);
            regTempLen = Grid * Grid;
            return zkfp.ZKFP_ERR_OK;
        }

        public static int DBAdd(IntPtr dbHandle, int fid, byte[] regTemplate)
        {
            lock (dbs)
            {
                if (!dbs.ContainsKey(dbHandle) || regTemplate.Length < Grid * Grid) return zkfp.ZKFP_ERR_INVALID_PARAM;
                dbs[dbHandle][fid] = regTemplate;
            }
            return zkfp.ZKFP_ERR_OK;
        }

        /// <summary>The stored id whose template scores best, if that score reaches MatchThreshold.</summary>
        public static int DBIdentify(IntPtr dbHandle, byte[] temp, ref int fid, ref int score)
        {
            KeyValuePair<int, byte[]>[] stored;
            lock (dbs) stored = dbs.ContainsKey(dbHandle) ? dbs[dbHandle].ToArray() : new KeyValuePair<int, byte[]>[0];
            int best = -1, bestScore = -1;
            foreach (KeyValuePair<int, byte[]> s in stored)
            {
                int sc = DBMatch(dbHandle, temp, s.Value);
                if (sc > bestScore) { best = s.Key; bestScore = sc; }
            }
            if (bestScore < MatchThreshold) return zkfp.ZKFP_ERR_NOT_MATCH;
            fid = best;
            score = bestScore;
            return zkfp.ZKFP_ERR_OK;
        }

        public static string BlobToBase64(byte[] blob, int len)
        {
            return Convert.ToBase64String(blob, 0, len);
        }
    }
}
