/*
 * Drives ReaderDevice with 64×64 PNG scans drawn into a fresh folder that ZKFP_SCANS names. Each
 * test then pumps the form's messages until the reader reports on the picture box and status
 * label. Enrolment is over when lblMessage.Tag becomes the int 1, and its template is read from
 * FPTemplate. Identification shows a label text starting with "User ID", with Tag holding the
 * matched user ID as an int, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZKFinger.DBL;
using ZKFinger.Entity;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The reader on a form as a caller gives it one, started on an empty folder, with scans that
    /// the tests then draw, as fingers are put on it: stripes across, stripes down, or squares,
    /// each with its own noise.
    /// </summary>
    public class ReaderDeviceTests : IDisposable
    {
        Form form = new Form();
        PictureBox pic = new PictureBox { Width = 64, Height = 64 };
        ToolStripStatusLabel lbl = new ToolStripStatusLabel();
        string scans;
        int scanNo;

        public ReaderDeviceTests()
        {
            StatusStrip strip = new StatusStrip();
            strip.Items.Add(lbl);
            form.Controls.Add(pic);
            form.Controls.Add(strip);
            // The form is shown so that the picture box and label exist on screen before a reader
            // is given them. xUnit builds a new instance for each test, and Dispose closes it
            // again.
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
        }

        void NewScans()
        {
            scans = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Each call points ZKFP_SCANS at a new empty folder, so a reader started afterwards
            // finds no scans from earlier runs.
            Environment.SetEnvironmentVariable("ZKFP_SCANS", scans);
        }

        void Scan(Func<int, int, bool> dark)
        {
            // Seeding with the scan number gives every scan different but repeatable noise.
            Random noise = new Random(scanNo);
            using (Bitmap bmp = new Bitmap(64, 64))
            {
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // Next(-12, 13) adds -12 to 12, so dark pixels fall in 18..42 and light
                        // ones in 208..232.
                        int gray = (dark(x, y) ? 30 : 220) + noise.Next(-12, 13);
                        bmp.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                    }
                string drawn = Path.GetTempFileName();
                bmp.Save(drawn, System.Drawing.Imaging.ImageFormat.Png);
                // The image is written under a temporary name first and moved in afterwards. A
                // file named like scan003.png therefore appears in the folder only once it is
                // complete.
                File.Move(drawn, Path.Combine(scans, string.Format("scan{0:000}.png", scanNo++)));
            }
        }

        /// <summary>
        /// Across darks rows 0–7, 16–23 and so on, making 8-pixel stripes; Down does the same for
        /// columns; Squares is a 16-pixel checkerboard.
        /// </summary>
        static bool Across(int x, int y) { return y / 8 % 2 == 0; }
        static bool Down(int x, int y) { return x / 8 % 2 == 0; }
        static bool Squares(int x, int y) { return (x / 16 + y / 16) % 2 == 0; }

        void WaitFor(Func<bool> done)
        {
            // Polls up to 500 times at 20 ms, about ten seconds. DoEvents lets the form's events
            // run on the test thread in between.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        string Enrol(params Func<int, int, bool>[] fingers)
        {
            NewScans();
            ReaderDevice reader = new ReaderDevice { picFPImg = pic, lblMessage = lbl, IDENTIFY = false };
            // Tag is cleared before Start, so the wait sees this enrolment's 1 and not one left
            // from an earlier enrolment.
            lbl.Tag = null;
            reader.Start();
            foreach (Func<int, int, bool> f in fingers) Scan(f);
            WaitFor(() => 1.Equals(lbl.Tag));
            // The reader is expected to show the scan 300 pixels wide, whatever the 64-pixel
            // source.
            Assert.Equal(300, pic.Image.Width);
            string template = reader.FPTemplate;
            reader.Disconnect();
            return template;
        }

        [Fact]
        public void enrolment_keeps_three_matching_scans_and_leaves_out_another_finger()
        {
            // Down differs from the three Across scans, and enrolment must still finish with the
            // Across ones. After Disconnect the picture box is expected to be empty.
            string template = Enrol(Across, Down, Across, Across);
            Assert.NotEmpty(Convert.FromBase64String(template));
            Assert.Null(pic.Image);
        }

        [Fact]
        public void identification_finds_the_user_of_a_stored_finger()
        {
            List<UserFP> stored = new List<UserFP>
            {
                new UserFP { UserID = "7", TmpData = Enrol(Across, Across, Across) },
                new UserFP { UserID = "9", TmpData = Enrol(Down, Down, Down) }
            };
            NewScans();
            ReaderDevice reader = new ReaderDevice { picFPImg = pic, lblMessage = lbl, IDENTIFY = true };
            reader.Start();
            reader.InitDB(stored);
            foreach (Func<int, int, bool> finger in new Func<int, int, bool>[] { Down, Squares, Across })
            {
                // Clearing the text makes the wait see only the answer to this scan.
                lbl.Text = "";
                Scan(finger);
                WaitFor(() => lbl.Text.StartsWith("User ID"));
                // The (object) cast makes the conditional's type object, so null can be its third
                // branch. Squares, matching neither stored finger, must give a null Tag.
                Assert.Equal(finger == Across ? 7 : finger == Down ? (object)9 : null, lbl.Tag);
            }
            reader.Disconnect();
        }
    }
}
