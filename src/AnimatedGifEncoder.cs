/*
 * Encodes bitmaps as an animated GIF89a on a stream. Start writes the signature. Each AddFrame
 * passes its frame through the base class's ProcessFrame and getLogoBitmap, maps the pixels onto a
 * fixed 216-color cube and writes them LZW-compressed. Finish writes the trailer. Only the first
 * AddFrame writes the screen size, palette and looping extension, so SetSize and SetRepeat must
 * come before it, while delay and transparency are written with each frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using gifenc;

namespace NGif
{
    public class AnimatedGifEncoder : BaseEffect
    {
        /// <summary>
        /// With 8-bit pixels, code 256 clears the table, 257 ends the data and new codes start at
        /// 258.
        /// </summary>
        private const int ClearCode = 256;
        private const int TransparentIndex = 255;

        private Stream _out;
        private int _width;
        private int _height;
        private int _delay;
        /// <summary>
        /// Below 0 the looping extension is left out; 0 or more is written as the loop count.
        /// </summary>
        private int _repeat = -1;
        private int _effect;
        private bool _isTransparent = false;
        private bool _isFirstFrame = true;

        private MemoryStream _lzwData;
        private int _codeSize;
        private int _nextCode;
        private int _bitBuffer;
        private int _bitCount;

        public AnimatedGifEncoder(UserControl page)
        {
        }

        public void Start(Stream os)
        {
            _out = os;
            WriteString("GIF89a");
        }

        public void SetSize(int w, int h)
        {
            _width = w;
            _height = h;
        }

        //GIF keeps the delay in hundredths of a second
        public void SetDelay(int ms)
        {
            // Math.Round rounds halves to even: 125 ms gives 12 and 135 ms gives 14 hundredths.
            _delay = (int)Math.Round(ms / 10.0);
        }

        //0 repeats for ever
        public void SetRepeat(int iter)
        {
            _repeat = iter;
        }

        //pixels of alpha 0 become the transparent index
        public void SetTransparent(Color c)
        {
            _isTransparent = true;
        }

        public void SetEffect(int effect)
        {
            _effect = effect;
        }

        public void AddFrame(WriteableBitmap frame)
        {
            frame = getLogoBitmap(ProcessFrame(frame));
            // Header blocks are written only here, so size or repeat changes made after the first
            // frame never reach them.
            if (_isFirstFrame)
            {
                WriteScreenAndPalette();
                if (_repeat >= 0)
                    WriteNetscapeExt();
                _isFirstFrame = false;
            }
            WriteGraphicControlExt();
            _out.WriteByte(0x2c);
            WriteShort(0);
            WriteShort(0);
            WriteShort(_width);
            WriteShort(_height);
            _out.WriteByte(0);
            WritePixels(GetIndexedPixels(frame));
        }

        public void Finish()
        {
            _out.WriteByte(0x3b);
            _out.Flush();
        }

        #region 写入各块
        //a fixed palette: 6 levels of red, green and blue
        private void WriteScreenAndPalette()
        {
            WriteShort(_width);
            WriteShort(_height);
            // 0xf7 means a global palette of 2^(7+1) = 256 entries with 8-bit color resolution;
            // background index 0 and no aspect ratio follow.
            _out.WriteByte(0xf7);
            _out.WriteByte(0);
            _out.WriteByte(0);
            for (int i = 0; i < 256; i++)
            {
                // Index i holds red i/36, green i/6%6 and blue i%6, each level times 51: i = 215
                // is white, and 216 to 255 are black.
                _out.WriteByte((byte)(i < 216 ? i / 36 * 51 : 0));
                _out.WriteByte((byte)(i < 216 ? i / 6 % 6 * 51 : 0));
                _out.WriteByte((byte)(i < 216 ? i % 6 * 51 : 0));
            }
        }

        private void WriteNetscapeExt()
        {
            _out.WriteByte(0x21);
            _out.WriteByte(0xff);
            _out.WriteByte(11);
            WriteString("NETSCAPE2.0");
            _out.WriteByte(3);
            _out.WriteByte(1);
            WriteShort(_repeat);
            _out.WriteByte(0);
        }

        private void WriteGraphicControlExt()
        {
            _out.WriteByte(0x21);
            _out.WriteByte(0xf9);
            _out.WriteByte(4);
            //transparent frames restore to the background before the next one
            _out.WriteByte((byte)(_isTransparent ? 0x09 : 0));
            WriteShort(_delay);
            _out.WriteByte((byte)(_isTransparent ? TransparentIndex : 0));
            _out.WriteByte(0);
        }

        private byte[] GetIndexedPixels(WriteableBitmap frame)
        {
            // Positions outside the given bitmap read as 0, so, like pixels with alpha 0, they
            // become the transparent index or 0.
            byte[] indexed = new byte[_width * _height];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    int argb = x < frame.PixelWidth && y < frame.PixelHeight ? frame.Pixels[y * frame.PixelWidth + x] : 0;
                    int alpha = (argb >> 24) & 255;
                    if (alpha == 0)
                        indexed[y * _width + x] = (byte)(_isTransparent ? TransparentIndex : 0);
                    else
                        indexed[y * _width + x] = (byte)(Level(argb >> 16, alpha) * 36 + Level(argb >> 8, alpha) * 6 + Level(argb, alpha));
                }
            }
            return indexed;
        }

        private static int Level(int premultiplied, int alpha)
        {
            // Undoes premultiplication and rounds to the nearest of six levels: channel 64 at
            // alpha 128 gives 64*255/128 = 127, then (127 + 25) / 51 = 2, which is 102.
            return ((premultiplied & 255) * 255 / alpha + 25) / 51;
        }
        #endregion

        #region LZW
        private void WritePixels(byte[] pixels)
        {
            Dictionary<int, int> table = new Dictionary<int, int>();
            _lzwData = new MemoryStream();
            _codeSize = 9;
            _nextCode = ClearCode + 2;
            _bitBuffer = 0;
            _bitCount = 0;

            WriteCode(ClearCode);
            // A frame with no pixels makes this read throw.
            int prefix = pixels[0];
            for (int i = 1; i < pixels.Length; i++)
            {
                int code;
                // The key puts the current code (at most 4095) above the 8-bit pixel, giving one
                // key per prefix and pixel pair.
                if (table.TryGetValue(prefix << 8 | pixels[i], out code))
                {
                    prefix = code;
                    continue;
                }
                WriteCode(prefix);
                // At 4096 codes the table is full: a clear code is written and new codes restart
                // at 258 with 9 bits.
                if (_nextCode < 4096)
                {
                    table[prefix << 8 | pixels[i]] = _nextCode++;
                }
                else
                {
                    WriteCode(ClearCode);
                    table.Clear();
                    _codeSize = 9;
                    _nextCode = ClearCode + 2;
                }
                prefix = pixels[i];
            }
            WriteCode(prefix);
            WriteCode(ClearCode + 1);
            if (_bitCount > 0)
                _lzwData.WriteByte((byte)_bitBuffer);

            // Minimum code size 8, then the data in sub-blocks of at most 255 bytes, each after
            // its length byte, then 0: 600 bytes are written as 255, 255 and 90.
            _out.WriteByte(8);
            byte[] data = _lzwData.ToArray();
            for (int i = 0; i < data.Length; i += 255)
            {
                int length = Math.Min(255, data.Length - i);
                _out.WriteByte((byte)length);
                _out.Write(data, i, length);
            }
            _out.WriteByte(0);
        }

        //least significant bit first; the code size grows once the next code needs it
        private void WriteCode(int code)
        {
            _bitBuffer |= code << _bitCount;
            _bitCount += _codeSize;
            while (_bitCount >= 8)
            {
                _lzwData.WriteByte((byte)_bitBuffer);
                _bitBuffer >>= 8;
                _bitCount -= 8;
            }
            // The width grows after a write once the next free code no longer fits, up to 12, so
            // the clear code at 4096 is still written in 12 bits.
            if (_nextCode >= 1 << _codeSize && _codeSize < 12)
                _codeSize++;
        }
        #endregion

        private void WriteShort(int value)
        {
            _out.WriteByte((byte)value);
            _out.WriteByte((byte)(value >> 8));
        }

        private void WriteString(string s)
        {
            for (int i = 0; i < s.Length; i++)
                _out.WriteByte((byte)s[i]);
        }
    }
}
