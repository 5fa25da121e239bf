// Stand-in for UnityEngine.Networking.UnityWebRequest: the game only fetches local files
// ("file://" URLs or plain paths), so SendWebRequest reads the file at once and hands back an
// operation that is already done; a missing or unreadable file is a connection error.
using System;
using System.IO;

namespace UnityEngine.Networking {
    public class UnityWebRequest : IDisposable {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, DownloadHandler downloadHandler) {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (isDone) { throw new InvalidOperationException("UnityWebRequest has already been sent"); }
            try {
                var bytes = File.ReadAllBytes(LocalPath(url));
                if (downloadHandler != null) { downloadHandler.Receive(bytes); }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) {
                isNetworkError = true;
                error = "Cannot connect to destination host (" + e.Message + ")";
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation(this);
        }

        /// <summary>
        /// An empty body in this stub, whereas Unity's UnityWebRequest.Dispose frees the native
        /// request and, by default, disposes its download handler too.
        /// </summary>
        public void Dispose() { }

        // Turns "file:///C:/x", "file:////home/x", "file:///home/x" or a plain path into a path.
        internal static string LocalPath(string url) {
            if (url == null) { throw new ArgumentException("no URL"); }
            var path = url;
            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) {
                path = path.Substring(5).TrimStart('/', '\\');
                bool drive = path.Length >= 2 && path[1] == ':';
                if (!drive && !OperatingSystem.IsWindows()) { path = "/" + path; }
                if (!File.Exists(path)) {
                    var unescaped = Uri.UnescapeDataString(path);
                    if (File.Exists(unescaped)) { path = unescaped; }
                }
            }
            return path;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) {
            webRequest = request;
            isDone = true;
        }
    }

    public static class UnityWebRequestTexture {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, new DownloadHandlerTexture()); }
    }

    public static class UnityWebRequestMultimedia {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType)); }
    }
}
