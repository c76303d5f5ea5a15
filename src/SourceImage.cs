/*
 * Bundles a stream, a file name and a WriteableBitmap into one mutable object whose properties
 * read and write their backing fields directly.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace GifWebcamEffect
{
    /// <summary>
    /// No constructor sets the fields, so all three stay null until assigned, and nothing here
    /// keeps them consistent with one another.
    /// </summary>
    public class SourceImage
    {
        private Stream _src;
        private string _filename;
        private WriteableBitmap _wb;

        public Stream Src
        {
            get
            {
                return this._src;
            }
            set
            {
                this._src = value;
            }
        }
        public string Filename
        {
            get
            {
                return this._filename;
            }
            set
            {
                this._filename = value;
            }
        }
        public WriteableBitmap Wb
        {
            get
            {
                return this._wb;
            }
            set
            {
                this._wb = value;
            }
        }
    }
}
