// Stand-in for the engine's WWW (HTTP requests through HttpClient, yieldable in coroutines) and WWWForm.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, fieldName + ".dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? fieldName, mimeType ?? "application/octet-stream"));
		}

		internal HttpContent ToContent()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent m = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields) m.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
			foreach (Tuple<string, byte[], string, string> f in files)
			{
				ByteArrayContent c = new ByteArrayContent(f.Item2);
				c.Headers.TryAddWithoutValidation("Content-Type", f.Item4);
				m.Add(c, f.Item1, f.Item3);
			}
			return m;
		}
	}

	public sealed class WWW : YieldInstruction, IDisposable
	{
		static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

		readonly string _url;
		volatile bool _done;
		byte[] _bytes = new byte[0];
		string _error;
		Dictionary<string, string> _headers = new Dictionary<string, string>();
		AssetBundle _bundle;
		Texture2D _texture;

		public WWW(string url) { _url = url; Start(null); }
		public WWW(string url, WWWForm form) { _url = url; Start(form == null ? null : form.ToContent()); }
		public WWW(string url, byte[] postData) { _url = url; Start(postData == null ? null : new ByteArrayContent(postData)); }

		WWW(string url, AssetBundle bundle) { _url = url; _bundle = bundle; _done = true; }

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// The version argument is ignored in this stub, unlike Unity, which uses it to decide
			// whether a cached bundle can be reused.
			AssetBundle b = AssetBundle.FindByUrl(url);
			if (b != null) return new WWW(url, b);
			return new WWW(url);
		}

		internal override bool keepWaiting { get { return !_done; } }

		public string url { get { return _url; } }
		public bool isDone { get { return _done; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 when the request ends in this stub, while Unity
		/// reports the values in between during the download.
		/// </summary>
		public float progress { get { return _done ? 1f : 0f; } }
		public string error { get { return _done ? _error : null; } }
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
		public Dictionary<string, string> responseHeaders { get { return _done ? _headers : new Dictionary<string, string>(); } }

		public string text
		{
			get
			{
				if (!_done) return string.Empty;
				byte[] b = _bytes;
				int start = (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) ? 3 : 0;
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}

		public Texture2D texture
		{
			get
			{
				// The texture is made once and then kept in this stub, whereas Unity allocates a
				// new Texture2D on each read of texture.
				if (_texture == null)
				{
					_texture = new Texture2D(2, 2);
					if (_done) _texture.LoadImage(_bytes);
				}
				return _texture;
			}
		}

		/// <summary>
		/// Gives the same readable texture as texture in this stub, whereas Unity's
		/// textureNonReadable gives a texture whose pixels cannot be read back.
		/// </summary>
		public Texture2D textureNonReadable { get { return texture; } }

		public AssetBundle assetBundle
		{
			get
			{
				if (_bundle == null && _done) _bundle = AssetBundle.FindByUrl(_url);
				return _bundle;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (tex != null && _done) tex.LoadImage(_bytes);
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Dispose aborts a request still in
		/// progress and frees its resources.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '+') bytes.Add((byte)' ');
				else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else bytes.AddRange(e.GetBytes(c.ToString()));
			}
			return e.GetString(bytes.ToArray());
		}

		// OGAT_SERVICES set: http(s)://host[:port]/path?q (or a scheme-less host[:port]/path?q) goes to OGAT_SERVICES/host/path?q.
		internal static string MapUrl(string url)
		{
			string u = url ?? string.Empty;
			if (!u.Contains("://")) u = "http://" + u;
			string services = Environment.GetEnvironmentVariable("OGAT_SERVICES");
			if (string.IsNullOrEmpty(services)) return u;
			Uri parsed;
			if (!Uri.TryCreate(u, UriKind.Absolute, out parsed)) return u;
			return services.TrimEnd('/') + "/" + parsed.Host + parsed.PathAndQuery;
		}

		void Start(HttpContent content)
		{
			string target = MapUrl(_url);
			Task.Run(async () =>
			{
				try
				{
					HttpRequestMessage req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, target);
					if (content != null) req.Content = content;
					using (HttpResponseMessage resp = await _http.SendAsync(req).ConfigureAwait(false))
					{
						byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						Dictionary<string, string> h = new Dictionary<string, string>();
						h["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Content.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
						_bytes = body;
						_headers = h;
						if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
				catch (Exception ex)
				{
					Exception inner = ex;
					while (inner.InnerException != null) inner = inner.InnerException;
					_error = inner.Message;
				}
				finally
				{
					_done = true;
				}
			});
		}
	}
}
