/*
 * Builds a six-faced image cube from flat images with plane projections on a canvas. Each call
 * turns it by a fixed step and returns a bitmap snapshot of that step, for use as an animation
 * frame. The constructor sizes and centres the faces from the host page's output size and builds
 * them. It then sets the per-step angles from the page's rotation choice, which needs the faces to
 * exist already. For each frame the caller runs Rotate3DCube to advance the angles and restack the
 * faces by z-index, then Get3DCubeEveryChangeAngle, which may paint the next of three tiled
 * background pictures under the cube before capturing it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using gifenc;

namespace GifWebcamEffect
{
    /// <summary>
    /// Faces are stacked by z-index rather than sorted by depth, so which face shows over another
    /// is decided each frame from that face's accumulated rotation angle.
    /// </summary>
    public class ImageCube : BaseEffect
    {
        #region 変数定義

        /// <summary>
        /// Rotation modes; these values are compared both with the page's rotation combo box index
        /// and with the index passed to Rotate3DCube.
        /// </summary>
        const int HORIZONTAL = 0;
        const int VERTICAL = 1;
        const int SEEALLSIDE = 2;
        Canvas _LayoutRoot = new Canvas();
        /// <summary>
        /// Per-call angle increments; 6 and 0 stay in force only when the combo box index matches
        /// none of the modes, otherwise SetSenseOfRotation replaces them.
        /// </summary>
        double _rtAngleY = 6;
        double _rtAngleX = 0;
        /// <summary>
        /// Face edge and projection depth before the constructor recomputes them from the output
        /// size; the depth is kept at minus half the edge, as 150 with -75.
        /// </summary>
        double _imageWidth = 150;
        double _imageHeight = 150;
        double _centerOfRotationZ = -75;

        private Image _imageLeft;
        private Image _imageRight;
        private Image _imageFront;
        private Image _imageBack;
        private Image _imageTop;
        private Image _imageBottom;
        PlaneProjection _imageTopProjection;
        PlaneProjection _imageBottomProjection;
        PlaneProjection _imageFrontProjection;
        PlaneProjection _imageBackProjection;
        /// <summary>
        /// The left and right faces are projected through wrapping canvases, so their Y turn lives
        /// on the canvas projection while the in-plane spin of each image is a separate
        /// RotateTransform.
        /// </summary>
        PlaneProjection _gridLeftProjection;
        PlaneProjection _gridRightProjection;
        RotateTransform _rotateImageLeft;
        RotateTransform _rotateImageRight;
        Canvas _gridRight;
        Canvas _gridLeft;
        MainPage _mainpage;

        /// <summary>
        /// Which of the three background pictures getCurrentBg loads next; it runs 1, 2, 3 and back
        /// to 1.
        /// </summary>
        private int iCurrentPage = 1;

        public string _strFrameName = "";
        public string _strEffectName = "";

        /// <summary>
        /// Output-sized bitmap that the background tiles are drawn into, reused for every frame.
        /// </summary>
        private WriteableBitmap _wbEffect = null;
        private FromResourceGetBitmap getbitmap = new FromResourceGetBitmap();
        private List<WriteableBitmap> _SourceImages = new List<WriteableBitmap>();

        /// <summary>
        /// Degrees added per call on the active axis.
        /// </summary>
        double _everytimeRotateAngle;

        #endregion

        #region 初期化
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="uc"></param>
        public ImageCube(UserControl uc)
        {
            // The host must be a MainPage; any other UserControl makes this cast throw.
            _mainpage = (MainPage)uc;

            // 描画領域にNullが発生するため、ディープコピーで対応
            for (int i = 0; i < _mainpage._SourceImages.Count; i++)
            {
                // InitImageCube reads entries 0 to 5, so the page must supply at least six source
                // images.
                _SourceImages.Add(_mainpage._SourceImages[i]);
            }

            _strFrameName = _mainpage._strSelectFrameName;
            _strEffectName = _mainpage._strSelectEffectName;

            // The per-frame step in degrees, so that the frames turn the cube one full circle.
            _everytimeRotateAngle = 360.0 / _mainpage._frameNum;


            _LayoutRoot.Background = new SolidColorBrush(Colors.Transparent);

            _LayoutRoot.Width = _mainpage._saveBitmapWidth;
            _LayoutRoot.Height = _mainpage._saveBitmapHeight;

            //ImageのサイズをWidthとHeightの短いほうのサイズ×0.6
            _imageWidth = _mainpage._saveBitmapWidth >= _mainpage._saveBitmapHeight ? _mainpage._saveBitmapHeight * 0.6 : _mainpage._saveBitmapWidth * 0.6;
            // Square faces: for a 400 by 300 output the shorter side 300 gives a 180 by 180 face.
            _imageHeight = _imageWidth;

            //Projectionの回転中心の位置
            _centerOfRotationZ = - _imageWidth/2;

            // Sized to the output in pixels so the tiled background covers the whole snapshot.
            _wbEffect = new WriteableBitmap(_mainpage._saveBitmapWidth, _mainpage._saveBitmapHeight);

            // Must run before SetSenseOfRotation, which writes to the projections and transforms
            // created here.
            InitImageCube();

            SetSenseOfRotation();
        }

        /// <summary>
        /// ImageCubeの生成
        /// </summary>
        private void InitImageCube()
        {


            //上
            _imageTop = new Image();
            //ソース：user1
            _imageTop.Source = _SourceImages[0];
            //サイズ：WxH
            _imageTop.Width = _imageWidth;
            _imageTop.Height = _imageHeight;
            _imageTop.Stretch = Stretch.Fill;
            //Projectionを初期化（上にあるため、X-Angleは-90°に設定）
            _imageTopProjection = new PlaneProjection { CenterOfRotationZ = _centerOfRotationZ, RotationX = -90 };
            // Every face sits at the same centred spot, (400-180)/2 = 110 from the left and
            // (300-180)/2 = 60 from the top in the 400 by 300 example. Only the projections set
            // them apart, each turning the flat image about a point half an edge behind it so the
            // planes close into a cube.
            _imageTop.Projection = _imageTopProjection;
            //表示
            _LayoutRoot.Children.Add(_imageTop);
            _imageTop.Visibility = Visibility.Visible;
            //モデルの初期の位置（中央）
            Canvas.SetLeft(_imageTop, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_imageTop, (_LayoutRoot.Height - _imageHeight) / 2);


            //下
            _imageBottom = new Image();
            _imageBottom.Source = _SourceImages[1];
            _imageBottom.Width = _imageWidth;
            _imageBottom.Height = _imageHeight;
            _imageBottom.Stretch = Stretch.Fill;
            _imageBottomProjection = new PlaneProjection { CenterOfRotationZ = _centerOfRotationZ, RotationX = 90 };
            _imageBottom.Projection = _imageBottomProjection;
            // Child order in the layout canvas is top 0, bottom 1, front 2, back 3, left canvas 4,
            // right canvas 5; Rotate3DCube removes faces by these indexes, so adding them in
            // another order would drop the wrong faces.
            _LayoutRoot.Children.Add(_imageBottom);
            _imageBottom.Visibility = Visibility.Visible;
            Canvas.SetLeft(_imageBottom, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_imageBottom, (_LayoutRoot.Height - _imageHeight) / 2);



            //前
            _imageFront = new Image();
            _imageFront.Source = _SourceImages[2];
            _imageFront.Width = _imageWidth;
            _imageFront.Height = _imageHeight;
            _imageFront.Stretch = Stretch.Fill;
            _imageFrontProjection = new PlaneProjection { CenterOfRotationZ = _centerOfRotationZ, RotationX = 0 };
            _imageFront.Projection = _imageFrontProjection;
            _LayoutRoot.Children.Add(_imageFront);
            _imageFront.Visibility = Visibility.Visible;
            Canvas.SetLeft(_imageFront, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_imageFront, (_LayoutRoot.Height - _imageHeight) / 2);
            //初期で背面が見えないように
            Canvas.SetZIndex(_imageFront, 0);


            //背
            _imageBack = new Image();
            _imageBack.Source = _SourceImages[3];
            _imageBack.Width = _imageWidth;
            _imageBack.Height = _imageHeight;
            _imageBack.Stretch = Stretch.Fill;
            // Back starts half a turn about X from the front, on the far side of the cube.
            _imageBackProjection = new PlaneProjection { CenterOfRotationZ = _centerOfRotationZ , RotationX = -180 };
            _imageBack.Projection = _imageBackProjection;
            _LayoutRoot.Children.Add(_imageBack);
            _imageBack.Visibility = Visibility.Visible;
            Canvas.SetLeft(_imageBack, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_imageBack, (_LayoutRoot.Height - _imageHeight) / 2);

            // Left face canvas sits a quarter turn about Y, +90, from the front.
            _gridLeft = new Canvas();
            _gridLeft.Width = _imageWidth;
            _gridLeft.Height = _imageHeight;
            _gridLeftProjection = new PlaneProjection { RotationY = 90, CenterOfRotationZ = _centerOfRotationZ  };
            _gridLeft.Projection = _gridLeftProjection;

            //左
            _imageLeft = new Image();
            _imageLeft.Source = _SourceImages[4];
            _imageLeft.Width = _imageWidth;
            _imageLeft.Height = _imageHeight;
            _imageLeft.Stretch = Stretch.Fill;
            // Centre origin so the in-plane spin turns the image about its own middle.
            _imageLeft.RenderTransformOrigin = new Point(0.5, 0.5);
            _rotateImageLeft = new RotateTransform { Angle = 0 };
            _imageLeft.RenderTransform = _rotateImageLeft;
            _gridLeft.Children.Add(_imageLeft);

            _imageLeft.Visibility = Visibility.Visible;
            // Positions are relative to the wrapping canvas, which is itself centred in the
            // layout.
            Canvas.SetLeft(_imageLeft, 0);
            Canvas.SetTop(_imageLeft, 0);

            _LayoutRoot.Children.Add(_gridLeft);
            Canvas.SetLeft(_gridLeft, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_gridLeft, (_LayoutRoot.Height - _imageHeight) / 2);



            _gridRight = new Canvas();
            _gridRight.Width = _imageWidth;
            _gridRight.Height = _imageHeight;
            // The opposite quarter turn, -90, to the left face.
            _gridRightProjection = new PlaneProjection { RotationY = -90, CenterOfRotationZ = _centerOfRotationZ  };
            _gridRight.Projection = _gridRightProjection;

            //右
            _imageRight = new Image();
            _imageRight.Source = _SourceImages[5];
            _imageRight.Width = _imageWidth;
            _imageRight.Height = _imageHeight;
            _imageRight.Stretch = Stretch.Fill;
            _imageRight.RenderTransformOrigin = new Point(0.5, 0.5);
            _rotateImageRight = new RotateTransform { Angle = 0 };
            _imageRight.RenderTransform = _rotateImageRight;
            _gridRight.Children.Add(_imageRight);

            _imageRight.Visibility = Visibility.Visible;
            Canvas.SetLeft(_imageRight, 0);
            Canvas.SetTop(_imageRight, 0);

            _LayoutRoot.Children.Add(_gridRight);
            Canvas.SetLeft(_gridRight, (_LayoutRoot.Width - _imageWidth) / 2);
            Canvas.SetTop(_gridRight, (_LayoutRoot.Height - _imageHeight) / 2);

        }

        private void InitSourceImage()
        {
        }
        #endregion


        /// <summary>
        /// ImageCubeを回転
        /// </summary>
        public void Rotate3DCube(int Rotateindex)
        {
            // 角度の設定
            _imageTopProjection.RotationY += _rtAngleY;
            // Angles accumulate and are never wrapped back into 0 to 360. The z-index ranges below
            // assume the frames cover exactly one turn, as a step of 360 divided by the frame
            // count does: back RotationY climbs 0 to 360 and the left canvas 90 to 450 in
            // horizontal mode.
            _imageBottomProjection.RotationY += _rtAngleY;
            _imageFrontProjection.RotationY += _rtAngleY;
            _imageBackProjection.RotationY += _rtAngleY;
            _gridLeftProjection.RotationY += _rtAngleY;
            _gridRightProjection.RotationY += _rtAngleY;

            // Only the four faces that ring the X axis tip; the side canvases get no X turn here.
            _imageTopProjection.RotationX += _rtAngleX;
            _imageBottomProjection.RotationX += _rtAngleX;
            _imageFrontProjection.RotationX += _rtAngleX;
            _imageBackProjection.RotationX += _rtAngleX;


            // Instead the side images spin in-plane in opposite senses, left subtracting and right
            // adding the X step; this is zero outside vertical mode.
            _rotateImageLeft.Angle -= _rtAngleX;
            _rotateImageRight.Angle += _rtAngleX;


            //　それぞれの表示する/非表示するwindowはZIndexによって決めている
            switch (Rotateindex)
            {
                // Horizontal mode shows only the four faces around the Y axis. It leaves the front
                // at z-index 0 and puts each other face above it while that face is turned toward
                // the viewer, and below it otherwise. With 12 frames the step is 30, so on the
                // fourth call back RotationY reaches 120, inside 90 to 270, and back is raised to
                // 7.
                case HORIZONTAL:

                    //接続
                    if (_LayoutRoot.Children.Count == 6)
                    {
                        // Only on the first call, while all six are present: top and bottom are
                        // dropped, index 1 before 0, because removing 0 first would shift bottom
                        // into 0 and remove the front instead.
                        _LayoutRoot.Children.RemoveAt(1);
                        _LayoutRoot.Children.RemoveAt(0);
                    }

                    //回転中、背面から見えてしまうため、90-270°の間に裏面が見えないように限る
                    if (_imageBackProjection.RotationY > 90 && _imageBackProjection.RotationY < 270)
                        Canvas.SetZIndex(_imageBack, 7);
                    else
                    Canvas.SetZIndex(_imageBack, -1);

                    //左
                    if (_gridRightProjection.RotationY > -90 && _gridRightProjection.RotationY < 90)
                        Canvas.SetZIndex(_gridRight, 6);
                    else
                        Canvas.SetZIndex(_gridRight, -2);

                    //右
                    if (_gridLeftProjection.RotationY > 270 && _gridLeftProjection.RotationY < 450)
                        Canvas.SetZIndex(_gridLeft, 5);
                    else
                        Canvas.SetZIndex(_gridLeft, -3);


                    break;
                    
                // Vertical mode keeps top, bottom, front and back. Back starts at RotationX -180,
                // so it enters the visible range -90 to 90 after a quarter to three quarters of a
                // turn.
                case VERTICAL:

                    //接続
                    if (_LayoutRoot.Children.Count == 6)
                    {
                        // Removing 5 before 4 drops the right canvas and then the left without
                        // shifting indexes; this happens once, as the count is 4 afterwards.
                        _LayoutRoot.Children.RemoveAt(5);
                        _LayoutRoot.Children.RemoveAt(4);
                    }
                    //上
                    if (_imageTopProjection.RotationX > -90 && _imageTopProjection.RotationX < 90 )
                        Canvas.SetZIndex(_imageTop, 7);
                    else
                        Canvas.SetZIndex(_imageTop, -1);

                    //下
                    if (_imageBottomProjection.RotationX > 270 && _imageBottomProjection.RotationX < 450)
                        Canvas.SetZIndex(_imageBottom, 6);
                    else
                        Canvas.SetZIndex(_imageBottom, -2);

                    //背
                    if (_imageBackProjection.RotationX > -90 && _imageBackProjection.RotationX < 90)
                        Canvas.SetZIndex(_imageBack, 5);
                    else
                        Canvas.SetZIndex(_imageBack, -3);

                    break;

                // All six faces stay, tilted by SetSenseOfRotation, and only back and the two side
                // canvases are restacked. Here the left canvas test uses >= 270, so it is raised
                // from exactly 270, half a turn in.
                case SEEALLSIDE:

                    //前
                    if (_imageBackProjection.RotationY > 90 && _imageBackProjection.RotationY < 270)
                        Canvas.SetZIndex(_imageBack, 7);
                    else
                        Canvas.SetZIndex(_imageBack, -4);


                    //上,左
                    if (_gridRightProjection.RotationY > -90 && _gridRightProjection.RotationY < 90)
                        Canvas.SetZIndex(_gridRight, 6);
                    else
                        Canvas.SetZIndex(_gridRight, -2);

                    //右,下
                    if (_gridLeftProjection.RotationY >= 270 && _gridLeftProjection.RotationY < 450)
                        Canvas.SetZIndex(_gridLeft, 8);
                    else
                        Canvas.SetZIndex(_gridLeft, -3);

                    break;

                // Any other index still turns the faces above but leaves their stacking unchanged.
                default:

                    break;

            }

        }


        /// <summary>
        /// 角度が変わって、Bitmapを取得
        /// </summary>
        /// <returns></returns>
        public WriteableBitmap Get3DCubeEveryChangeAngle()
        {
            // IsChecked is a nullable bool, so a null state skips the background just as true
            // does.
            if (_mainpage.chkIsNoFrame.IsChecked == false)
            {
                // Each call advances to the next background picture, so successive frames cycle
                // through three backgrounds.
                getCurrentBg();
                ImageBrush b = new ImageBrush();
                b.ImageSource = _wbEffect;
                // The brush points at the shared effect bitmap, which getCurrentBg redraws in
                // place on every call.
                _LayoutRoot.Background = b;
            }

            // Snapshot of the layout canvas with no extra transform, taken after the caller's
            // Rotate3DCube has set this frame's angles.
            WriteableBitmap wb = new WriteableBitmap(_LayoutRoot, null);
            wb.Invalidate();

            // A new bitmap object for every call.
            return wb;

        }


        /// <summary>
        /// 選択した回転方向
        /// </summary>
        private int _SelectSenseRotate = 0;

        /// <summary>
        /// Runs only from the constructor, so the combo box is read once; a later change of
        /// selection does not affect this instance.
        /// </summary>
        private void SetSenseOfRotation()
        {
            switch (_mainpage.cboSenseofRotetion.SelectedIndex)
            {
                case HORIZONTAL:
                    // Horizontal mode puts the whole step on Y, e.g. 30 per call for 12 frames.
                    _rtAngleY = _everytimeRotateAngle;
                    _rtAngleX = 0;
                    _SelectSenseRotate = HORIZONTAL;

                    break;

                case VERTICAL:
                    // In vertical mode the side images start unspun; Rotate3DCube then spins them
                    // by the X step.
                    _rotateImageLeft.Angle = 0;
                    _rotateImageRight.Angle = 0;

                    _rtAngleY = 0;
                    _rtAngleX = _everytimeRotateAngle;
                    _SelectSenseRotate = VERTICAL;

                    break;
                
                case SEEALLSIDE:
                    // In see-all-sides mode, fixed X tilts replace the starting angles of the four
                    // ring faces and both side images are turned 45 degrees; only Y then advances
                    // per call.
                    _imageTopProjection.RotationX = -135;
                    _imageBottomProjection.RotationX = -45;
                    _imageFrontProjection.RotationX = 45;
                    _imageBackProjection.RotationX = 135;
                    _rotateImageLeft.Angle = 45;
                    _rotateImageRight.Angle = 45;

                    _rtAngleY = _everytimeRotateAngle;
                    _rtAngleX = 0;
                    _SelectSenseRotate = SEEALLSIDE;

                    break;

                // An unmatched index, such as -1 with nothing selected, keeps the field defaults
                // of 6 degrees on Y and 0 on X.
                default:
                    break;
            }

        }

        #region 背景写真


        /// <summary>
        /// 背景を次々とWriteableBitmapに取得
        /// </summary>
        private void getCurrentBg()
        {
            // Wraps after the third picture, so pictures go 1, 2, 3, 1 and so on across frames.
            if (iCurrentPage > 3) iCurrentPage = 1;
            WriteableBitmap bgPicture = null;
            if (iCurrentPage == 1)
            {
                bgPicture = readResource1();
            }
            else if (iCurrentPage == 2)
            {
                bgPicture = readResource2();
            }
            else if (iCurrentPage == 3)
            {
                bgPicture = readResource3();
            }

            Image bgImage = new Image();
            bgImage.Source = bgPicture;

            int effectWidth = _wbEffect.PixelWidth;
            int effectHeight = _wbEffect.PixelHeight;
            // One transform is reused for every tile; its X and Y are reset before each Render.
            TranslateTransform trans = new TranslateTransform();
            // Tiles the picture from the top-left corner at multiples of its pixel size. For a 400
            // by 300 bitmap and a 128 by 128 picture, X runs 0, 128, 256, 384 and Y 0, 128, 256,
            // giving 12 renders, with the last column and row overhanging the edge.
            for (int i = 0; i < effectHeight; i += bgPicture.PixelHeight)
            {
                trans.Y = i;
                for (int j = 0; j < effectWidth; j += bgPicture.PixelWidth)
                {
                    trans.X = j;
                    _wbEffect.Render(bgImage, trans);  
                }

            }

            // Render calls take effect in the bitmap only once Invalidate runs, so it follows the
            // whole tiling loop.
            _wbEffect.Invalidate();

            iCurrentPage++;
        }

        private WriteableBitmap readResource1()
        {
            // Resource names are the selected effect name with a [1] to [3] .jpg suffix, one
            // method for each picture.
            string url = _strEffectName + "[1].jpg";

            return getbitmap.getResourceBitmap(url);

        }
        private WriteableBitmap readResource2()
        {
            string url = _strEffectName + "[2].jpg";

            return getbitmap.getResourceBitmap(url);
        }
        private WriteableBitmap readResource3()
        {
            string url = _strEffectName + "[3].jpg";

            return getbitmap.getResourceBitmap(url);
        }

        #endregion

    }


}
