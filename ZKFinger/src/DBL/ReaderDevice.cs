/*
 * Drives a USB fingerprint reader: Start initialises the library and the template cache, reads the
 * image size and starts a background loop that polls the sensor, pausing 200 ms between polls.
 * Each capture is drawn in picFPImg on the UI thread. Enrollment keeps up to three matching scans
 * and merges them into FPTemplate; identification searches the cache filled by InitDB and reports
 * the ID found. Puses and Resume gate only the identification loop.
 */
using libzkfpcsharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZKFinger.Entity;

namespace ZKFinger.DBL
{
    /// <summary>
    /// Wraps one USB reader through libzkfpcsharp. IDENTIFY picks the background loop: enrollment
    /// (captureEnrollment) or identification (captureIdentification). Set picFPImg and lblMessage
    /// before Start. lblMessage.Tag passes the result to the form: 1 when enrollment is done, a user
    /// ID on a match, null for no match.
    /// </summary>
    public class ReaderDevice
    {
        private IntPtr DevHandler = IntPtr.Zero;
        private IntPtr DbHandler = IntPtr.Zero;
        private IntPtr DbHandler2 = IntPtr.Zero;
        /// <summary>
        /// Image size and resolution read from the device in Start; width times height sizes
        /// FPBuffer.
        /// </summary>
        private int mfpWidth = 0;
        private int mfpHeight = 0;
        private int mfpDpi = 0;
        /// <summary>
        /// Raw image of the last capture, one byte per pixel, turned into a bitmap for picFPImg.
        /// </summary>
        private byte[] FPBuffer;
        /// <summary>
        /// AcquireFingerprint writes the captured template length back into cbCapTmp by ref, so it
        /// is reset to the buffer's length before each acquire.
        /// </summary>
        byte[] CapTmp = new byte[2048];
        int cbCapTmp = 2048;
        /// <summary>
        /// Set by Disconnect and cleared by Start; both capture loops exit when they next test it.
        /// </summary>
        bool isStopped = false;
        string tmpMsg = "";
        /// <summary>
        /// Read only by the identification loop; while false that loop just sleeps.
        /// </summary>
        bool CanCapture = true;
        public int Score { get; set; }
        List<FingerTemplate> Templst = new List<FingerTemplate>();
        public string FPTemplate { get; set; }
        public PictureBox picFPImg { get; set; }
        public ToolStripStatusLabel lblMessage { get; set; }
        /// <summary>
        /// Nothing in this class increases COUNTER, so each capture writes finger[0].
        /// </summary>
        int COUNTER = 0;

        public bool IDENTIFY { get; set; }
        string[] finger = new string[3];
        public void Puses()
        {
            CanCapture = false;
        }

        public void Resume()
        {
            CanCapture = true;
        }

        /// <summary>
        /// DBInit must run here because InitDB and all matching use DbHandler. Device index 0 is
        /// opened. Parameter 1 fills the width, 2 the height, and 3 the dpi.
        /// </summary>
        public void Start()
        {
            if (zkfp2.Init() == zkfp.ZKFP_ERR_OK)
            {
                DbHandler = zkfp2.DBInit();
                lblMessage.Text = "متصل بالقار يء";
                zkfp2.GetDeviceCount();
                DevHandler = zkfp2.OpenDevice(0);
                // size is passed by ref and may be changed by each call, so it is set back to 4
                // before every GetParameters.
                int size = 4;
                byte[] value = new byte[4];
                zkfp2.GetParameters(DevHandler, 1, value, ref size);
                zkfp2.ByteArray2Int(value, ref mfpWidth);
                size = 4;

                zkfp2.GetParameters(DevHandler, 2, value, ref size);
                zkfp2.ByteArray2Int(value, ref mfpHeight);

                // For example, a 300 by 400 sensor gives a 120000-byte buffer.
                FPBuffer = new byte[mfpHeight * mfpWidth];

                size = 4;

                zkfp2.GetParameters(DevHandler, 3, value, ref size);
                zkfp2.ByteArray2Int(value, ref mfpDpi);

                Thread captureThread;
                // IDENTIFY must be set before Start; changing it later has no effect on the
                // running loop.
                if (!IDENTIFY)
                    captureThread = new Thread(captureEnrollment);
                else
                    captureThread = new Thread(captureIdentification);

                captureThread.IsBackground = true;
                // Cleared before the thread starts so a reader started again after Disconnect does
                // not exit at once.
                isStopped = false;
                captureThread.Start();


            }
            else
                lblMessage.Text = "غير متصل";
        }

