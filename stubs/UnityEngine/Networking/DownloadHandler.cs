// Stand-in for the download handlers of UnityEngine.Networking: they keep the bytes a request
// read, and give them as text, as a Texture2D (sized from its PNG or JPEG header, else 2x2) or
// as an AudioClip named after the file.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
    public class DownloadHandler : IDisposable {
        public byte[] data { get; private set; }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }

        internal void Receive(byte[] bytes) { data = bytes; }

        public void Dispose() { }

        internal static T ContentOf<T>(UnityWebRequest www) where T : DownloadHandler {
            if (www == null) { throw new ArgumentNullException("www"); }
            if (!(www.downloadHandler is T handler)) { throw new InvalidOperationException("The request has no " + typeof(T).Name); }
            if (!www.isDone || www.isNetworkError) { throw new InvalidOperationException("The request failed or has not finished: " + www.error); }
            return handler;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler {
        Texture2D _texture;

        public Texture2D texture {
            get {
                if (_texture == null && data != null) {
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(data);
                }
                return _texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) { return ContentOf<DownloadHandlerTexture>(www).texture; }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler {
        readonly string name;
        AudioClip _audioClip;

        /// <summary>
        /// audioType is ignored in this stub, whereas Unity uses it to choose how to decode the
        /// audio.
        /// </summary>
        public DownloadHandlerAudioClip(string uri, AudioType audioType) {
            name = Path.GetFileNameWithoutExtension((uri ?? "").Replace('\\', '/'));
        }

        public AudioClip audioClip {
            get {
                // The clip carries only its name and no decoded samples, unlike Unity, whose
                // handler decodes the downloaded audio into the clip.
                if (_audioClip == null && data != null) { _audioClip = new AudioClip { name = name }; }
                return _audioClip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) { return ContentOf<DownloadHandlerAudioClip>(www).audioClip; }
    }
}
