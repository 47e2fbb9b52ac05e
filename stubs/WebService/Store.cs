// Stand-in of the app's web service: the store (seeded from seed.json, changed by the requests) and its list helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WebService {
	using Rec = Dictionary<string, object>;

	public class Refuse : Exception {
		public readonly string Code;
		public Refuse(string code, string message) : base(message) { Code = code; }
	}

	public partial class Store {
		public readonly string Base;
		public List<Rec> Applications, Channels, GeoSounds, Users, Shares, Groups, Playlists, Pictures, Library, Words;
		public readonly List<Rec> History = new List<Rec>();
		public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
		public readonly Dictionary<string, byte[]> SoundFiles = new Dictionary<string, byte[]>();
		public readonly Dictionary<string, byte[]> PictureFiles = new Dictionary<string, byte[]>();
		int counter = 100;

		public Store(string baseUrl, string seedText) {
			Base = baseUrl;
			var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			Rec seed;
			using (JsonDocument doc = JsonDocument.Parse(seedText.Replace("{base}", baseUrl), options))
				seed = (Rec)Plain(doc.RootElement);
			List<Rec> Read(string key) => ((List<object>)seed[key]).Cast<Rec>().ToList();
			Users = Read("users");
			Applications = Read("applications").Select(a => Merge(AppDefaults(S(a, "application_doi")), a)).ToList();
			Channels = Read("channels").Select(c => Merge(ChannelDefaults(), c)).ToList();
			GeoSounds = Read("geosounds").Select(g => Merge(GeoDefaults(), g)).ToList();
			foreach (Rec g in GeoSounds.Where(g => !g.ContainsKey("source_latitude"))) {
				g["source_latitude"] = g["latitude"];
				g["source_longitude"] = g["longitude"];
			}
			Shares = Read("shares");
			Groups = Read("groups");
			Playlists = Read("playlists");
			Pictures = Read("pictures");
			Library = Read("library");
			Words = new List<Rec>();
			foreach (Rec e in Read("dictionary"))
				foreach (string lang in new[] { "fr", "en", "nl", "fi" })
					if (e.ContainsKey(lang))
						Words.Add(new Rec { ["ident"] = e["ident"], ["context"] = e["kind"], ["lang"] = lang, ["str"] = e[lang], ["_kind"] = e["kind"], ["_wlDoi"] = S(e, "_wlDoi") });
			foreach (Rec g in GeoSounds)
				if (S(g, "geosound_soundfile") != "")
					SoundFiles[Path.GetFileNameWithoutExtension(S(g, "geosound_soundfile"))] = Media.Wav(N(g, "geosound_duration"), 330 + 40 * SoundFiles.Count);
			foreach (Rec s in Library)
				SoundFiles[S(s, "sounddoi")] = Media.Wav(N(s, "seconds"), 500);
			Register();
		}

		static object Plain(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Plain).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		static Rec Merge(Rec defaults, Rec values) {
			foreach (var kv in values)
				defaults[kv.Key] = kv.Value;
			return defaults;
		}

		static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
		string NewDoi(string prefix) { return prefix + (++counter).ToString(CultureInfo.InvariantCulture); }

		Rec AppDefaults(string doi) {
			Func<string, string> pic = kind => Base + "/picture?type=" + kind + "&doi=" + doi;
			return new Rec {
				["application_doi"] = doi, ["application_wlDoi"] = doi, ["application_title"] = "", ["application_author"] = "", ["application_subtitle"] = "",
				["application_location"] = "", ["application_abstract"] = "", ["application_category"] = "", ["application_codecategory"] = "",
				["application_categoryId"] = 0L, ["application_refreshrate"] = 10L, ["application_icon"] = pic("application_icon"),
				["application_iconbackground"] = pic("application_iconbackground"), ["application_iconmenu"] = pic("application_iconmenu"),
				["application_iconbackground_opacity"] = 0.7, ["application_displaypad"] = "1", ["application_displaygeosoundlist"] = "1",
				["application_stopsound"] = "0", ["application_autoopenchannelpanel"] = "0", ["application_autoopenleftmenu"] = "1", ["application_new"] = "0",
				["application_menu_hrtf"] = "1", ["application_menu_legal"] = "1", ["application_menu_agreement"] = "1",
				["application_panelcontentcolor_title"] = "255,255,255,255", ["application_panelcontentcolor_subtitle"] = "106,106,106,255",
				["application_panelcontentcolor_author"] = "106,106,106,255", ["application_panelcontentcolor_description"] = "255,255,255,255"
			};
		}

		Rec ChannelDefaults() {
			return new Rec {
				["channel_doi"] = "", ["channel_wlDoi"] = "", ["channel_title"] = "", ["channel_maintitle"] = "", ["channel_subtitle"] = "", ["channel_duration"] = 0L,
				["channel_location"] = "", ["channel_description"] = "", ["channel_color"] = "0,255,255,80",
				["local_panelcontentcolor_title"] = "255,255,255,255", ["local_panelcontentcolor_subtitle"] = "106,106,106,255",
				["local_panelcontentcolor_author"] = "106,106,106,255", ["local_panelcontentcolor_description"] = "255,255,255,255",
				["channel_picture"] = "", ["channel_iconbackground"] = "", ["channel_iconbackground_opacity"] = 0.7, ["channel_thumbpicture"] = "",
				["channel_ownerdoi"] = "", ["channel_published"] = "1", ["channel_soundcourse"] = "0", ["channel_timeline"] = "0", ["channel_synchro"] = "0",
				["channel_event"] = "0", ["channel_startdate"] = "0000-00-00 00:00:00", ["channel_enddate"] = "0000-00-00 00:00:00",
				["channel_latitude"] = 0.0, ["channel_longitude"] = 0.0, ["channel_balisecrossfade"] = 5L, ["channel_geosoundfading"] = 2L,
				["channel_lightintensity"] = 1.0, ["channel_zoomlevel"] = 16L, ["channel_osmbaseurl"] = Base + "/tiles/", ["channel_osmbasetoken"] = "",
				["channel_osmtileimageextension"] = "@2x.png", ["_geosounds"] = new List<object>(), ["_soundcourses"] = new List<object>()
			};
		}

		Rec GeoDefaults() {
			Rec g = new Rec {
				["geosound_doi"] = "", ["geosound_creationdate"] = "2024-05-01 10:00:00", ["geosound_title"] = "", ["geosound_color"] = "255,140,0,255",
				["geosound_date"] = "", ["geosound_author"] = "", ["geosound_curator"] = "", ["geosound_description"] = "", ["geosound_url"] = "",
				["geosound_urlprovider"] = "", ["geosound_picture"] = "", ["geosound_thumbpicture"] = "", ["geosound_class"] = "fixe",
				["geosound_type"] = "stereo", ["geosound_shapetype"] = "circle", ["geosound_soundfile"] = "", ["geosound_soundfilename"] = "",
				["soundfilesource"] = "", ["externalsound"] = "0", ["geosound_duration"] = 0L, ["geosound_volume"] = 1.0, ["geosound_streamurl"] = "",
				["geosound_wormhole_channeldoi"] = "", ["latitude"] = 0.0, ["longitude"] = 0.0, ["radius"] = 30L, ["geosound_rectwidth"] = 0L,
				["geosound_rectheight"] = 0L, ["geosound_rectorientation"] = 0L, ["geosound_published"] = "1", ["geosound_nbview"] = 0L,
				["geosound_rank"] = 0L, ["geosoundrank"] = 0L, ["userdoi"] = "", ["_wlDoi"] = "", ["_nbplay"] = 0L
			};
			foreach (string flag in new[] { "streamlive", "wormhole", "borne", "rankinfo", "insitu", "ambient", "once", "information", "information_minipanel", "playercontrol", "synchro" })
				g["geosound_" + flag] = "0";
			return g;
		}

		// Values
		public static string S(Rec r, string key) {
			object v;
			return r != null && r.TryGetValue(key, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
		}
		public static double N(Rec r, string key) {
			object v;
			return r.TryGetValue(key, out v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
		}
		static List<object> L(Rec r, string key) {
			object v;
			if (!r.TryGetValue(key, out v) || !(v is List<object>))
				r[key] = v = new List<object>();
			return (List<object>)v;
		}
		static Rec Sub(Rec r, string key) {
			object v;
			if (!r.TryGetValue(key, out v) || !(v is Rec))
				r[key] = v = new Rec();
			return (Rec)v;
		}
		static Rec Out(Rec r) {
			return r.Where(kv => !kv.Key.StartsWith("_")).ToDictionary(kv => kv.Key, kv => kv.Value);
		}
		static Rec Localized(Rec r, string lang) {
			Rec o = Out(r);
			object i18n;
			if (r.TryGetValue("_i18n", out i18n) && i18n is Rec && ((Rec)i18n).ContainsKey(lang))
				Merge(o, (Rec)((Rec)i18n)[lang]);
			return o;
		}

		// Lookups; each refuses an unknown or missing doi
		static Rec Find(List<Rec> list, string key, string doi, string what) {
			return list.FirstOrDefault(r => S(r, key) == doi) ?? throw new Refuse("ERR_unknowndoi", "unknown " + what + " " + doi);
		}
		Rec Geo(Req q, string name = "geosounddoi") { return Find(GeoSounds, "geosound_doi", q.Need(name), "geosound"); }
		Rec Chan(string doi) { return Find(Channels, "channel_doi", doi, "channel"); }
		Rec UserOf(string doi) { return Users.FirstOrDefault(u => S(u, "userdoi") == doi); }
		static string Doi(Rec user) { return S(user, "userdoi"); }
		static void Owner(Req q, Rec r, string key) {
			if (S(r, key) != Doi(q.Me))
				throw new Refuse("ERR_notowner", "not the owner");
		}
		Rec MyGeo(Req q) { Rec g = Geo(q); Owner(q, g, "userdoi"); return g; }
		Rec MyChan(Req q, string name) { Rec c = Chan(q.Need(name)); Owner(q, c, "channel_ownerdoi"); return c; }

		// Geosounds as a user sees them
		bool SharedWith(Rec g, Rec user, bool pending = false) {
			return user != null && Shares.Any(s => S(s, "geosound") == S(g, "geosound_doi") && S(s, "to") == Doi(user) && S(s, "pending") == (pending ? "1" : "0"));
		}
		bool Visible(Rec g, Rec user) {
			return S(g, "geosound_published") == "1" || (user != null && S(g, "userdoi") == Doi(user)) || SharedWith(g, user);
		}
		bool Muted(Rec g, Rec user) {
			string doi = S(g, "geosound_doi");
			return L(user, "_mutedGeo").Contains(doi) || L(user, "_mutedUsers").Contains(S(g, "userdoi"))
				|| L(user, "_mutedCourses").Any(c => Channels.Any(ch => S(ch, "channel_doi") == (string)c && L(ch, "_geosounds").Contains(doi)));
		}
		Rec GeoOut(Rec g, Rec user) {
			Rec o = Out(g), owner = UserOf(S(g, "userdoi"));
			foreach (string key in new[] { "firstname", "lastname", "email", "usertype" })
				o[key] = S(owner, key);
			o["geosound_mute"] = user != null && Muted(g, user) ? "1" : "0";
			Rec h = user == null ? null : History.LastOrDefault(e => S(e, "geosounddoi") == S(g, "geosound_doi") && S(e, "userdoi") == Doi(user));
			o["history_doi"] = S(h, "history_doi");
			o["history_creationdate"] = S(h, "creationdate");
			return o;
		}
		Rec ShareOut(Rec s, Rec user) {
			Rec g = GeoSounds.First(x => S(x, "geosound_doi") == S(s, "geosound"));
			bool withMe = S(s, "to") == Doi(user);
			Rec o = GeoOut(g, user), other = UserOf(S(s, withMe ? "from" : "to"));
			o["sharedwithme"] = withMe ? "1" : "0";
			o["sharedfromme"] = withMe ? "0" : "1";
			o["pending"] = S(s, "pending");
			foreach (string key in new[] { "userdoi", "firstname", "lastname", "email" })
				o["sharedwith_" + key] = S(other, key);
			return o;
		}

		// "" = no channel filter; "Public" = sounds of pro users; "Private" = my sounds and those shared with me; else the channel's links
		Func<Rec, bool> InChannel(string channel, Rec user) {
			if (channel == "")
				return g => true;
			if (channel == "Public")
				return g => S(UserOf(S(g, "userdoi")), "usertype") == "Pro";
			if (channel == "Private")
				return g => user != null && (S(g, "userdoi") == Doi(user) || SharedWith(g, user));
			List<object> links = L(Chan(channel), "_geosounds");
			return g => links.Contains(S(g, "geosound_doi"));
		}

		// Area: control[locationmode]=1 with latitude/longitude/radius (metres), or the eight corners, or none
		static bool InArea(Req q, double lat, double lon) {
			if (q.S("control[locationmode]") == "1")
				return Distance(lat, lon, q.D("control[latitude]"), q.D("control[longitude]")) <= q.D("control[radius]");
			if (!q.Has("control[latitude_topleft]"))
				return true;
			string[] corners = { "topleft", "topright", "bottomright", "bottomleft" };
			double[] x = corners.Select(c => q.D("control[longitude_" + c + "]")).ToArray(), y = corners.Select(c => q.D("control[latitude_" + c + "]")).ToArray();
			bool inside = false;
			for (int i = 0, j = 3; i < 4; j = i++)
				if ((y[i] > lat) != (y[j] > lat) && lon < (x[j] - x[i]) * (lat - y[i]) / (y[j] - y[i]) + x[i])
					inside = !inside;
			return inside;
		}
		static double Distance(double lat1, double lon1, double lat2, double lon2) {
			double r = Math.PI / 180, a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
			return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
		}

		// Common filters of the geosound lists: application, owner mode (the owner's unpublished items too), search, area
		IEnumerable<Rec> GeoRows(Req q, IEnumerable<Rec> source) {
			string wl = q.S("control[wlDoi]"), search = q.S("control[searchfor]");
			bool ownerMode = q.S("control[ownermode]") == "1";
			return source.Where(g => (wl == "" || S(g, "_wlDoi") == wl) && (ownerMode || S(g, "geosound_published") == "1" || q.User == null || S(g, "userdoi") != Doi(q.User))
				&& (search == "" || new[] { "geosound_title", "geosound_description", "geosound_author" }.Any(k => S(g, k).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
				&& InArea(q, N(g, "latitude"), N(g, "longitude")));
		}

		// Common filters of the channel and application lists: test code and languages
		static bool Listed(Req q, Rec r) {
			object langs;
			return (S(r, "_testcode") == "" || string.Equals(S(r, "_testcode"), q.S("control[testcode]"), StringComparison.OrdinalIgnoreCase))
				&& (!r.TryGetValue("_langs", out langs) || !(langs is List<object>) || ((List<object>)langs).Contains(q.S("control[lang]")));
		}

		// Replies
		static Rec Ok(params (string key, object value)[] values) {
			Rec r = new Rec { ["error"] = "ok" };
			foreach (var kv in values)
				r[kv.key] = kv.value;
			return r;
		}
		static Rec List(string key, IEnumerable<Rec> items) {
			List<Rec> list = items.ToList();
			return Ok(("nbItem", list.Count), (key, list));
		}
		// control[orderby] (+ control[direction] DESC), control[itemperpage] (0 = all) and control[page] (from 1)
		static Rec Paged(Req q, string key, IEnumerable<Rec> items) {
			List<Rec> rows = items.ToList();
			string orderBy = q.S("control[orderby]");
			if (orderBy != "") {
				rows.Sort((a, b) => {
					object x = a.ContainsKey(orderBy) ? a[orderBy] : "", y = b.ContainsKey(orderBy) ? b[orderBy] : "";
					return x is string || y is string ? string.Compare(S(a, orderBy), S(b, orderBy), StringComparison.OrdinalIgnoreCase) : N(a, orderBy).CompareTo(N(b, orderBy));
				});
				if (q.S("control[direction]").ToUpperInvariant() == "DESC")
					rows.Reverse();
			}
			int perPage = q.I("control[itemperpage]", 0), page = Math.Max(1, q.I("control[page]", 1));
			int pages = perPage > 0 ? (rows.Count + perPage - 1) / perPage : (rows.Count > 0 ? 1 : 0);
			List<Rec> shown = perPage > 0 ? rows.Skip((page - 1) * perPage).Take(perPage).ToList() : rows;
			return Ok(("nbItem", shown.Count), (key, shown), ("info", new Rec { ["currentpage"] = page, ["nbitem"] = rows.Count, ["nbpage"] = pages }));
		}
	}
}
