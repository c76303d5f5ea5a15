using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Silverlight;
using Xunit;

namespace GifWebcamEffect.Tests
{
    // Start, camera, snapshots, preview, delete and the background choice.
    public class PageTests : TestBase
    {
        /// <summary>
        /// Colours are 24-bit RGB with no alpha, the form in which ColorAt results are compared, so
        /// 0xFF0000 is pure red.
        /// </summary>
        private const uint Red = 0xFF0000;
        private const uint Green = 0x00FF00;
        private const uint Blue = 0x0000FF;
        private const uint Yellow = 0xFFFF00;

        [Fact]
        public void StartShowsTheListsTheCyclingThumbnailsAndTheWatermark()
        {
            Start();

            ComboBox speed = Find<ComboBox>("cboGifFrameRate");
            Assert.Equal(new object[] { "Slow", "Normal", "Fast" }, speed.Items);
            // Index 1 is Normal, the middle speed.
            Assert.Equal(1, speed.SelectedIndex);
            ComboBox rotation = Find<ComboBox>("cboSenseofRotetion");
            Assert.Equal(3, rotation.Items.Count);
            Assert.Equal(2, rotation.SelectedIndex);
            // The thumbnails are image1 to image36, and each must already have a picture right
            // after start.
            for (int i = 1; i <= 36; i++)
                Assert.NotNull(Find<Image>("image" + i).Source);
            FromResourceGetBitmap resources = new FromResourceGetBitmap();
            // Only the top-left pixel is compared. Before the loop runs, image1 shows the first
            // frame of bg1, which is bg1[1].jpg.
            Assert.Equal(ColorAt(resources.getResourceBitmap("BgEffect/bg1[1].jpg"), 0, 0), ColorAt((WriteableBitmap)Find<Image>("image1").Source, 0, 0));
            // Ten turns of the UI loop are enough for image1 to move on to bg1[2].jpg; the test
            // does not fix the turn on which it changes.
            for (int i = 0; i < 10; i++)
                Plugin.RunOnce();
            Assert.Equal(ColorAt(resources.getResourceBitmap("BgEffect/bg1[2].jpg"), 0, 0), ColorAt((WriteableBitmap)Find<Image>("image1").Source, 0, 0));
            Assert.Equal(100, App.App_Logobitmap.PixelWidth);
            // The stub's HtmlWindow.Navigate prints "navigate: " followed by the address, so this
            // checks that start opened that page.
            Assert.Contains("navigate: http://www.portal.example/myoindex2.php?pcode=gifwebcameffect", Output);
        }

        [Fact]
        public void StartCameraShowsTheFirstDeviceAndEnablesSnapshot()
        {
            Camera(Red);
            Start();
            Click("btnInit");

            Assert.True(Find<Button>("btnSnapShot").IsEnabled);
            // A VideoBrush fill means the camera picture is shown in rectVideo.
            Assert.IsType<VideoBrush>(Find<Rectangle>("rectVideo").Fill);
        }

        [Fact]
        public void StartCameraWithoutDeviceDoesNothing()
        {
            Start();
            Click("btnInit");

            // With no Camera call there is no device, so snapshots stay disabled and the rectangle
            // keeps no fill.
            Assert.False(Find<Button>("btnSnapShot").IsEnabled);
            Assert.Null(Find<Rectangle>("rectVideo").Fill);
        }

        [Fact]
        public void SnapshotAddsTheCameraPictureAtTheSaveSizeToEveryFace()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);

