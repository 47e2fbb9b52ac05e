// Stand-in of the app's web service: the HTTP side (HttpListener on 127.0.0.1), forms, session cookie, sound and picture files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebService {
	using Rec = Dictionary<string, object>;

	// One request's form fields (repeated names kept), attached files and signed-in user
	public class Req {
		public readonly Dictionary<string, List<string>> Fields = new Dictionary<string, List<string>>();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public string Session;
		public Rec User;

		public void Add(string name, string value) {
			if (!Fields.ContainsKey(name))
				Fields[name] = new List<string>();
			Fields[name].Add(value);
		}
		public string S(string name) { return Fields.ContainsKey(name) && Fields[name].Count > 0 ? Fields[name][0] : ""; }
		public string[] All(string name) { return Fields.ContainsKey(name) ? Fields[name].ToArray() : new string[0]; }
		public bool Has(string name) { return S(name) != ""; }
		public string Need(string name) {
			if (!Has(name))
				throw new Refuse("ERR_missingparameter", "missing parameter " + name);
			return S(name);
		}
		public double D(string name) {
			double d;
			if (!double.TryParse(Need(name), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new Refuse("ERR_badvalue", "bad value of " + name);
			return d;
		}
		public int I(string name, int otherwise) {
			int i;
			return int.TryParse(S(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : otherwise;
		}
		public byte[] File(string name) {
			if (!Files.ContainsKey(name))
				throw new Refuse("ERR_missingparameter", "missing file " + name);
			return Files[name];
		}
		public Rec Me {
			get { return User ?? throw new Refuse("ERR_notsignedin", "not signed in"); }
		}
	}

	public class Server {
		public readonly string BaseUrl;
		public readonly Store Store;
		readonly HttpListener listener = new HttpListener();
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly string[] services = { "application", "channel", "geosound", "group", "playlist", "userparameters", "dictionary", "user" };

		public Server(int port, string seedPath = null) {
			BaseUrl = "http://127.0.0.1:" + port;
			seedPath = seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json");
			Store = new Store(BaseUrl, System.IO.File.ReadAllText(seedPath));
			listener.Prefixes.Add(BaseUrl + "/");
		}

		public void Start() {
			listener.Start();
			new Thread(() => {
				while (listener.IsListening) {
					HttpListenerContext context;
					try {
						context = listener.GetContext();
					} catch (Exception) {
						return;
					}
					ThreadPool.QueueUserWorkItem(_ => Answer(context));
				}
			}) { IsBackground = true }.Start();
		}

		void Answer(HttpListenerContext context) {
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string path = request.Url.AbsolutePath.Trim('/');
			byte[] body = null;
			string type = "application/json";
			try {
				lock (Store) {
					if (path == "picture") {
						body = Picture(request.QueryString);
						type = body != null && body.Length > 3 && body[0] == 0xFF && body[1] == 0xD8 ? "image/jpeg" : "image/png";
					} else if (path.StartsWith("sound/")) {
						byte[] data;
						body = Store.SoundFiles.TryGetValue(Path.GetFileNameWithoutExtension(path), out data) ? data : null;
						type = "audio/wav";
					} else if (services.Contains(path)) {
						Req q = Form(request);
						Cookie cookie = request.Cookies["PHPSESSID"];
						q.Session = cookie != null && Store.Sessions.ContainsKey(cookie.Value) ? cookie.Value : null;
						if (q.Session == null) {
							q.Session = Guid.NewGuid().ToString("N");
							Store.Sessions[q.Session] = null;
							response.AppendHeader("Set-Cookie", "PHPSESSID=" + q.Session + "; Path=/");
						}
						q.User = Store.Users.FirstOrDefault(u => Store.S(u, "userdoi") == Store.Sessions[q.Session]);
						Rec reply = Store.Handle(path, q);
						Console.WriteLine(path + "/" + q.S("action") + " -> " + reply["error"] + (reply.ContainsKey("message") ? " (" + reply["message"] + ")" : ""));
						body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, json));
						type = "application/json; charset=utf-8";
					}
				}
				response.StatusCode = body == null ? 404 : 200;
			} catch (Exception e) {
				Console.WriteLine("error on " + path + ": " + e);
				response.StatusCode = 500;
				body = null;
			}
			body = body ?? Encoding.UTF8.GetBytes("not found");
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			try {
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			} catch (Exception) {
			}
		}

		// <base>/picture?type=<kind>&doi=<doi>&w=<w>&h=<h>: an uploaded picture, else a plain w x h PNG (0 = 64)
		byte[] Picture(System.Collections.Specialized.NameValueCollection query) {
			string kind = query["type"] ?? "", doi = query["doi"] ?? "";
			List<Rec> list = kind.StartsWith("application_") ? Store.Applications : kind.StartsWith("channel_") ? Store.Channels : kind == "geosound_picture" ? Store.GeoSounds
				: kind == "carousel" ? Store.Pictures : kind == "avatar" ? Store.Users : null;
			string key = kind.StartsWith("application_") ? "application_doi" : kind.StartsWith("channel_") ? "channel_doi" : kind == "geosound_picture" ? "geosound_doi"
				: kind == "carousel" ? "picture_doi" : "userdoi";
			if (list == null || !list.Any(r => Store.S(r, key) == doi))
				return null;
			byte[] data;
			if (Store.PictureFiles.TryGetValue(kind + "/" + doi, out data))
				return data;
			int w, h, hash = (kind + doi).Sum(c => c);
			int.TryParse(query["w"], out w);
			int.TryParse(query["h"], out h);
			return Media.Png(w > 0 ? Math.Min(w, 1024) : 64, h > 0 ? Math.Min(h, 1024) : 64, (byte)(hash * 37), (byte)(hash * 91), (byte)(hash * 53));
		}

		// application/x-www-form-urlencoded or multipart/form-data
		static Req Form(HttpListenerRequest request) {
			Req q = new Req();
			byte[] body;
			using (MemoryStream stream = new MemoryStream()) {
				request.InputStream.CopyTo(stream);
				body = stream.ToArray();
			}
			string contentType = request.ContentType ?? "";
			Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
			if (contentType.StartsWith("multipart/form-data") && boundary.Success) {
				foreach (string part in Encoding.Latin1.GetString(body).Split("--" + boundary.Groups[1].Value)) {
					int split = part.IndexOf("\r\n\r\n");
					if (split < 0)
						continue;
					string headers = part.Substring(0, split), content = part.Substring(split + 4);
					if (content.EndsWith("\r\n"))
						content = content.Substring(0, content.Length - 2);
					Match name = Regex.Match(headers, ";\\s*name=\"?([^\";\\r\\n]*)\"?"), file = Regex.Match(headers, ";\\s*filename=");
					byte[] bytes = Encoding.Latin1.GetBytes(content);
					if (!name.Success)
						continue;
					if (file.Success)
						q.Files[name.Groups[1].Value] = bytes;
					else
						q.Add(name.Groups[1].Value, Encoding.UTF8.GetString(bytes));
				}
			} else {
				foreach (string pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries)) {
					int eq = pair.IndexOf('=');
					q.Add(WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1)));
				}
			}
			return q;
		}
	}
}
