/*
 * Shows a child window holding a 500 by 400 web browser, which loads the portal's second page when
 * bIsSecondPage is true and its first page otherwise.
 */
using System;
using System.Windows.Controls;

namespace GifWebcamEffect
{
    public class Advertisement : ChildWindow
    {
        public Advertisement(bool bIsSecondPage, MainPage mainPage)
        {
            WebBrowser webBrowser = new WebBrowser();
            webBrowser.Width = 500;
            webBrowser.Height = 400;
            this.Content = webBrowser;

            if (bIsSecondPage)
                webBrowser.Navigate(new Uri("http://www.portal.example/myoindex2.php?pcode=gifwebcameffect"));
            else
                webBrowser.Navigate(new Uri("http://www.portal.example/myoindex.php?pcode=gifwebcameffect"));
        }
    }
}
