// Stand-in for UnityEngine.Networking and the legacy WWW/WWWForm (Unity engine, not available here): real HTTP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Fetches URLs with one shared HttpClient, or reads files for other URLs, behind Unity's WWW
    /// and UnityWebRequest shapes. Callers yield the returned enumerator; each MoveNext polls the
    /// fetch task and, once it ends, copies code, error and bytes into the request. Bundle requests
    /// try a cache keyed by bundle name and hash first.
    /// </summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    public class WWW : IEnumerator
    {
        readonly Task<Networking.WebFetch.Result> task;
        Texture2D m_Texture;

        public WWW(string url)
        {
            task = Networking.WebFetch.Fetch(url, null);
        }

        public byte[] bytes { get; private set; }
        public string error { get; private set; }

        // The size comes from a PNG header; other data gives Unity's 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && error == null && bytes != null)
                {
                    bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
                    m_Texture = png ? new Texture2D(BigEndian(16), BigEndian(20)) : new Texture2D(8, 8);
                }
                return m_Texture;
            }
        }

        int BigEndian(int i) => bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];

        /// <summary>
        /// An empty body here, unlike Unity, where it replaces the given texture's contents with
        /// the downloaded image.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
        }

        public object Current => null;

        public bool MoveNext()
        {
            if (!task.IsCompleted)
            {
                return true;
            }
            bytes = task.Result.data;
            error = task.Result.error;
            return false;
        }

        public void Reset()
        {
        }
    }
}

namespace UnityEngine.Networking
{
    // CARDGAMES_HOST_OVERRIDE ("host:port") sends every http(s) request to that address, same path and query.
    internal static class WebFetch
    {
        internal struct Result
        {
            public long code;
            public byte[] data;
            public string error;
            public bool networkError;
        }

        static readonly HttpClient client = new HttpClient();

        internal static async Task<Result> Fetch(string url, HttpContent body)
        {
            bool http = url.StartsWith("http://") || url.StartsWith("https://");
            try
            {
                if (!http)
                {
                    string path = url.StartsWith("file://") ? "/" + url.Substring(7).TrimStart('/') : url;
                    return new Result { data = await File.ReadAllBytesAsync(path) };
                }
                string host = Environment.GetEnvironmentVariable("CARDGAMES_HOST_OVERRIDE");
                if (!string.IsNullOrEmpty(host))
                {
                    url = "http://" + host + new Uri(url).PathAndQuery;
                }
                using HttpResponseMessage resp = body == null ? await client.GetAsync(url) : await client.PostAsync(url, body);
                int code = (int)resp.StatusCode;
                return new Result
                {
                    code = code,
                    data = await resp.Content.ReadAsByteArrayAsync(),
                    error = code >= 400 ? "HTTP/1.1 " + code + " " + resp.ReasonPhrase : null
                };
            }
            catch (Exception e)
            {
                return new Result { error = http ? "Cannot connect to destination host" : e.Message, networkError = true };
            }
        }
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal string bundleName;
        AssetBundle bundle;

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var handler = (DownloadHandlerAssetBundle)www.downloadHandler;
            if (handler.bundle == null && handler.data != null)
            {
                handler.bundle = AssetBundle.Load(handler.data, handler.bundleName, www.url);
            }
            return handler.bundle;
        }
    }

    public class UnityWebRequestAsyncOperation : IEnumerator
    {
        readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public object Current => null;

        public bool MoveNext() => !request.Poll();

        public void Reset()
        {
        }
    }

    public class UnityWebRequest
    {
        internal string url;
        internal HttpContent body;
        internal Hash128 cacheHash;
        Task<WebFetch.Result> task;
        bool fromCache;
        bool done;

        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { url = uri, body = new FormUrlEncodedContent(formData.fields), downloadHandler = new DownloadHandler() };
        }

        // A bundle request with a valid hash already in the cache is served from it, without the network.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var bundleHandler = downloadHandler as DownloadHandlerAssetBundle;
            byte[] cached = bundleHandler != null ? Caching.Load(bundleHandler.bundleName, cacheHash) : null;
            fromCache = cached != null;
            task = fromCache ? Task.FromResult(new WebFetch.Result { data = cached }) : WebFetch.Fetch(url, body);
            return new UnityWebRequestAsyncOperation(this);
        }

        internal bool Poll()
        {
            if (task == null || !task.IsCompleted)
            {
                return false;
            }
            if (!done)
            {
                done = true;
                WebFetch.Result r = task.Result;
                responseCode = r.code;
                error = r.error;
                isNetworkError = r.networkError;
                // Only an error-free response fills the download handler here; Unity also keeps
                // the body of an HTTP error response.
                if (error == null)
                {
                    downloadHandler.data = r.data;
                    if (downloadHandler is DownloadHandlerAssetBundle b && !fromCache)
                    {
                        Caching.Store(b.bundleName, cacheHash, r.data);
                    }
                }
            }
            return true;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return GetAssetBundle(uri, new Hash128(), 0);
        }

        /// <summary>
        /// The crc argument is ignored here, unlike Unity, which checks a nonzero CRC against the
        /// downloaded bundle.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            string path = uri.Split('?')[0];
            var handler = new DownloadHandlerAssetBundle { bundleName = path.Substring(path.LastIndexOf('/') + 1) };
            return new UnityWebRequest { url = uri, cacheHash = hash, downloadHandler = handler };
        }
    }
}