            // The shutter sound is seen only through the line that the stub's
            // SoundEffectInstance.Play prints.
            Assert.Contains("sound played", Output);
            Assert.Single(Find<ListBox>("listSnapShotBitmap").Items);
            WriteableBitmap snapshot = (WriteableBitmap)Find<Image>("image101").Source;
            Assert.Equal(320, snapshot.PixelWidth);
            Assert.Equal(240, snapshot.PixelHeight);
            // Reading pixel (319, 239), the bottom-right corner, checks that the camera picture
            // fills the whole 320 by 240 save size.
            Assert.Equal(Red, ColorAt(snapshot, 319, 239));
            // A single snapshot is repeated on all six faces.
            Assert.Equal(new uint[] { Red, Red, Red, Red, Red, Red }, Faces());
            Assert.True(Find<Button>("btnDeleteSelectItem").IsEnabled);
            Assert.True(Find<Button>("btnDeleteAll").IsEnabled);
            Assert.True(Find<Button>("btnSave").IsEnabled);
        }

        [Fact]
        public void FacesRepeatTheSnapshotsInTurnUpToSix()
        {
            Camera(Red, Green, Blue, Yellow);
            Start();
            TakeSnapshots(4);

            // Four snapshots fill faces one to four in order, and faces five and six start over
            // with the first two.
            Assert.Equal(new uint[] { Red, Green, Blue, Yellow, Red, Green }, Faces());
        }

        [Fact]
        public void SeventhSnapshotIsRefused()
        {
            Camera(Red);
            Start();
            TakeSnapshots(7);

            // The list stops at six. The seventh press only shows a message, which the MessageBox
            // stub prints after the prefix "MessageBox: ".
            Assert.Equal(6, Find<ListBox>("listSnapShotBitmap").Items.Count);
            Assert.Contains("MessageBox: Only six pictures", Output);
        }

        [Fact]
        public void PreviewTurnsEachFrameTheWayTheRotationListSays()
        {
            Camera(Red);
            Start();
            TakeSnapshots(1);
            PlaneProjection front = Find<PlaneProjection>("Image1Projection");

            Find<ComboBox>("cboSenseofRotetion").SelectedIndex = 0;
            // Two loop turns let the new choice take effect and move the animation on. With index
            // 0 the front face turns about Y (RotationY reaches 3) while RotationX stays at -90.
            Plugin.RunOnce();
            Plugin.RunOnce();
            Assert.Equal(3, front.RotationY);
            Assert.Equal(-90, front.RotationX);

            Find<ComboBox>("cboSenseofRotetion").SelectedIndex = 1;
            // With index 1 the turn moves to X instead: RotationY is back to 0 and RotationX has
            // gone from -90 to -87.
            Plugin.RunOnce();
            Plugin.RunOnce();
            Assert.Equal(0, front.RotationY);
            Assert.Equal(-87, front.RotationX);
            Assert.Equal(Visibility.Collapsed, Find<Image>("image105").Visibility);
        }

        [Fact]
        public void DeleteRemovesTheSelectedSnapshotThenAll()
        {
            Camera(Red, Green, Blue);
            Start();
            TakeSnapshots(3);
            ListBox list = Find<ListBox>("listSnapShotBitmap");

            // Index 1 is the Green snapshot. Once it is removed, Red and Blue alternate over the
            // six faces.
            list.SelectedIndex = 1;
            Click("btnDeleteSelectItem");
            Assert.Equal(2, list.Items.Count);
            Assert.Equal(new uint[] { Red, Blue, Red, Blue, Red, Blue }, Faces());

            Click("btnDeleteAll");
            Assert.Empty(list.Items);
            // After all snapshots are deleted, the faces lose their pictures and the buttons that
            // need a snapshot are disabled again.
            Assert.Null(Find<Image>("image101").Source);
            Assert.False(Find<Button>("btnDeleteSelectItem").IsEnabled);
            Assert.False(Find<Button>("btnDeleteAll").IsEnabled);
            Assert.False(Find<Button>("btnSave").IsEnabled);
        }

        [Fact]
        public void ClickingAThumbnailFramesItAndPicksItsEffect()
        {
            Start();
            // Plugin.Click raises the image's mouse-down and mouse-up events, since an Image is
            // not a button.
            Click("image5");

            Assert.Equal("BgEffect/bg5", Page._strSelectEffectName);
            Rectangle tag = Find<Rectangle>("SelectEffectTag");
            // The SelectEffectTag rectangle sits 2 pixels left of and above the clicked thumbnail,
            // so it frames it.
            Assert.Equal(Canvas.GetLeft(Find<Image>("image5")) - 2, Canvas.GetLeft(tag));
            Assert.Equal(Canvas.GetTop(Find<Image>("image5")) - 2, Canvas.GetTop(tag));
        }

        private static uint[] Faces()
        {
            // Range(101, 6) gives image101 to image106, and each face's top-left pixel colour is
            // read in that order.
            return Enumerable.Range(101, 6).Select(i => ColorAt((WriteableBitmap)Find<Image>("image" + i).Source, 0, 0)).ToArray();
        }
    }
}
