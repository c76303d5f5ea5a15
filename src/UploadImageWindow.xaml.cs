/*
 * Uploads an image stream to a web service through an asynchronous WebClient write while a timer
 * animates a progress bar, then offers a link to the user's gallery page. On load, SetRandName
 * builds a .gif name from the time plus random letters, and UploadFile opens the request. When the
 * request stream opens, PushData copies the data into it. The bar is not tied to bytes sent: the
 * timer steps it toward the stream length, and web_WriteStreamClosed fills it at the end. The same
 * file defines BaseEffect, a pass-through frame effect that can stamp a logo into a frame's
 * corner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;
using System.IO;
using System.Windows.Browser;

namespace GifWebcamEffect
{
    
    public partial class UploadImageWindow : ChildWindow 
    {
        DispatcherTimer	_Progressbartimer = new DispatcherTimer();
        double _ProBarCurValue = 0;
        Random rand = null;
        string _strFileName = "";
        Stream _streamData = null;
        string _strUploadNameSuffix = "";

        public string _strUserName = "";
        public string _strPassword = "";
        public UploadImageWindow(int irand,Stream stream,string strUserName,string strPassword)
        {
            InitializeComponent();
            _Progressbartimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            _Progressbartimer.Tick += new EventHandler(_Progressbartimer_Tick);

            // Seeding with irand makes the three letters of the file name repeat for the same
            // seed.
            rand = new Random(irand);
            _streamData = stream;

            _strUserName = strUserName;
            _strPassword = strPassword;
    
            Title = (Application.Current as App)._ResourcesStrings.strUploadTitle;
        }
        void _Progressbartimer_Tick(object sender, EventArgs args)
        {
            if (_ProBarCurValue >= progressBar1.Maximum)
            {
                _Progressbartimer.Stop();
            }
            else
            {
                // The bar adds 1024 per 300 ms tick until it is within 35840 of Maximum, then 256,
                // so it slows near the end. For a 100000-byte stream it moves fast until the value
                // passes 64160.
                if (_ProBarCurValue > (progressBar1.Maximum - (35 * 1024)))
                     _ProBarCurValue += 256;
                else
                    _ProBarCurValue += 1024;
                progressBar1.Value = _ProBarCurValue;
               
            }
        }
     
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {          
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            stackPanel1.Visibility = Visibility.Collapsed;
            SetRandName();
            UploadFile(_strFileName, _streamData);
            // Length is read after UploadFile returns, which is fine because the stream is closed
            // only later, in the OpenWriteCompleted callback.
            progressBar1.Maximum = _streamData.Length;
            _ProBarCurValue = 0;
            progressBar1.Value = _ProBarCurValue;

        }
        /// <summary>
        /// The user name goes in the path and the generated file name in the query. The callback
        /// copies the data and closes both streams; on error it stops the timer and still closes
        /// the source.
        /// </summary>
        private void UploadFile(string fileName,Stream data)
        {		 
            UriBuilder builder = new UriBuilder("http://www.socialgalleries.example/social-galleries/index.php/uploader/"+_strUserName+"/?");
            builder.Query = string.Format("filename={0}", fileName);
            WebClient web = new WebClient();
            web.OpenWriteCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    PushData(data, e.Result);
                    e.Result.Close();
                }
                else
                    _Progressbartimer.Stop();
                data.Close();
            };
            web.WriteStreamClosed += new WriteStreamClosedEventHandler(web_WriteStreamClosed);
            web.OpenWriteAsync(builder.Uri);
            _Progressbartimer.Start();
        }

        /// <summary>
        /// If the close reports an error, the bar stays where it is. Otherwise the bar is filled,
        /// the result panel shows the gallery address for _strUserName, and button1 is enabled.
        /// </summary>
        void web_WriteStreamClosed(object sender, WriteStreamClosedEventArgs args)
        {
            ((WebClient)sender).CancelAsync();
            if (args.Error != null)
            {
                _Progressbartimer.Stop();
                return;
            }
     
            stackPanel1.Visibility = Visibility.Visible ;

            _ProBarCurValue = progressBar1.Maximum;
            progressBar1.Value = _ProBarCurValue;
            textBox1.Text = "http://www.socialgalleries.example/social-galleries/index.php/" + _strUserName;
            button1.IsEnabled = true;
            return;
           
        }
        /// <summary>
        /// The copy runs until Read returns 0 and writes only the bytes read in each pass, so the
        /// last partial chunk is not padded.
        /// </summary>
        private void PushData(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        /// <summary>
        /// Year, month, day, hour, minute, second and millisecond are joined without separators or
        /// padding, followed by three letters and ".gif"; for example, indexes 3, 2 and 1 add
        /// "dca".
        /// </summary>
        private void SetRandName()
        {
            int ms = System.DateTime.Now.Millisecond;
            int ss=System.DateTime.Now.Second;
            int mm = System.DateTime.Now.Minute;
            int hh = System.DateTime.Now.Hour;
            int MM = System.DateTime.Now.Month;
            int yy = System.DateTime.Now.Year;
            int dd = System.DateTime.Now.Day;
            _strFileName = yy.ToString() + MM.ToString() + dd.ToString() + hh.ToString() + mm.ToString() + ss.ToString() + ms.ToString();
            AddLetter(rand.Next(1, 10));
            AddLetter(rand.Next(1, 10));
            AddLetter(rand.Next(1, 10));
            _strFileName += ".gif";
        }
        private void AddSuffix()
        {
            if (_strUploadNameSuffix == "")
                return;
            string strUploadName = _strUploadNameSuffix.ToLower();
            _strFileName += "-";
            if (strUploadName.Length > 20)
                strUploadName = strUploadName.Substring(0, 20);
            
            String strShowPreName = "";
            for (int i = 0; i < strUploadName.Length; i++)
            {
                Int32 iKey = Convert.ToInt32(strUploadName[i]);
                if ((iKey >= 48 && iKey <= 57)
                    || (iKey >= 97 && iKey <= 122))
                {
                    strShowPreName += _strUploadNameSuffix[i];
                }
                else
                    strShowPreName += '-';
            }
            _strFileName += strShowPreName;
        }

        /// <summary>
        /// Maps an index to one lowercase letter, e.g. 1 to "a" and 5 to "f"; an index outside the
        /// listed cases adds nothing.
        /// </summary>
        private void AddLetter(int iIndex)
        {
            switch (iIndex)
            {
                case 1:
                    _strFileName += "a";
                    break;

                case 2:
                    _strFileName += "c";
                    break;

                case 3:
                    _strFileName += "d";
                    break;

                case 4:
                    _strFileName += "e";
                    break;

                case 5:
                    _strFileName += "f";
                    break;

                case 6:
                    _strFileName += "g";
                    break;

                case 7:
                    _strFileName += "h";
                    break;

                case 8:
                    _strFileName += "i";
                    break;

                case 9:
                    _strFileName += "j";
                    break;

                case 10:
                    _strFileName += "k";
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Outside the browser, navigation goes through MyHyperlinkButton.ClickMe; inside it,
        /// HtmlPage opens the address in a new window. The dialog then closes with true.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser==true)
            {
                MyHyperlinkButton myHyp = new MyHyperlinkButton();
                myHyp.NavigateUri = new Uri(textBox1.Text);
                myHyp.TargetName = "_blank";
                myHyp.ClickMe();
            }
            else
                HtmlPage.Window.Navigate(new Uri(textBox1.Text), "_blank");
            DialogResult = true;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }
    }


}
namespace gifenc
{
    /// <summary>
    /// ProcessFrame returns the frame unchanged unless a subclass overrides it, and getLogoBitmap
    /// overlays logo_bitmap when one is set.
    /// </summary>
    public class BaseEffect
    {
        
        public BaseEffect()
        {
        }

        public virtual WriteableBitmap ProcessFrame(WriteableBitmap bmp)
        {
            return bmp;
        }
        /// <summary>
        /// Renders the logo into the frame's bottom-right corner and returns the same, modified
        /// frame. A wider logo is scaled to the frame width, keeping its aspect ratio: a 200x50
        /// logo on a 160x120 frame becomes 160x40 at offset (0, 80). Only width is checked. The
        /// final Invalidate makes the rendered logo show in the pixels.
        /// </summary>
        protected WriteableBitmap getLogoBitmap(WriteableBitmap frame)
        {
            if (logo_bitmap != null)
            {
                frame.Invalidate();

                Image logo = new Image();
                logo.Source = logo_bitmap;
                logo.Width = logo_bitmap.PixelWidth;
                logo.Height = logo_bitmap.PixelHeight;
                if (logo_bitmap.PixelWidth > frame.PixelWidth)
                {
                    logo.Width = frame.PixelWidth;
                    logo.Height = (double)frame.PixelWidth / logo_bitmap.PixelWidth * logo_bitmap.PixelHeight;
                }
                TranslateTransform logoOffset = new TranslateTransform();
                logoOffset.X = frame.PixelWidth - logo.Width;
                logoOffset.Y = frame.PixelHeight - logo.Height;

                frame.Render(logo, logoOffset);
                frame.Invalidate();
            }
            return frame;
        }
        
        /// <summary>
        /// While this is null, no logo is drawn and frames pass through untouched.
        /// </summary>
        public WriteableBitmap logo_bitmap = null;
    }
}
