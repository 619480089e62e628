// Stand-in for the Unity engine: WWW, a real fetch of file:// (at once) and http(s):// (on a background task) URLs, GET or POST (form or raw bytes with headers).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IEngineWaitable
	{
		static readonly HttpClient client = new HttpClient();

		volatile bool done;
		byte[] data;
		string failure;
		AssetBundle bundle;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, new Hashtable { { "Content-Type", "application/x-www-form-urlencoded" } }) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			this.url = url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				failure = "Malformed URL: " + url;
				done = true;
			}
			else if (uri.IsFile)
			{
				try { data = File.ReadAllBytes(uri.LocalPath); }
				catch (Exception e) { failure = "Couldn't open file " + uri.LocalPath + ": " + e.Message; }
				done = true;
			}
			else Task.Run(() => Fetch(uri, postData, headers));
		}

		async Task Fetch(Uri uri, byte[] postData, Hashtable headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
				{
					foreach (DictionaryEntry h in headers)
					{
						string name = h.Key.ToString(), value = Convert.ToString(h.Value);
						if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;	// set from the body
						if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null) request.Content.Headers.TryAddWithoutValidation(name, value);
					}
				}
				HttpResponseMessage response = await client.SendAsync(request);
				data = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				failure = (e.InnerException ?? e).Message;
			}
			done = true;
		}

		/// <summary>
		/// The version is ignored and nothing is cached here; each call is a plain new download,
		/// unlike Unity, which reuses a cached copy of that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps straight from 0 to 1 on completion here, unlike Unity, which reports fractional
		/// progress while downloading.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? failure : null; } }

		public string text
		{
			get
			{
				if (!done || data == null) return string.Empty;
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		// Downloaded data is never a real Unity bundle here: a finished download gives a bundle holding nothing.
		public AssetBundle assetBundle
		{
			get
			{
				if (!done || failure != null) return null;
				if (bundle == null) bundle = new AssetBundle();
				return bundle;
			}
		}

		bool IEngineWaitable.keepWaiting { get { return !done; } }
	}
}
