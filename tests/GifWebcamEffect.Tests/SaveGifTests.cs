/*
 * Drives the app through snapshot, effect choice and Save, then decodes the written GIF frame by
 * frame with StbImageSharp to check its size, looping, frame delays, background, transparency,
 * watermark and the upload that follows. Most tests start from TestBase's cleared storage and
 * default portal page, give the camera a single flat red frame, start the app and take one
 * snapshot before acting. Save queues a fresh path for the save dialog and clicks btnSave until
 * the dialog has run. Frames turns that file into Frame records, whose Rgb and Alpha index the
 * RGBA bytes. The last test encodes a bitmap directly and compares it pixel by pixel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NGif;
using Silverlight;
using StbImageSharp;
using Xunit;

namespace GifWebcamEffect.Tests
{
    // Save and upload, with the GIF's background and speed: the saved file read back with StbImageSharp.
    public class SaveGifTests : TestBase
    {
        /// <summary>
        /// The camera colour, so the snapshot area in the saved frames can be told apart from the
        /// effect background.
        /// </summary>
        private const uint Red = 0xFF0000;

        [Fact]
        public void SaveWritesALoopingGifOfTheTurningCubeOverTheChosenEffect()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Click("image7");
            Find<TextBox>("textWidth").Text = "200";
            // Typing only the width lets the app derive the height: 200 wide gives the 150
            // asserted below, the 4:3 shape of the 640×480 largest size.
            string path = Save();

            Assert.Equal("150", Find<TextBox>("textHeight").Text);
            // A NETSCAPE2.0 application extension whose sub-block holds id 1 and a loop count of 0
            // makes the GIF repeat forever.
            Assert.Contains("NETSCAPE2.0\u0003\u0001\0\0", Encoding.Latin1.GetString(File.ReadAllBytes(path)));
            List<Frame> frames = Frames(path);
            Assert.Equal(45, frames.Count);
            // Four bytes per pixel, since Frames decodes to RGBA: 200 × 150 × 4 = 120000 bytes per
            // frame.
            Assert.All(frames, f => Assert.Equal(200 * 150 * 4, f.Data.Length));
            FromResourceGetBitmap resources = new FromResourceGetBitmap();
            // The background cycles through the effect's three images: frames 0, 1, 2 and 3 use
            // bg7[1], bg7[2], bg7[3] and bg7[1] again.
            for (int i = 0; i < 4; i++)
                AssertNear(ColorAt(resources.getResourceBitmap("BgEffect/bg7[" + (i % 3 + 1) + "].jpg"), 0, 0), frames[i].Rgb(0, 0));
            // The frame centre lies in the snapshot, so it shows the camera's red.
            AssertNear(Red, frames[0].Rgb(100, 75));
            // The bottom-right corner carries the logo watermark when no user is signed in.
            AssertNear(ColorAt(App.App_Logobitmap, 0, 0), frames[0].Rgb(199, 149));
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("0")]
        public void SaveWithoutAUsableWidthUsesTheLargest(string width)
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Find<TextBox>("textWidth").Text = width;
            // An empty height leaves the app nothing to derive the size from either.
            Find<TextBox>("textHeight").Text = "";
            List<Frame> frames = Frames(Save());

            // The unusable width is replaced by 640, the largest size, and the frame decodes at
            // 640 × 480 × 4 bytes.
            Assert.Equal("640", Find<TextBox>("textWidth").Text);
            Assert.Equal(640 * 480 * 4, frames[0].Data.Length);
        }

        [Theory]
        [InlineData(0, 500)]
        [InlineData(1, 200)]
        [InlineData(2, 70)]
        public void SpeedSetsTheDelayOfEveryFrame(int speed, int delay)
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            // The combo index maps to the delay: 0 gives 500 ms, 1 gives 200 ms and 2 gives 70 ms.
            Find<ComboBox>("cboGifFrameRate").SelectedIndex = speed;
            Find<TextBox>("textWidth").Text = "40";

            Assert.All(Frames(Save()), f => Assert.Equal(delay, f.Delay));
        }

        [Fact]
        public void NoFrameLeavesTheBackgroundTransparent()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Click("chkIsNoFrame");
            Find<TextBox>("textWidth").Text = "200";
            List<Frame> frames = Frames(Save());

            // With chkIsNoFrame ticked, the corner outside the snapshot has alpha 0 while the
            // snapshot centre stays fully opaque.
            Assert.Equal(0, frames[0].Alpha(0, 0));
            Assert.Equal(255, frames[0].Alpha(100, 75));
        }

        [Fact]
        public void SignedUpUsersGetNoWatermark()
        {
            // A stored login state of True makes the app leave out the watermark.
            Store("LoginState.txt", "True");
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Find<TextBox>("textWidth").Text = "200";
            List<Frame> frames = Frames(Save());

            // No effect was clicked, so the corner shows bg1[1] where the watermark would
            // otherwise be.
            AssertNear(ColorAt(new FromResourceGetBitmap().getResourceBitmap("BgEffect/bg1[1].jpg"), 0, 0), frames[0].Rgb(199, 149));
        }

        [Theory]
        [InlineData("<title>Portal</title>")]
        [InlineData(null)]
        public void SaveDoesNothingWithoutThePortalKeyword(string page)
        {
            // Covers both a portal page without the keyword and no portal page at all.
            if (page == null)
                File.Delete(Path.Combine(Folder, "www", "myoindex.php"));
            else
                PortalPage(page);
            Camera(Red);
            Start();
            TakeSnapshots(1);
            // Waits until the app has fetched the portal page, so the keyword check has happened
            // before Save is clicked.
            Pump(() => Output.Contains("myoindex.php -> "));
            Settle();
            // Settle gives a save dialog time to appear; Click still asserts that btnSave is
            // enabled.
            Click("btnSave");

            Assert.DoesNotContain("save dialog", Output);
        }

        [Fact]
        public void CancelledSaveWritesAndUploadsNothing()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Click("chkIsUpLoad");
            // An empty answer to the save dialog counts as cancelling.
            Plugin.Input.Add("");
            Pump(() => Plugin.Click(Plugin.Find("btnSave")) && Output.Contains("save dialog"));

            // No window is opened, so no upload is started.
            Assert.Empty(Plugin.Windows);
        }

        [Fact]
        public void UploadSendsTheGifToTheGalleryAndOpensItsLink()
        {
            // The process id makes the user folder under uploads unique to this run.
            string user = "uploader" + Environment.ProcessId;
            Store("Data.txt", "UserName:" + user + ";");
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Click("chkIsUpLoad");
            Find<TextBox>("textWidth").Text = "900";
            string path = Save();

            // A width of 900 is above the largest size and is brought down to 640.
            Assert.Equal("640", Find<TextBox>("textWidth").Text);
            // button1 becomes enabled only after the upload finishes, so the asserts below see its
            // final progress.
            Pump(() => Find<Button>("button1").IsEnabled);
            ProgressBar progress = Find<ProgressBar>("progressBar1");
            // The progress bar counts bytes, ending at the file's length, which is also its
            // maximum.
            Assert.Equal(new FileInfo(path).Length, progress.Value);
            Assert.Equal(progress.Maximum, progress.Value);
            string gallery = "http://www.socialgalleries.example/social-galleries/index.php/" + user;
            Assert.Equal(gallery, Find<TextBox>("textBox1").Text);
            string uploaded = Directory.GetFiles(Path.Combine(Folder, "uploads", user)).Single();
            // The uploaded file is named with digits followed by three letters from a to k, and
            // its bytes equal the saved file's.
            Assert.Matches(@"^\d+[a-k]{3}\.gif$", Path.GetFileName(uploaded));
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(uploaded));
            // The gallery page served for the user lists the new file.
            Assert.Contains(Path.GetFileName(uploaded), Get(user));

            // button1 opens the gallery in a new browser target and closes the upload window.
            Click("button1");
            Assert.Contains("navigate: " + gallery + " _blank", Output);
            Assert.Empty(Plugin.Windows);
        }

        [Fact]
        public void RefusedUploadShowsNoGalleryLink()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            Click("chkIsUpLoad");
            Find<TextBox>("textWidth").Text = "40";
            Save();

            // With no stored user name, the upload request has an empty user segment and the
            // server refuses it.
            Pump(() => Output.Contains("uploader//?filename="));
            Settle();
            // Settle first lets a late reply arrive, so the disabled button and empty link are the
            // final state.
            Assert.False(Find<Button>("button1").IsEnabled);
            Assert.Equal("", Find<TextBox>("textBox1").Text);
        }

        [Fact]
        public void EncoderLzwOutputReadsBackExactly()
        {
            // A fixed seed keeps the pixel data the same on every run.
            Random random = new Random(7);
            WriteableBitmap frame = new WriteableBitmap(150, 100);
            // Each channel is one of six levels, multiples of 51 from 0 to 255, so there are 6³ =
            // 216 colours, which fit a 256-entry palette and let the round trip be exact; * binds
            // tighter than << and | binds loosest.
            for (int i = 0; i < frame.Pixels.Length; i++)
                frame.Pixels[i] = unchecked((int)0xFF000000) | random.Next(6) * 51 << 16 | random.Next(6) * 51 << 8 | random.Next(6) * 51;
            MemoryStream gif = new MemoryStream();
            AnimatedGifEncoder encoder = new AnimatedGifEncoder(null);
            encoder.Start(gif);
            encoder.SetSize(150, 100);
            encoder.AddFrame(frame);
            encoder.Finish();

            // Rewinds the stream so that StbImageSharp reads it from the GIF header.
            gif.Position = 0;
            ImageResult decoded = ImageResult.FromStream(gif, ColorComponents.RedGreenBlueAlpha);
            // Compares RGB only: decoded bytes i*4 to i*4+2 against the low 24 bits of the source
            // pixel.
            for (int i = 0; i < frame.Pixels.Length; i++)
                Assert.Equal(Rgb(frame.Pixels[i]), (uint)(decoded.Data[i * 4] << 16 | decoded.Data[i * 4 + 1] << 8 | decoded.Data[i * 4 + 2]));
        }

        /// <summary>
        /// Returns the path even though the file is checked only by the caller, which reads it
        /// straight after the Pump.
        /// </summary>
        private string Save()
        {
            string path = Path.Combine(Folder, Guid.NewGuid() + ".gif");
            Plugin.Input.Add(path);
            // The click is retried on each pass until it succeeds and the save dialog has logged
            // its line, so a button that is not yet enabled only delays the loop.
            Pump(() => Plugin.Click(Plugin.Find("btnSave")) && Output.Contains("save dialog"));
            return path;
        }

        // Runs the UI loop for a while, for a step that should not come.
        private static void Settle()
        {
            // 40 passes of about 10 ms each give roughly 400 ms of pumping, with no condition to
            // end it early.
            for (int i = 0; i < 40; i++)
            {
                Plugin.RunOnce();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Decodes every frame of the file as RGBA, keeping each frame's pixels, width and delay in
        /// milliseconds.
        /// </summary>
        private static List<Frame> Frames(string path)
        {
            List<Frame> frames = new List<Frame>();
            using (FileStream stream = File.OpenRead(path))
            {
                // Cloning gives each Frame its own array, so later enumeration cannot change
                // frames already stored.
                foreach (AnimatedFrameResult frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                    frames.Add(new Frame { Data = (byte[])frame.Data.Clone(), Width = frame.Width, Delay = frame.DelayInMs });
            }
            return frames;
        }

        /// <summary>
        /// The rows are Width × 4 bytes, in R, G, B, A order.
        /// </summary>
        private class Frame
        {
            public byte[] Data;
            public int Width;
            public int Delay;

            /// <summary>
            /// Packs a pixel as 0xRRGGBB, the same form Rgb and ColorAt in TestBase return, so it
            /// can be given to AssertNear.
            /// </summary>
            public uint Rgb(int x, int y)
            {
                // For (100, 75) in a 200-wide frame this gives (75 × 200 + 100) × 4 = 60400.
                int i = (y * Width + x) * 4;
                return (uint)(Data[i] << 16 | Data[i + 1] << 8 | Data[i + 2]);
            }

            /// <summary>
            /// Byte 3 of the pixel is its alpha: 0 is fully transparent and 255 is opaque.
            /// </summary>
            public int Alpha(int x, int y)
            {
                return Data[(y * Width + x) * 4 + 3];
            }
        }
    }
}
