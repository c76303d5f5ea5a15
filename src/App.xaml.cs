/*
 * Creates the application, hooks Startup so that a new MainPage becomes the root visual, and holds
 * app-wide fields: the UI strings, a login flag and a logo bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GifWebcamEffect
{
    public partial class App : Application
    {
        public ResourcesStrings _ResourcesStrings = new ResourcesStrings();
        public bool App_LoginState = false;
        public WriteableBitmap App_Logobitmap = null;

        public App()
        {
            this.Startup += this.Application_Startup;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
