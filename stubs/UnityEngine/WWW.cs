// Stand-in of the Unity engine (host): WWW (real HTTP GET/POST and file:// reads on a background task, shared cookies) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true });
		internal static int pending;
		internal static readonly AutoResetEvent signal = new AutoResetEvent(false);
		readonly CancellationTokenSource cts = new CancellationTokenSource();
		volatile bool done;
		volatile float prog;
		byte[] data;
		string err;
		Texture2D tex;

		public string url { get; }
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1 : prog; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? data : null; } }
		public string text { get { return data == null || !done ? "" : Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		/// <summary>
		/// texture is a blank 2x2 Texture2D whatever was downloaded, whereas Unity decodes the
		/// received PNG or JPG bytes into it.
		/// </summary>
		public Texture2D texture { get { return tex ?? (tex = new Texture2D(2, 2)); } }
		public override bool keepWaiting { get { return !done; } }

		public WWW(string url) : this(url, (HttpContent)null) { }
		public WWW(string url, WWWForm form) : this(url, form.ToContent()) { }

		WWW(string url, HttpContent content) {
			this.url = url;
			Interlocked.Increment(ref pending);
			Task.Run(async () => {
				try {
					if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) data = File.ReadAllBytes(new Uri(url).LocalPath);
					else await Fetch(content);
				} catch (Exception e) {
					err = e.Message;
				} finally {
					done = true;
					Interlocked.Decrement(ref pending);
					signal.Set();
				}
			});
		}

		async Task Fetch(HttpContent content) {
			using var req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
			using var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
			long? total = resp.Content.Headers.ContentLength;
			using var stream = await resp.Content.ReadAsStreamAsync(cts.Token);
			var ms = new MemoryStream();
			var buf = new byte[65536];
			int n;
			while ((n = await stream.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0) {
				ms.Write(buf, 0, n);
				if (total > 0) prog = Math.Min(1f, (float)ms.Length / total.Value);
			}
			data = ms.ToArray();
			if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
		}

		public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip { source = this }; }
		public void Dispose() { if (!done) cts.Cancel(); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	public class WWWForm {
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) {
			files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		internal HttpContent ToContent() {
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var m = new MultipartFormDataContent();
			foreach (var f in fields) m.Add(new StringContent(f.Value ?? "", Encoding.UTF8), "\"" + f.Key + "\"");
			foreach (var f in files) {
				var b = new ByteArrayContent(f.data ?? new byte[0]);
				b.Headers.ContentType = MediaTypeHeaderValue.Parse(f.mime);
				b.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + f.name + "\"", FileName = "\"" + f.file + "\"" };
				m.Add(b);
			}
			return m;
		}
	}
}
