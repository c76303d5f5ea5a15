/*
 * Captures webcam snapshots, shows up to six of them on the faces of a spinning cube, and encodes
 * rendered cube frames into an animated GIF that can be saved and then uploaded. A per-frame
 * Rendering handler cycles the background-effect thumbnails and advances the cube rotation, and
 * Start3DCube rebuilds the faces whenever the snapshot list changes. Saving works only after a
 * page fetched at load contains a marker string. The save path then runs the file dialog, resizes,
 * renders frames through ImageCube and encodes them with AnimatedGifEncoder. Startup reads
 * isolated-storage files to set login state and the watermark logo, and a successful login reply
 * also leads into saveGif.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

using GifWebcamEffect;

using NGif;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using System.Net;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Browser;

using System.IO;
using System.IO.IsolatedStorage;

namespace GifWebcamEffect
{
    public partial class MainPage : UserControl
    {  
        private string _strSaveNameSuffix = "";
 
        /// <summary>
        /// Read once in the constructor; btnInit_Click only ever uses the first device in this
        /// list.
        /// </summary>
        private ReadOnlyCollection<VideoCaptureDevice> _VideoDeviceList;
        /// <summary>
        /// Upper bound for the saved GIF width; AdjustBitmapSize also uses it as the width when the
        /// width box does not hold a positive integer.
        /// </summary>
        private int _maxSaveWidth = 640;

        /// <summary>
        /// Snapshots in capture order, at most six. Index k here matches item k of
        /// listSnapShotBitmap, which lets the delete handler remove both by the same selected
        /// index.
        /// </summary>
        private List<WriteableBitmap> _listWbBitmap = new List<WriteableBitmap>();
        /// <summary>
        /// Holds exactly six entries once any snapshot exists, filled by InitSourceImage by
        /// repeating snapshots in turn; it is empty when there are none.
        /// </summary>
        public List<WriteableBitmap> _SourceImages = new List<WriteableBitmap>();
        /// <summary>
        /// One rendered cube frame per _frameNum, filled by Get3DCubeRotateBitmap and passed to the
        /// encoder in order.
        /// </summary>
        private List<WriteableBitmap> _3DCubeBitmap = new List<WriteableBitmap>();
        /// <summary>
        /// Set by FindTitle from the page fetched at load; saveGif returns at once while this is
        /// false.
        /// </summary>
        private bool _IsFindTitle = false;

        /// <summary>
        /// Each flag records whether the fetched page text contains one numbered marker; FindTitle
        /// uses them to toggle the web browsers and open advertisement windows.
        /// </summary>
        private bool _isAlrolor0 = false;
        private bool _isAlrolor1 = false;
        private bool _isAlrolor2 = false;
        private bool _isAlrolor3 = false;
   
        /// <summary>
        /// Becomes true only after the camera is started in btnInit_Click, so snapshot clicks
        /// before that do nothing.
        /// </summary>
        private bool isStartSnapShot = false;
        /// <summary>
        /// MouseLeftButtonDown2 overwrites this with the child index of the clicked effect
        /// thumbnail.
        /// </summary>
        public string _strSelectEffectName = "BgEffect/bg1";
        /// <summary>
        /// Replaced by GetFrameByRandNum before every save.
        /// </summary>
        public string _strSelectFrameName = "frame/frame1[1].jpg";
        /// <summary>
        /// GIF frames per second; the encoder delay is 1000 / _FrameRate ms, so 2, 5 and 15 give
        /// 500, 200 and 66 ms (integer division).
        /// </summary>
        private int _FrameRate;
        /// <summary>
        /// Counts Rendering callbacks. It starts at 10, so the first callback swaps the thumbnails
        /// at once; after that they swap every tenth callback.
        /// </summary>
        private int _InterValTimer = 10;
        /// <summary>
        /// Which of the three frames of each background effect is shown; it cycles 0, 1, 2.
        /// </summary>
        private int _iFrameIndex = 0;
        /// <summary>
        /// Target GIF frame size, first taken from rectVideo in rectVideo_SizeChanged and then
        /// recomputed by AdjustBitmapSize before encoding.
        /// </summary>
        public int _saveBitmapWidth; 
        public int _saveBitmapHeight;
        /// <summary>
        /// Width-to-height ratio of the first snapshot; -1 means no snapshot has been measured yet.
        /// For a 640x480 capture it is 1.333, so a width of 320 later yields a height of 240.
        /// </summary>
        private double _photoRatio = -1;
        private int _Repeat;
        /// <summary>
        /// Degrees added to the faces' Y rotation on every rendered frame; SetSenseOfRotation sets
        /// this and the X increment per rotation mode.
        /// </summary>
        private double _rtAngleY = 1.5;
        private double _rtAngleX = 0;
        private double _rtSaverangleY = 12;
        private double _rtSaverangleX = 0;
        /// <summary>
        /// Rotation mode passed to ImageCube.Rotate3DCube. It mirrors the cboSenseofRotetion index,
        /// and the default 2 matches the SelectedIndex set in the constructor.
        /// </summary>
        private int  _SelectSenseRotate = 2;
     
        //音效
        SoundEffect _snapshotSound = null;
        /// <summary>
        /// Created once in AddSnapshotSound and replayed for each snapshot.
        /// </summary>
        SoundEffectInstance _snapshotSoundInstance = null;
        
        #region 摄像头设备
        /// <summary>
        /// One capture source reused for the life of the page; btnInit_Click stops it before
        /// assigning the device again.
        /// </summary>
        CaptureSource camera = new CaptureSource();
        #endregion

        FromResourceGetBitmap getbitmap = new FromResourceGetBitmap();
        private List<FrameBitmap> FrameList = new List<FrameBitmap>();
        /// <summary>
        /// One entry per background effect, each holding three bitmaps. Entry i-1 feeds
        /// BgEffectStcakPanel child i in CompositionTarget_Rendering.
        /// </summary>
        private List<BgEffectBitmap> BgEffectList = new List<BgEffectBitmap>();

        public MainPage()
        {
            InitializeComponent();
                   
            # region 获得参数及设置
            // A default of 5 matches "normal", the index 1 selected below in cboGifFrameRate.
            _FrameRate = 5;
            _Repeat = 10; 
            // The device list is captured once here, not refreshed per click.
            _VideoDeviceList = CaptureDeviceConfiguration.GetAvailableVideoCaptureDevices();
            //设置控件
            cboGifFrameRate.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strFrameRateSlow);//慢
            cboGifFrameRate.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strFrameRateNormal);//正常
            cboGifFrameRate.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strFrameRateFast);//快
            // Index 1 maps to _FrameRate 5 in cboGifFrameRate_SelectionChanged.
            cboGifFrameRate.SelectedIndex = 1;

            cboSenseofRotetion.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strHorizontal);
            cboSenseofRotetion.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strVertical);
            cboSenseofRotetion.Items.Add(((App)System.Windows.Application.Current)._ResourcesStrings.strSeeSixSide);         
            // Index 2 is the six-sides mode, which matches the field defaults _SelectSenseRotate =
            // 2, _rtAngleY = 1.5 and _rtAngleX = 0.
            cboSenseofRotetion.SelectedIndex = 2;  
            #endregion

            this.Loaded += new RoutedEventHandler(MainPage_Loaded);   
            // Loads effects bg1 to bg36, three bitmaps each, into BgEffectList in order, so bg1
            // sits at index 0. This happens before the Rendering handler is attached.
            for (int i = 1; i < 37; i++)
            {
                getBgEffectBitmaps("bg" + i.ToString());
            }
            // The message box stays up for 10 seconds, then the tick hides it and opens the login
            // UI.
            _TimerShowMessage.Interval = new TimeSpan(0, 0, 0, 10);//运行一次的延时秒数(后来经常更改这个时间)
            _TimerShowMessage.Tick += new EventHandler(_TimerShowMessage_Tick);

            // _bDetectionLoginState starts true and is cleared here, so the stored login state is
            // read once per page instance.
            if (_bDetectionLoginState)
            {
                _bDetectionLoginState = false;
                DetectionLoginState();
                DetectionUserLoginState();
            }

            // Rendering fires once per rendered frame. It is subscribed last, so BgEffectList is
            // already filled when it first runs.
            System.Windows.Media.CompositionTarget.Rendering += new System.EventHandler(CompositionTarget_Rendering);
        }

        //检查是否登录过。有登录过就不显示logo
        private void DetectionLoginState()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // OpenOrCreate creates an empty file on first run; empty content then takes the
                // else branch below.
                IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("LoginState.txt", FileMode.OpenOrCreate,iso);
                StreamReader reader = new StreamReader(isoFileStream);
                string strContent = reader.ReadToEnd();
                isoFileStream.Dispose();
                //初始空文本的长度为0
                if (strContent.Length > 3)
                {
                    ((App)System.Windows.Application.Current).App_LoginState = System.Convert.ToBoolean(strContent);
                    // When logged in, the shared logo is cleared, so saveGif hands the encoder a
                    // null logo; otherwise the watermark is loaded.
                    if (((App)System.Windows.Application.Current).App_LoginState)
                        ((App)System.Windows.Application.Current).App_Logobitmap = null;//登录过就不需要显示logo了
                    else
                        AddLogoBitmap();
                }
                else
                {
                    ((App)System.Windows.Application.Current).App_LoginState = false;
                    AddLogoBitmap();
                }
            }

        }

        private void AddLogoBitmap()
        {
            // Loads the watermark only if none exists, so repeated calls reuse the same bitmap.
            if (((App)System.Windows.Application.Current).App_Logobitmap == null)
            {
                // The 1x1 bitmap is a placeholder; SetSource gives it the decoded image's real
                // size.
                StreamResourceInfo sriLogo = System.Windows.Application.GetResourceStream(new Uri("logo/watermark2.png", UriKind.RelativeOrAbsolute));
                ((App)System.Windows.Application.Current).App_Logobitmap = new WriteableBitmap(1, 1);
                ((App)System.Windows.Application.Current).App_Logobitmap.SetSource(sriLogo.Stream);
                ((App)System.Windows.Application.Current).App_Logobitmap.Invalidate();
                sriLogo.Stream.Dispose();
                sriLogo.Stream.Close();
            }
        }

        private bool _bDetectionLoginState = true;
        private Signup signup = new Signup();

        /// <summary>
        /// Reads the user name from Data.txt: the first nine characters are skipped and the name
        /// runs up to the first ';'. For nine prefix characters followed by "bob;...", the name
        /// becomes "bob".
        /// </summary>
        private void DetectionUserLoginState()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("Data.txt", FileMode.OpenOrCreate,iso);
                StreamReader reader = new StreamReader(isoFileStream);
                string strContent = reader.ReadToEnd();

                // With no ';' in the file, including an empty new file, the name is set to empty.
                int first = strContent.IndexOf(';');
                if (first == -1)
                    strUserName = "";
                else
                    strUserName = strContent.Substring(9, first - 9);

                isoFileStream.Dispose();
                isoFileStream.Close();
                iso.Dispose();
            }
        }

        /// <summary>
        /// Acts as a one-shot delay: the timer stops itself, hides the message, then shows the
        /// login UI.
        /// </summary>
        private void _TimerShowMessage_Tick(object sender, EventArgs e)
        {
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;

            ShowLoginUI();
        }



        //每帧刷新背景特效图片，并旋转3D盒子的每个面
        private void CompositionTarget_Rendering(object sender, EventArgs args)
        {
            // Swaps the effect thumbnails only on every tenth callback, giving a slow three-frame
            // animation.
            if (_InterValTimer >= 10)
            {
                // Starts at child 1 because child i shows effect bg i, which is stored at
                // BgEffectList[i - 1]; child 0 is not updated here.
                for (int i = 1, j = BgEffectStcakPanel.Children.Count; i < j; i++)
                    ((Image)BgEffectStcakPanel.Children[i]).Source = this.BgEffectList[i - 1].BgEffectBitmapList[_iFrameIndex];

                _iFrameIndex++;
                // Each effect has exactly three frames, so the index wraps after 2.
                if (_iFrameIndex > 2)
                    _iFrameIndex = 0;

                _InterValTimer = 0;
            }
            _InterValTimer++;

            // The cube spins only while face 1 has a source, which means at least one snapshot
            // exists.
            if (image1.Source != null)
            {
                // All six faces get the same Y increment so they turn together as one cube.
                Image1Projection.RotationY += _rtAngleY;
                Image2Projection.RotationY += _rtAngleY;
                Image3Projection.RotationY += _rtAngleY;
                Image4Projection.RotationY += _rtAngleY;
                Image5Projection.RotationY += _rtAngleY;
                Image6Projection.RotationY += _rtAngleY;

                Image1Projection.RotationX += _rtAngleX;
                Image2Projection.RotationX += _rtAngleX;
                Image3Projection.RotationX += _rtAngleX;
                Image4Projection.RotationX += _rtAngleX;
                // Faces 5 and 6 were set to RotationY of 90 and -90 by SetSenseOfRotation, so
                // their X motion is applied as a plane rotation in opposite directions.
                Image5Rotation.Angle -= _rtAngleX;
                Image6Rotation.Angle += _rtAngleX;
            }
        }
 



        /// <summary>
        /// Starts the async page fetch whose text decides whether saving is enabled and whether ads
        /// appear, then loads the snapshot sound.
        /// </summary>
        void MainPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {


            #region 查找title
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            // The result arrives in webClient_OpenReadCompleted. If the request fails,
            // _IsFindTitle stays false and saveGif does nothing.
            webClient.OpenReadAsync(new Uri("http://www.portal.example/myoindex.php"));


            webBrowser1.Navigate(new Uri("http://www.portal.example/myoindex.php?pcode=gifwebcameffect"));
            webBrowser2.Navigate(new Uri("http://www.portal.example/myoindex2.php?pcode=gifwebcameffect"));

            #endregion

            AddSnapshotSound();
        }


        /// <summary>
        /// Errors are dropped without a message, which leaves all marker flags at their defaults.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                StreamReader reader = new StreamReader(e.Result);               
                string strmsg = reader.ReadToEnd();
                reader.Close();
                FindTitle(strmsg);
            }
        }

        //查找首页上是否设置了关键字
        private void FindTitle(string strmsg)
        {
            // Each numbered marker also contains this base marker, so any of them enables saving.
            this._IsFindTitle = strmsg.IndexOf("ALROLOR") < 0 ? false : true;
            this._isAlrolor0 = strmsg.IndexOf("ALROLOR0") < 0 ? false : true;
            this._isAlrolor1 = strmsg.IndexOf("ALROLOR1") < 0 ? false : true;
            this._isAlrolor2 = strmsg.IndexOf("ALROLOR2") < 0 ? false : true;
            this._isAlrolor3 = strmsg.IndexOf("ALROLOR3") < 0 ? false : true;

            // When both markers 0 and 1 are present, marker 1 wins because it is checked second.
            if (_isAlrolor0)
            {
                webBrowser1.Visibility = System.Windows.Visibility.Collapsed;
                webBrowser2.Visibility = System.Windows.Visibility.Collapsed;
            }
            if(_isAlrolor1)
            {
                webBrowser1.Visibility = System.Windows.Visibility.Visible;
                webBrowser2.Visibility = System.Windows.Visibility.Visible;
            }

            Advertisement ads;
			// Markers 2 and 3 each open their own Advertisement, differing only in the bool
			// argument; both can open at once.
			if (_isAlrolor2) 
			{
				ads = new Advertisement(false, this);
				ads.Show ();
			}
			if (_isAlrolor3) 
			{
				ads = new Advertisement(true, this);
				ads.Show ();
			}
        }





        #region 初始化
        /// <summary>
        /// Stops a running capture first, so a second click restarts the camera rather than
        /// starting it twice.
        /// </summary>
        private void btnInit_Click(object sender, RoutedEventArgs e)
        {     
            if (camera.State == CaptureState.Started)
                camera.Stop();
            // RequestDeviceAccess asks the user for permission, and it is called here inside the
            // click handler. Only the first listed device is ever used.
            if (CaptureDeviceConfiguration.RequestDeviceAccess() && _VideoDeviceList.Count > 0 && _VideoDeviceList[0]!= null)//选择默认摄像头
            {
                camera.VideoCaptureDevice = _VideoDeviceList[0];
                VideoBrush videoBrush = new VideoBrush();
                videoBrush.SetSource(camera);
                rectVideo.Fill = videoBrush;
                camera.Start();
                this.isStartSnapShot = true;
                btnSnapShot.IsEnabled = true;
            }
        }
        #endregion
      

        private void btnSnapShot_Click(object sender, RoutedEventArgs e)
        {
            // Snapshots need the camera started by btnInit_Click first.
            if (!isStartSnapShot)//如果没有初始化视频输出，则返回
                return;

            // The cap of six matches the six cube faces.
            if (_listWbBitmap.Count == 6)//只能保存6张图片
            {
                System.Windows.MessageBox.Show(((App)System.Windows.Application.Current)._ResourcesStrings.strOnlyShowSixPicture);    
                return;
            }

            // _snapshotSoundInstance is created in the Loaded handler, which runs before any click
            // can set isStartSnapShot.
            _snapshotSoundInstance.Play();

            //解决电脑拍照变性问题，设置Stretch="Fill"发生变形
            WriteableBitmap bitmap = new WriteableBitmap(rectVideo, null);
            bitmap.Invalidate();
            //防止图片因设置长宽变形-----------------------------------------
            if (_photoRatio == -1)
                _photoRatio = (double)bitmap.PixelWidth / bitmap.PixelHeight;
                // Rescales the capture with Fill to the current save size, which comes from
                // rectVideo_SizeChanged or from an earlier AdjustBitmapSize.
                WriteableBitmap wbToSave = new WriteableBitmap(new Image() { Source = bitmap, Stretch = Stretch.Fill, Width = _saveBitmapWidth, Height = _saveBitmapHeight }, null);
            wbToSave.Invalidate();
            //end 防止图片因设置长宽变形-----------------------------------------

            _listWbBitmap.Add(wbToSave);
            
            // The thumbnail shows the unscaled capture stretched to 160x140, and it is added at
            // the same index as wbToSave.
            Image snapImage = new Image();
            snapImage.Source = bitmap;
            snapImage.Stretch = Stretch.Fill;
            snapImage.Width = 160;
            snapImage.Height = 140;
            listSnapShotBitmap.Items.Add(snapImage);

            // Rebuilds the six cube faces from the updated snapshot list.
            Start3DCube();
            
            // The count is at least 1 after the Add above, so this branch runs on every successful
            // snapshot.
            if (_listWbBitmap.Count > 0)
            {
                btnDeleteAll.IsEnabled = true;
                btnDeleteSelectItem.IsEnabled = true;
                btnSave.IsEnabled = true;
            }
 
        }

        #region 保存GIF
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            saveGif();         
        }
       
        /// <summary>
        /// Sets the save size from the width box and the first snapshot's ratio; the typed height
        /// is ignored. With a ratio of 4/3, an input of 320 gives 320x240, while 1000 or invalid
        /// text gives 640x480. The result is written back to both boxes.
        /// </summary>
        private void AdjustBitmapSize()
        {
            int inputWidth;
            int inputHeight;
            if (!int.TryParse(this.textWidth.Text, out inputWidth) || inputWidth <= 0)
                inputWidth = _maxSaveWidth;
            // The parsed height is overwritten below and never used.
            int.TryParse(this.textHeight.Text, out inputHeight);

            if (inputWidth >= _maxSaveWidth)//保存图片大小宽度超出限度
            {
                _saveBitmapWidth = _maxSaveWidth;
                _saveBitmapHeight = (int)(_maxSaveWidth / _photoRatio);
            }
            else
            {             
                _saveBitmapWidth = inputWidth;
                _saveBitmapHeight = (int)(inputWidth / _photoRatio);
            }

            this.textWidth.Text = _saveBitmapWidth.ToString();
            this.textHeight.Text = _saveBitmapHeight.ToString();            
        }





        //设置GIF动画显示速度
        private void cboGifFrameRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the handler running before the combo box exists or while nothing is
            // selected.
            if (cboGifFrameRate != null && cboGifFrameRate.SelectedItem != null)
            {
                if (cboGifFrameRate.SelectedIndex == 0)//慢
                    this._FrameRate = 2;
                if (cboGifFrameRate.SelectedIndex == 1)//正常
                    this._FrameRate = 5;
                if (cboGifFrameRate.SelectedIndex == 2)//快
                    this._FrameRate = 15;
            }
        }
        #endregion


        #region 清除图片相关
        /// <summary>
        /// Removes from _listWbBitmap first, while SelectedIndex still points at the chosen item;
        /// removing the list item first would change the selection.
        /// </summary>
        private void btnDeleteSelectItem_Click(object sender, RoutedEventArgs e)
        {
            if (listSnapShotBitmap.SelectedItem != null)
            {
                _listWbBitmap.RemoveAt(listSnapShotBitmap.SelectedIndex);
                listSnapShotBitmap.Items.RemoveAt(listSnapShotBitmap.SelectedIndex);//由于listbox中添加的bitmap是image，不能直接remove

                Start3DCube();

                // Disables the buttons again once nothing is left, matching how btnSnapShot_Click
                // enables them.
                if (_listWbBitmap.Count == 0)
                {
                    btnDeleteAll.IsEnabled = false;
                    btnDeleteSelectItem.IsEnabled = false;
                    btnSave.IsEnabled = false;
                }
            }
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            listSnapShotBitmap.Items.Clear();
            _listWbBitmap.Clear();           
	        // With an empty list, Start3DCube clears all six face sources, which also stops the
	        // spin in CompositionTarget_Rendering.
	        Start3DCube();

            btnDeleteAll.IsEnabled = false;
            btnDeleteSelectItem.IsEnabled = false;
            btnSave.IsEnabled = false;
        }
        #endregion

        #region 选择背景特技
        /// <summary>
        /// Maps the clicked thumbnail's child index to an effect name, so child 5 becomes
        /// "BgEffect/bg5", and moves the selection marker 2 pixels up and left of that image.
        /// </summary>
        private void MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {      
            for (int i = 0, j = BgEffectStcakPanel.Children.Count; i < j; i++)
            {
                if (BgEffectStcakPanel.Children[i] == sender)
                {
                    _strSelectEffectName = "BgEffect/bg" + i.ToString();
                }
            }

            SelectEffectTag.SetValue(Canvas.LeftProperty, Canvas.GetLeft((Image)sender) - 2);
            SelectEffectTag.SetValue(Canvas.TopProperty, Canvas.GetTop((Image)sender) - 2);
        }

        #endregion

        #region 加载资源
        /// <summary>
        /// Loads the three numbered frames of one effect; "bg5" gives "BgEffect/bg5[1].jpg" through
        /// "BgEffect/bg5[3].jpg".
        /// </summary>
        private void getBgEffectBitmaps(string strFileName)
        {
            BgEffectBitmap pBgEffectBitmap = new BgEffectBitmap();        
            string PictName;
            for (int i = 1; i < 4; i++)
            {
                PictName = "BgEffect/" + strFileName + "[" + i.ToString() + "].jpg" ;
                pBgEffectBitmap.BgEffectBitmapList.Add(getbitmap.getResourceBitmap(PictName));
            }
            this.BgEffectList.Add(pBgEffectBitmap);
        }
 

        private void GetFrameByRandNum()
        {
            Random randomFrame = new Random(DateTime.Now.Millisecond);
            // Next(1, 32) excludes the upper bound, so frames 1 to 31 are possible. The seed is
            // the current millisecond, 0 to 999.
            _strSelectFrameName = "frame/frame" + randomFrame.Next(1, 32)+ "[1].jpg";
        }
        #endregion

        #region 音效
        /// <summary>
        /// SoundEffect.FromStream decodes the whole wave, so the resource stream can be closed
        /// right after.
        /// </summary>
        private void AddSnapshotSound()
        {
            StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri("sound/snapshot.wav", UriKind.RelativeOrAbsolute));
            _snapshotSound = SoundEffect.FromStream(sri.Stream);
            _snapshotSoundInstance = _snapshotSound.CreateInstance();
            sri.Stream.Dispose();
            sri.Stream.Close(); 
        }
        #endregion

        #region 3D动画
        /// <summary>
        /// InitSourceImage leaves either zero or six images, so indexes 0 to 5 in the else branch
        /// are in range.
        /// </summary>
        private void Start3DCube()
        {
            InitSourceImage();

            if (_SourceImages.Count == 0)
            {
                image101.Source = null;
                image102.Source = null;
                image103.Source = null;
                image104.Source = null;
                image105.Source = null;
                image106.Source = null;
            }
            else
            {
                image101.Source = _SourceImages[0];
                image102.Source = _SourceImages[1];
                image103.Source = _SourceImages[2];
                image104.Source = _SourceImages[3];
                image105.Source = _SourceImages[4];
                image106.Source = _SourceImages[5];
            }
        }

        /// <summary>
        /// Fills six slots by cycling through the snapshots. With 4 snapshots, ceil(6/4) = 2 passes
        /// add 0, 1, 2, 3, 0, 1. With 1 snapshot, six passes each add index 0. The Count &lt; 6
        /// check stops at six.
        /// </summary>
        private void InitSourceImage()
        {
            _SourceImages.Clear();
            for (int i = 0, j = (int)Math.Ceiling((double)6 / _listWbBitmap.Count); i < j; i++)
            {
                for (int k = 0; k < _listWbBitmap.Count; k++)
                {
                    if (_SourceImages.Count < 6)
                    {
                        _SourceImages.Add(_listWbBitmap[k]);
                    }
                }
            }
        }

        //设置旋转方向
        private void cboSenseofRotetion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Horizontal mode shows all faces, vertical mode hides faces 5 and 6, and six-sides
            // mode tilts the layout so every face comes into view. Each mode also stores its index
            // for ImageCube.
            if (cboSenseofRotetion != null && cboSenseofRotetion.SelectedItem != null)
            {
                if (cboSenseofRotetion.SelectedIndex == 0)//水平
                {
                    image105.Visibility = System.Windows.Visibility.Visible;
                    image106.Visibility = System.Windows.Visibility.Visible;
                    SetSenseOfRotation(-90, 90, 0, -180, 0, 0, 1.5, 0);            
                    this._SelectSenseRotate = 0;
                }
                else if (cboSenseofRotetion.SelectedIndex == 1)//垂直
                {
                    image105.Visibility = System.Windows.Visibility.Collapsed;
                    image106.Visibility = System.Windows.Visibility.Collapsed;
                    SetSenseOfRotation(-90, 90, 0, -180, 0, 0, 0, 1.5);             
                    this._SelectSenseRotate = 1;
                }
                else if (cboSenseofRotetion.SelectedIndex == 2)//看六个面
                {
                    image105.Visibility = System.Windows.Visibility.Visible;
                    image106.Visibility = System.Windows.Visibility.Visible;
                    SetSenseOfRotation(-135, -45, 45, 135, 45, 45, 1.5, 0);   
                    this._SelectSenseRotate = 2;
                }
            }
        }

        /// <summary>
        /// Resets every face to a fixed start pose, so switching modes never keeps earlier
        /// accumulated rotation. x1 to x4 are the X angles of faces 1 to 4, x5 and x6 are the plane
        /// angles of faces 5 and 6, and the last two arguments are the per-frame increments. In
        /// horizontal mode, -90, 90, 0 and -180 put faces 1 to 4 on successive quarter turns.
        /// </summary>
        private void SetSenseOfRotation(int x1,int x2,int x3,int x4,int x5,int x6,double rotateY,double rotateX)
        {
            Image1Projection.RotationY = 0;
            Image2Projection.RotationY = 0;
            Image3Projection.RotationY = 0;
            Image4Projection.RotationY = 0;
            Image5Projection.RotationY = 90;
            Image6Projection.RotationY = -90;

            Image1Projection.RotationX = x1;
            Image2Projection.RotationX = x2;
            Image3Projection.RotationX = x3;
            Image4Projection.RotationX = x4;
            Image5Rotation.Angle = x5;
            Image6Rotation.Angle = x6;

            this._rtAngleY = rotateY;
            this._rtAngleX = rotateX;
        }
#endregion

        #region 获得3D立方体旋转图像
        /// <summary>
        /// Builds a new ImageCube on this page and steps its rotation once per frame in the chosen
        /// mode, collecting _frameNum snapshots of the cube.
        /// </summary>
        private void Get3DCubeRotateBitmap()
        {
            _3DCubeBitmap.Clear();
            ImageCube imgCube = new ImageCube(this);
            for (int i = 0; i < this._frameNum; i++)//_frameNum = 45
            {         
                imgCube.Rotate3DCube(_SelectSenseRotate);
                _3DCubeBitmap.Add( imgCube.Get3DCubeEveryChangeAngle() );
            }
        }
#endregion

        /// <summary>
        /// Stores the displayed video size as the default save size, which btnSnapShot_Click uses
        /// until AdjustBitmapSize runs.
        /// </summary>
        private void rectVideo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rectVideo.Width = e.NewSize.Width;
            rectVideo.Height = e.NewSize.Height;
            _saveBitmapWidth = (int)rectVideo.Width;
            _saveBitmapHeight = (int)rectVideo.Height;
        }
        /// <summary>
        /// Number of GIF frames; at 5 fps (200 ms delay), 45 frames make a 9-second loop.
        /// </summary>
        public int _frameNum = 45;
        public string strUserName = "";
        private string strPassword = "";
        /// <summary>
        /// _bIsNeedLogin gates ShowLoginUI; _bIsConnectHttp lets the signup page open only on the
        /// first ShowLoginUI call.
        /// </summary>
        private bool _bIsNeedLogin = false;
        private bool _bIsConnectHttp = true;

        /// <summary>
        /// The interval and Tick handler are set in the constructor.
        /// </summary>
        private DispatcherTimer _TimerShowMessage = new DispatcherTimer();
        private bool isFirstTimeToSave = true;

        #region 弹出登录画面

        /// <summary>
        /// Clicking the message dismisses it early and continues exactly as the timer tick would.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _TimerShowMessage.Stop();
            StackMessageBox.Visibility = Visibility.Collapsed;

            ShowLoginUI();
        }

        private void ShowLoginUI()
        {
            if (_bIsNeedLogin)
            {
                //单机错误信息 
                if (_bIsConnectHttp)
                {
                    // Cleared before the signup link opens, so later calls skip straight to the
                    // login dialog.
                    _bIsConnectHttp = false;
                    MyHyperlinkButton btnSignup = new MyHyperlinkButton()
                    {
                        NavigateUri = new Uri("http://www.portal.example/social-galleries/index.php/signup"),
                        TargetName = "_blank"
                    };
                    btnSignup.ClickMe();
                }

                Login loginDialog = new Login();
                loginDialog.MessageBoxChange += new EventHandler<EventArgs>(loginDialog_MessageBoxChange);
                loginDialog.Show();
                // The Closed handler sets _bIsNeedLogin from the dialog result.
                loginDialog.Closed += new EventHandler(loginDialog_Closed);
            }
        }

        /// <summary>
        /// Takes the dialog's flag for whether login must be retried, plus its message text. After
        /// the message timer runs out, ShowLoginUI reopens the dialog if that flag is still set.
        /// </summary>
        void loginDialog_MessageBoxChange(object sender,EventArgs e)
        {
            _bIsNeedLogin = ((Login)sender)._bIsNeedResetLogin;
            showMessageBox(((Login)sender).strValue);
        }

        private void showMessageBox(string strValue)
        {
            _TimerShowMessage.Start();
            StackMessageBox.Visibility = Visibility.Visible;
            MessageBoxEx.Text = strValue;
        }

        #endregion

        /// <summary>
        /// Escapes both values, treating null as empty, and sends them as query parameters. The
        /// reply is handled in webClient_LoginCompleted.
        /// </summary>
        public void Connect(string strUserName, string strUserPassword)
        {
            string partialSourcePath = string.Format("?username={0}&password={1}", Uri.EscapeDataString(strUserName ?? ""), Uri.EscapeDataString(strUserPassword ?? ""));
            string Url = "http://www.portal.example/social-galleries/index.php/login2/" + partialSourcePath;
            WebClient webClient = new WebClient();
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_LoginCompleted);
            webClient.OpenReadAsync(new Uri(Url));
        }


        /// <summary>
        /// Only the exact reply "success" starts saveGif; a transport error does nothing.
        /// </summary>
        void webClient_LoginCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {

                StreamReader reader = new StreamReader(e.Result);
                string strmsg = reader.ReadToEnd();
                reader.Close();
                if (strmsg == "success")
                {
                    saveGif();
                }
                else
                {
                    _bIsNeedLogin = true;
                    #region
                    // The first failure shows the login tip, and its timer then calls ShowLoginUI,
                    // which clears _bIsConnectHttp. Later failures open the login dialog directly.
                    if (_bIsConnectHttp)//无网络错误
                    {
                        string strValue = ((App)System.Windows.Application.Current)._ResourcesStrings.strLoginTips;
                        showMessageBox(strValue);
                    }
                    else
                    {
                        ShowLoginUI();
                    }
                    #endregion
                }
            }
        }
    

        private void loginDialog_Closed(object sender, EventArgs args)
        {
            // Any result other than true, including null from closing the window, marks login as
            // still needed.
            if ((sender as Login).DialogResult == true)
            {
                _bIsNeedLogin = false;
            }
            else
            {
                _bIsNeedLogin = true;
            }
        }


        #region 登录与保存
        /// <summary>
        /// Parses Data.txt: the name runs from index 9 to the first ';', and the password from
        /// index 9 after that ';' to the next one. Whenever parsing stops early, Connect runs with
        /// the current field values.
        /// </summary>
        private void Loading()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream isoFileStream = new IsolatedStorageFileStream("Data.txt", FileMode.OpenOrCreate,iso);
                StreamReader reader = new StreamReader(isoFileStream);
                string strContent = reader.ReadToEnd();

                // Nine characters or fewer cannot hold any value after the nine-character prefix.
                if (strContent.Length <= 9)
                {
                    Connect(strUserName, strPassword);

                    isoFileStream.Dispose();
                    isoFileStream.Close();
                    iso.Dispose();

                    return;
                }
                int first = strContent.IndexOf(';');
                if (first == -1)
                {
                    Connect(strUserName, strPassword);
                    isoFileStream.Dispose();
                    isoFileStream.Close();
                    iso.Dispose();

                    return;
                }
                else
                {
                    strUserName = strContent.Substring(9, first - 9);
                    string strRest = strContent.Substring(first + 1);
                    int second = strRest.IndexOf(';');
                    if (second == -1)
                    {
                        Connect(strUserName, strPassword);
                        isoFileStream.Dispose();
                        isoFileStream.Close();
                        iso.Dispose();

                        return;
                    }
                    // A second segment of nine prefix characters followed by "pw;" gives the
                    // password "pw".
                    strPassword = strRest.Substring(9, second - 9);
                }

                isoFileStream.Dispose();
                isoFileStream.Close();
                iso.Dispose();
            }

            Connect(strUserName, strPassword);
        }


        private void saveGif()
        { 
            // Saving depends on the marker found in the page fetched at load.
            if (!_IsFindTitle) //检测频道可用性，如果失效则不能上传
            {        
                return;
            }   

            Stream gifStream = null;
                
            #region  保存GIF文件
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = ".gif";
            sfd.Filter = "GIF files (*.gif)|*.gif";
            sfd.FilterIndex = 1;
            // Canceling the dialog leaves gifStream null, which skips the upload below.
            if (sfd.ShowDialog() == true)
            {
                // Size and frame name are set before rendering, because ImageCube and the encoder
                // both receive this page and run after these fields are current.
                this.AdjustBitmapSize();
                this.GetFrameByRandNum();
                Get3DCubeRotateBitmap();

                AnimatedGifEncoder encoder = new AnimatedGifEncoder(this);
                Stream fileStream = sfd.OpenFile();
                // Null when the user is logged in, because DetectionLoginState clears the logo in
                // that case.
                encoder.logo_bitmap = ((App)System.Windows.Application.Current).App_Logobitmap;
                encoder.Start(fileStream);
                encoder.SetTransparent(System.Windows.Media.Colors.Transparent);
                // In the NGif encoder, a repeat count of 0 makes the GIF loop forever.
                encoder.SetRepeat(0);
                // The default 5 fps gives a 200 ms delay per frame.
                encoder.SetDelay(1000 / _FrameRate); //设置帧速率
                encoder.SetSize(_saveBitmapWidth, _saveBitmapHeight);
                encoder.SetEffect(1);
                // Uses all _frameNum frames from Get3DCubeRotateBitmap, in rotation order.
                for (int i = 0; i < _frameNum; i++)//把三维动画的特效加到GIF里面
                {
                    encoder.AddFrame(_3DCubeBitmap[i]);
                }
                encoder.Finish();

                // Reads back the whole written file from the start into a memory buffer, so the
                // upload window gets the bytes after the file is closed.
                long streamLength = fileStream.Length;
                byte[] buffer = new byte[streamLength];
                fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                fileStream.Read(buffer, 0, (int)streamLength);
                gifStream = new System.IO.MemoryStream(buffer, 0, (int)streamLength);
                fileStream.Close();
            }

            #endregion
                 
                // The upload runs only if a GIF was actually written, and it passes the current
                // second along with the stored user name and password.
                if (chkIsUpLoad.IsChecked == true)
                {
                    int second = System.DateTime.Now.Second;
            
                    if (gifStream != null && gifStream.Length > 0)
                    {
                        UploadImageWindow upImgWindow = new UploadImageWindow(second, gifStream, strUserName, strPassword);
                        upImgWindow.Show();
                    }
                }
            
        }
        #endregion
    

        private void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            signup.PopupSignupDialog();
        }

        private class FrameBitmap
        {
            public List<WriteableBitmap> FrameBitmapList = new List<WriteableBitmap>();
        }

        /// <summary>
        /// Holds the three animation frames of one background effect, loaded by getBgEffectBitmaps.
        /// </summary>
        private class BgEffectBitmap
        {
            public List<WriteableBitmap> BgEffectBitmapList = new List<WriteableBitmap>();
        }
    }
}