        private void captureEnrollment()
        {
            while (!isStopped)
            {

                cbCapTmp = CapTmp.Length;
                int ret = zkfp2.AcquireFingerprint(DevHandler, FPBuffer, CapTmp, ref cbCapTmp);
                if (ret == zkfp.ZKFP_ERR_OK)
                {
                    // The template is copied to an array of its exact length, since CapTmp keeps
                    // its full 2048 bytes.
                    byte[] tmp = new byte[cbCapTmp];
                    Array.Copy(CapTmp, tmp, cbCapTmp);

                    // Each new scan is matched only against the last scan kept, and the first scan
                    // is always kept. A score above 70 keeps it: 85 adds it, while 60 drops it and
                    // shows the no-match message.
                    if (Templst.Count > 0)
                    {
                        Score = zkfp2.DBMatch(DbHandler, tmp, Templst[Templst.Count - 1].Template);
                        if (Score > 70)
                        {
                            Templst.Add(new FingerTemplate { Template = tmp, TempLen = cbCapTmp });
                            tmpMsg = string.Format("بصمة مطابقة بنسبة {0}" , Score );
                        }
                        else
                            tmpMsg = "بصمة غير مطابقة";
                    }
                    else
                        Templst.Add(new FingerTemplate { Template = tmp, TempLen = cbCapTmp });

                    // Invoke runs the delegate on the UI thread and waits, so form controls are
                    // touched only there while the loop is blocked.
                    picFPImg.Invoke(
                    new MethodInvoker(
                     delegate ()
                     {
                         MemoryStream Image = new MemoryStream();
                         finger[COUNTER] = zkfp2.BlobToBase64(CapTmp, cbCapTmp);
                         BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref Image);
                         Bitmap bmp = new Bitmap(Image);
                         // The old bitmap is disposed before it is replaced so its memory is
                         // released.
                         if (picFPImg.Image != null) picFPImg.Image.Dispose();
                         picFPImg.Image = bmp;
                         lblMessage.Text = tmpMsg;
                         // Only the scan that brings the list to exactly three sets Tag to 1; a
                         // later matching scan makes four and sets Tag back to empty.
                         if (Templst.Count == 3)
                         {
                             CreateTemplate();
                             lblMessage.Tag = 1;
                             lblMessage.Text = "تم تسجيل البصمة بنجاح";
                         }
                         else
                             lblMessage.Tag = "";
                     })
                    );
                }
                Thread.Sleep(200);
            }
        }

        private void captureIdentification()
        {
            while (!isStopped)
            {
                if (CanCapture)
                {
                    cbCapTmp = CapTmp.Length;
                    int ret = zkfp2.AcquireFingerprint(DevHandler, FPBuffer, CapTmp, ref cbCapTmp);
                    if (ret == zkfp.ZKFP_ERR_OK)
                    {
                        byte[] tmp = new byte[cbCapTmp];
                        Array.Copy(CapTmp, tmp, cbCapTmp);


                        #region Identification

                        // These are locals; the Score property is set only by enrollment.
                        int UserID = 0, Score = 0;
                   
                        // DBIdentify searches the templates added by InitDB and fills the ID and
                        // score; below, any UserID of 0 or less is treated as no match.
                        zkfp2.DBIdentify(DbHandler, tmp, ref UserID, ref Score);

                        tmpMsg = $"User ID : {UserID} , Score : {Score}";
                        #region ShowImage
                        picFPImg.Invoke(
                        new MethodInvoker(
                         delegate ()
                         {
                             if (UserID > 0)
                             {
                                 lblMessage.Tag = UserID;
                             }
                             else
                                 lblMessage.Tag = null;
                             MemoryStream Image = new MemoryStream();
                             finger[COUNTER] = zkfp2.BlobToBase64(CapTmp, cbCapTmp);
                             BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref Image);
                             Bitmap bmp = new Bitmap(Image);
                             if (picFPImg.Image != null) picFPImg.Image.Dispose();
                             picFPImg.Image = bmp;
                             lblMessage.Text = tmpMsg;
                         })
                        #endregion
                        );

                        #endregion
                    }
                }
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Returns the DBMatch score of two templates through the cache handle, the same call
        /// enrollment compares against 70.
        /// </summary>
        private int Compare(byte[] Template1, byte[] Template2)
        {
            return zkfp2.DBMatch(DbHandler, Template1, Template2);
        }

        /// <summary>
        /// Waits 300 ms, longer than the loops' 200 ms pause, so the loop can see the stop flag
        /// before the device is closed. The template cache made in Start is freed, and kept scans
        /// are then cleared.
        /// </summary>
        public void Disconnect()
        {
            isStopped = true;
            Thread.Sleep(300);
            zkfp2.CloseDevice(DevHandler);
            zkfp2.DBFree(DbHandler);
            zkfp2.Terminate();
            FClear();
        }

        public void CreateTemplate()
        {
            // Merging needs exactly three scans; with any other count FPTemplate is left as it
            // was.
            if (Templst.Count == 3)
            {
                byte[] Template = new byte[2024];
                int tmplength = 0;
                // DBMerge fills Template and writes its length into tmplength, and only that many
                // bytes are encoded to Base64.
                zkfp2.DBMerge(DbHandler, Templst[0].Template, Templst[1].Template, Templst[2].Template, Template, ref tmplength);
                FPTemplate = zkfp2.BlobToBase64(Template, tmplength);
            }
        }

        private void FClear()
        {
            // Resets enrollment so the next Start begins with an empty scan list.
            COUNTER = 0;
            Templst = new List<FingerTemplate>();
            if(picFPImg != null)
                picFPImg.Image = null;
        }

        /// <summary>
        /// Call after Start, since DbHandler is created there. Each template is decoded from Base64
        /// and added under its UserID as an integer ID, so a non-numeric UserID or bad Base64
        /// throws FormatException and stops the loop partway.
        /// </summary>
        public void InitDB( List<UserFP> lst)
        {
            foreach (UserFP fp in lst)
            {
                byte[] bytes = System.Convert.FromBase64String(fp.TmpData.Trim());

                if (bytes != null)
                    zkfp2.DBAdd(DbHandler, int.Parse(fp.UserID), bytes);
            }
        }



    }
    
}
