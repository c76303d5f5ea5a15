// Stand-in for Silverlight 5's WebClient, IsolatedStorageSettings and XNA's SoundEffect: only the
// members the project uses. WebClient goes over real HTTP (HttpClient, which follows http_proxy)
// and raises every completion later on the UI thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Silverlight;

namespace System.Net
{
    public class WebClient
    {
        private static HttpClient _http = new HttpClient();

        public event OpenReadCompletedEventHandler OpenReadCompleted;
        public event OpenWriteCompletedEventHandler OpenWriteCompleted;
        public event WriteStreamClosedEventHandler WriteStreamClosed;

        public void OpenReadAsync(Uri address)
        {
            ConcurrentQueue<Action> queue = Plugin.Queue;
            _http.GetByteArrayAsync(address).ContinueWith(t => queue.Enqueue(() =>
            {
                // On failure Result is null here, while reading Result of a failed Silverlight
                // operation throws a TargetInvocationException that wraps Error.
                if (OpenReadCompleted != null)
                    OpenReadCompleted(this, new OpenReadCompletedEventArgs { Error = Failure(t), Result = t.IsFaulted ? null : new MemoryStream(t.Result) });
            }));
        }

        // The stream handed on POSTs its bytes when it is closed.
        public void OpenWriteAsync(Uri address)
        {
            Stream stream = new UploadStream(this, address);
            Plugin.Post(() =>
            {
                if (OpenWriteCompleted != null)
                    OpenWriteCompleted(this, new OpenWriteCompletedEventArgs { Result = stream });
            });
        }

        /// <summary>
        /// Silverlight's CancelAsync stops a pending request and reports it as cancelled; this stub
        /// does nothing, so a started download or upload still completes and raises its event.
        /// </summary>
        public void CancelAsync()
        {
        }

        private static Exception Failure(Task task)
        {
            return task.IsFaulted ? task.Exception.InnerException : null;
        }

        private class UploadStream : MemoryStream
        {
            private WebClient _client;
            private Uri _address;

            public UploadStream(WebClient client, Uri address)
            {
                _client = client;
                _address = address;
            }

            protected override void Dispose(bool disposing)
            {
                if (_client != null)
                {
                    WebClient client = _client;
                    _client = null;
                    ConcurrentQueue<Action> queue = Plugin.Queue;
                    _http.PostAsync(_address, new ByteArrayContent(ToArray())).ContinueWith(t => queue.Enqueue(() =>
                    {
                        Exception error = Failure(t) ?? (t.Result.IsSuccessStatusCode ? null : new WebException(t.Result.StatusCode.ToString()));
                        if (client.WriteStreamClosed != null)
                            client.WriteStreamClosed(client, new WriteStreamClosedEventArgs { Error = error });
                    }));
                }
                base.Dispose(disposing);
            }
        }
    }

    public class OpenReadCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        public Stream Result { get; internal set; }
    }

    public class OpenWriteCompletedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        public Stream Result { get; internal set; }
    }

    public class WriteStreamClosedEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public delegate void OpenWriteCompletedEventHandler(object sender, OpenWriteCompletedEventArgs e);

    public delegate void WriteStreamClosedEventHandler(object sender, WriteStreamClosedEventArgs e);
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Values live only in this process's memory and nothing is written to isolated storage, unlike
    /// Silverlight, where these settings persist between runs.
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static IsolatedStorageSettings _applicationSettings = new IsolatedStorageSettings();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings; }
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    // No speaker here: playing prints a line.
    public class SoundEffect
    {
        private byte[] _wave;

        public static SoundEffect FromStream(Stream stream)
        {
            MemoryStream wave = new MemoryStream();
            stream.CopyTo(wave);
            return new SoundEffect { _wave = wave.ToArray() };
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(_wave.Length);
        }
    }

    public class SoundEffectInstance
    {
        private int _bytes;

        internal SoundEffectInstance(int bytes)
        {
            _bytes = bytes;
        }

        public void Play()
        {
            Console.WriteLine("sound played (" + _bytes + " bytes)");
        }
    }
}
