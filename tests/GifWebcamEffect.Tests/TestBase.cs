/*
 * Gives the test classes a running app with an in-process HTTP server and isolated storage that is
 * cleared for every test. The static constructor picks a free loopback port, starts PortalServer
 * on it with the www and uploads folders under Folder, and routes HttpClient traffic there through
 * the default proxy. Each instance captures console output, resets the camera variable and portal
 * page, and clears storage. Tests then call Camera, Start and TakeSnapshots in that order, drive
 * controls through Find, Click and Pump, and read results from Output, Stored and the PNG and
 * colour helpers. Because console, environment, storage and the app's static state are shared,
 * test parallelization is turned off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using GifWebcamEffect;
using Silverlight;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GifWebcamEffect.Tests
{
    // Starts the app as the Host does, with the server stand-in in this process as the HTTP proxy.
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// One temporary folder serves the whole run; it holds www for portal pages, uploads for
        /// the server, and the saved GIFs.
        /// </summary>
        protected static readonly string Folder = Directory.CreateTempSubdirectory("gifwebcam-tests").FullName;
        private static readonly int _port;
        /// <summary>
        /// Each test gets its own writer, so Output holds only that test's console lines.
        /// </summary>
        private StringWriter _output = new StringWriter();

        /// <summary>
        /// Binding port 0 lets the OS pick a free port, which is released again at once so the
        /// server can bind it.
        /// </summary>
        static TestBase()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Directory.CreateDirectory(Path.Combine(Folder, "www"));
            new Server.PortalServer(_port, Path.Combine(Folder, "www"), Path.Combine(Folder, "uploads")).Start();
            // Sends every HttpClient request, including those to the named portal and gallery
            // hosts, to the local server.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + _port);
        }

        protected TestBase()
        {
            // Synchronized, since the app can write to the console from other threads while the
            // test reads it.
            Console.SetOut(TextWriter.Synchronized(_output));
            // Clears any camera folder left by an earlier test, so each test must call Camera
            // before Start.
            Environment.SetEnvironmentVariable("WEBCAM_FRAMES", null);
            // The default portal page carries the ALROLOR1 keyword, which the save tests need for
            // Save to open its dialog.
            PortalPage("<title>Portal ALROLOR1</title>");
            // Storage is cleared both here and in Dispose, so no test sees an earlier test's user
            // or login state.
            ClearStorage();
        }

        public void Dispose()
        {
            ClearStorage();
        }

        protected App App
        {
            get { return (App)Application.Current; }
        }

        protected MainPage Page
        {
            get { return (MainPage)App.RootVisual; }
        }

        protected string Output
        {
            get { return _output.ToString(); }
        }

        /// <summary>
        /// Starting a new App replaces Application.Current; the single RunOnce lets the page load
        /// before the test finds controls on it.
        /// </summary>
        protected MainPage Start()
        {
            Plugin.Start(new App());
            Plugin.RunOnce();
            return Page;
        }

        protected static T Find<T>(string name)
        {
            return (T)Plugin.Find(name);
        }

        protected static void Click(string name)
        {
            Assert.True(Plugin.Click(Plugin.Find(name)), name + " is disabled");
        }

        /// <summary>
        /// The condition is checked before each pump, so one that is already true returns without
        /// running the loop.
        /// </summary>
        protected static void Pump(Func<bool> until)
        {
            Stopwatch watch = Stopwatch.StartNew();
            bool done;
            // Polls every 5 ms for up to 15 seconds, then fails the test with "timed out".
            while (!(done = until()) && watch.Elapsed.TotalSeconds < 15)
            {
                Plugin.RunOnce();
                Thread.Sleep(5);
            }
            Assert.True(done, "timed out");
        }

        protected static void PortalPage(string html)
        {
            File.WriteAllText(Path.Combine(Folder, "www", "myoindex.php"), html);
        }

        protected static string Get(string pathAndQuery)
        {
            return new HttpClient().GetStringAsync("http://www.socialgalleries.example/social-galleries/index.php/" + pathAndQuery).Result;
        }

        /// <summary>
        /// OpenOrCreate makes a missing file read as "" and leaves an empty file behind, which the
        /// tests rely on when they expect "" for an unset value.
        /// </summary>
        protected static string Stored(string file)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(iso.OpenFile(file, FileMode.OpenOrCreate)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// CreateFile replaces any existing content of the file.
        /// </summary>
        protected static void Store(string file, string content)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(iso.CreateFile(file)))
                writer.Write(content);
        }

        /// <summary>
        /// Deletes only the files at the store's root.
        /// </summary>
        private static void ClearStorage()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in iso.GetFileNames())
                    iso.DeleteFile(file);
            }
        }

        // The webcam stand-in's folder, one flat-coloured PNG per colour.
        protected static void Camera(params uint[] colors)
        {
            // A new folder on each call, so frames from an earlier test cannot mix in; files are
            // named frame0.png, frame1.png and so on.
            string folder = Directory.CreateTempSubdirectory("camera").FullName;
            for (int i = 0; i < colors.Length; i++)
                File.WriteAllBytes(Path.Combine(folder, "frame" + i + ".png"), Png(64, 48, colors[i]));
            Environment.SetEnvironmentVariable("WEBCAM_FRAMES", folder);
        }

        /// <summary>
        /// btnInit is clicked once to start the camera, then btnSnapShot count times.
        /// </summary>
        protected void TakeSnapshots(int count)
        {
            Click("btnInit");
            for (int i = 0; i < count; i++)
                Click("btnSnapShot");
        }

        // Colour of a premultiplied opaque pixel as 0xRRGGBB.
        protected static uint Rgb(int argb)
        {
            // Masks off the alpha byte: 0xFF336699 becomes 0x336699.
            return (uint)argb & 0xFFFFFF;
        }

        /// <summary>
        /// Pixels are stored row by row, PixelWidth per row.
        /// </summary>
        protected static uint ColorAt(WriteableBitmap bitmap, int x, int y)
        {
            return Rgb(bitmap.Pixels[y * bitmap.PixelWidth + x]);
        }

        // Each channel within the GIF's palette step of the expected colour.
        protected static void AssertNear(uint expected, uint actual)
        {
            // Checks the blue, green and red bytes in turn, allowing a difference of up to 25
            // each: 0xFF0000 against 0xE60A00 passes with differences of 25, 10 and 0.
            for (int shift = 0; shift < 24; shift += 8)
                Assert.True(Math.Abs((int)(expected >> shift & 255) - (int)(actual >> shift & 255)) <= 25, expected.ToString("X6") + " vs " + actual.ToString("X6"));
        }

        /// <summary>
        /// Builds an uncompressed-filter, 8-bit RGB PNG filled with one colour.
        /// </summary>
        private static byte[] Png(int width, int height, uint rgb)
        {
            MemoryStream raw = new MemoryStream();
            // leaveOpen keeps raw usable after the zlib stream is disposed, and the dispose must
            // come first so the compressed data is complete before ToArray.
            using (ZLibStream zlib = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < height; y++)
                {
                    // Every scanline starts with filter type 0, followed by width × 3 colour
                    // bytes.
                    zlib.WriteByte(0);
                    for (int x = 0; x < width; x++)
                        zlib.Write(new[] { (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb }, 0, 3);
                }
            }
            MemoryStream png = new MemoryStream();
            // The fixed PNG signature that every PNG file begins with.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            // After width and height: bit depth 8, colour type 2 (truecolour RGB), then default
            // compression, default filter and no interlacing.
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Writes a chunk as its length, its type and data, then a CRC-32 over the type and data
        /// only.
        /// </summary>
        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = type.Select(c => (byte)c).Concat(data).ToArray();
            // A bitwise CRC-32 using the reflected polynomial 0xEDB88320, started from all ones.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ crc >> 1 : crc >> 1;
            }
            // The length counts the data alone: 0 for IEND, 13 for IHDR.
            png.Write(BigEndian(data.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            // The final inversion completes the CRC-32.
            png.Write(BigEndian((int)~crc), 0, 4);
        }

        /// <summary>
        /// Most significant byte first, as PNG requires: 64 becomes 00 00 00 40.
        /// </summary>
        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
