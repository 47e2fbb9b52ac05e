// Stand-in of the app's web service: every action of the services, dispatched on (service, action).
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebService {
	using Rec = Dictionary<string, object>;

	public partial class Store {
		Dictionary<string, Func<Req, Rec>> actions;

		public Rec Handle(string service, Req q) {
			Func<Req, Rec> action;
			if (!actions.TryGetValue(service + "/" + q.S("action"), out action))
				return Nok("ERR_unknownaction", "unknown action " + service + "/" + q.S("action"));
			try {
				return action(q);
			} catch (Refuse e) {
				return Nok(e.Code, e.Message);
			}
		}

		static Rec Nok(string code, string message) { return new Rec { ["error"] = "nok", ["message"] = message, ["code"] = code }; }
		static Refuse Bad(string name) { return new Refuse("ERR_badvalue", "bad value of " + name); }
		static string Flag(string value) { return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0"; }
		string PictureUrl(string kind, string doi) { return Base + "/picture?type=" + kind + "&doi=" + doi; }
		static Uri WebUrl(Req q, string name) {
			Uri uri;
			if (!Uri.TryCreate(q.Need(name), UriKind.Absolute, out uri) || !uri.Scheme.StartsWith("http"))
				throw Bad(name);
			return uri;
		}
		static double Reach(Rec g) {
			return S(g, "geosound_shapetype") == "rectangle" ? Math.Sqrt(Math.Pow(N(g, "geosound_rectwidth"), 2) + Math.Pow(N(g, "geosound_rectheight"), 2)) / 2 : N(g, "radius");
		}
		static void Toggle(List<object> list, string doi, bool on) {
			list.Remove(doi);
			if (on)
				list.Add(doi);
		}
		Rec Course(Req q) {
			Rec c = Chan(q.Need("soundcoursedoi"));
			if (S(c, "channel_soundcourse") != "1")
				throw Bad("soundcoursedoi");
			return c;
		}
		Rec SetSound(Rec g, Req q, string url, string fileName, double seconds, string external) {
			if (q.Has("geosound_type"))
				g["geosound_type"] = q.S("geosound_type");
			g["geosound_soundfile"] = url;
			g["geosound_soundfilename"] = fileName;
			g["geosound_duration"] = seconds;
			g["externalsound"] = external;
			return Ok();
		}
		// Only the text fields and numbers the request carries change; every number is checked before anything changes.
		static void Update(Rec r, Req q, string[] texts, string[] numbers, Func<string, string> field) {
			Dictionary<string, double> values = numbers.Where(k => q.Fields.ContainsKey(field(k))).ToDictionary(k => k, k => q.D(field(k)));
			foreach (string key in texts.Where(k => q.Fields.ContainsKey(field(k))))
				r[key] = q.S(field(key));
			foreach (var kv in values)
				r[kv.Key] = kv.Value;
		}

		IEnumerable<Rec> Geos(Req q, Func<Rec, bool> filter) {
			return GeoRows(q, GeoSounds.Where(g => Visible(g, q.User) && filter(g))).Select(g => GeoOut(g, q.User));
		}
		IEnumerable<Rec> SharedRows(Req q, Func<Rec, bool> filter) {
			List<string> shown = GeoRows(q, GeoSounds).Select(g => S(g, "geosound_doi")).ToList();
			return Shares.Where(s => shown.Contains(S(s, "geosound")) && filter(s)).Select(s => ShareOut(s, q.Me));
		}
		IEnumerable<Rec> ChannelRows(Req q, IEnumerable<Rec> source) {
			string wl = q.S("control[wlDoi]");
			bool ownerMode = q.S("control[ownermode]") == "1";
			string me = q.User == null ? null : Doi(q.User);
			return source.Where(c => (wl == "" || S(c, "channel_wlDoi") == wl) && (S(c, "channel_published") == "1" || (ownerMode && S(c, "channel_ownerdoi") == me)) && Listed(q, c)
				&& InArea(q, N(c, "channel_latitude"), N(c, "channel_longitude"))).Select(c => Localized(c, q.S("control[lang]")));
		}
		static Rec UserOut(Rec u) {
			return new[] { "userdoi", "firstname", "lastname", "email", "company", "usertype", "avatarfilename" }.ToDictionary(k => k, k => (object)S(u, k));
		}
		Rec Texts(Req q, string kind) {
			string lang = q.Need("control[lang]"), wl = q.S("control[wlDoi]");
			List<Rec> rows = Words.Where(e => S(e, "_kind") == kind && S(e, "lang") == lang && (S(e, "_wlDoi") == "" || S(e, "_wlDoi") == wl)).ToList();
			// an entry of the application replaces the common one of the same ident
			return List("items", rows.Where(e => S(e, "_wlDoi") != "" || !rows.Any(o => S(o, "_wlDoi") != "" && S(o, "ident") == S(e, "ident"))).Select(Out));
		}

		void Register() {
			actions = new Dictionary<string, Func<Req, Rec>>();
			Action<string, Func<Req, Rec>> on = (name, f) => actions[name] = f;

			// geosound service
			on("geosound/checkSoundCloudFile", q => { WebUrl(q, "url"); return Ok(); });
			on("geosound/updateSoundCloudFile", q => { Rec g = MyGeo(q); Uri url = WebUrl(q, "url"); return SetSound(g, q, url.AbsoluteUri, q.S("soundfilename"), N(g, "geosound_duration"), "1"); });
			on("geosound/updateGeoSoundSoundFile", q => {
				Rec g = MyGeo(q);
				byte[] data = q.File("sound");
				string name = S(g, "geosound_doi") + "_" + (++counter);
				SoundFiles[name] = data;
				return SetSound(g, q, Base + "/sound/" + name + ".mp3", q.S("soundfilename"), Media.WavSeconds(data), "0");
			});
			on("geosound/updateGeoSoundSoundFileFromLibrary", q => {
				Rec g = MyGeo(q), s = Find(Library, "sounddoi", q.Need("sounddoi"), "sound");
				return SetSound(g, q, Base + "/sound/" + S(s, "sounddoi") + ".mp3", S(s, "title") + ".mp3", N(s, "seconds"), "0");
			});
			on("geosound/updateGeoSoundPicture", q => {
				Rec g = MyGeo(q);
				string doi = S(g, "geosound_doi");
				PictureFiles["geosound_picture/" + doi] = q.File("picture");
				g["geosound_picture"] = PictureUrl("geosound_picture", doi);
				g["geosound_thumbpicture"] = PictureUrl("geosound_picture", doi) + "&w=128&h=128";
				return Ok();
			});
			on("geosound/deleteGeoSoundPicture", q => {
				Rec g = MyGeo(q);
				PictureFiles.Remove("geosound_picture/" + S(g, "geosound_doi"));
				g["geosound_picture"] = g["geosound_thumbpicture"] = "";
				return Ok();
			});
			on("geosound/shareGeoSound", q => {
				Rec g = MyGeo(q);
				List<Rec> to = q.All("touserdoi[]").Concat(q.All("touserdoi")).Where(d => d != "").Select(d => Find(Users, "userdoi", d, "user")).ToList();
				foreach (string mail in q.S("touseremail").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
					to.Add(Users.FirstOrDefault(u => string.Equals(S(u, "email"), mail, StringComparison.OrdinalIgnoreCase)) ?? throw new Refuse("ERR_unknowndoi", "unknown user " + mail));
				if (to.Count == 0)
					throw new Refuse("ERR_missingparameter", "missing parameter touserdoi");
				if (to.Any(u => Doi(u) == Doi(q.Me)))
					throw Bad("touserdoi");
				foreach (Rec u in to.Distinct().Where(u => !Shares.Any(s => S(s, "geosound") == S(g, "geosound_doi") && S(s, "to") == Doi(u))))
					Shares.Add(new Rec { ["geosound"] = S(g, "geosound_doi"), ["from"] = Doi(q.Me), ["to"] = Doi(u), ["pending"] = "1" });
				return Ok();
			});
			on("geosound/acceptSharedGeoSound", q => {
				Rec g = Geo(q), share = Shares.FirstOrDefault(s => S(s, "geosound") == S(g, "geosound_doi") && S(s, "to") == Doi(q.Me) && S(s, "pending") == "1");
				if (share == null)
					throw new Refuse("ERR_unknowndoi", "no pending share of " + S(g, "geosound_doi"));
				share["pending"] = "0";
				return Ok();
			});
			on("geosound/listPendingSharedGeoSoundWithMe", q => Paged(q, "geosounds", SharedRows(q, s => S(s, "to") == Doi(q.Me) && S(s, "pending") == "1")));
			on("geosound/listSharedGeoSoundWithMe", q => Paged(q, "geosounds", SharedRows(q, s => S(s, "to") == Doi(q.Me) && S(s, "pending") == "0")));
			on("geosound/listAllSharedGeoSound", q => Paged(q, "geosounds", SharedRows(q, s => S(s, "to") == Doi(q.Me) || S(s, "from") == Doi(q.Me))));
			on("geosound/muteGeoSound", q => { Toggle(L(q.Me, "_mutedGeo"), S(Geo(q), "geosound_doi"), true); return Ok(); });
			on("geosound/unmuteGeoSound", q => { Toggle(L(q.Me, "_mutedGeo"), S(Geo(q), "geosound_doi"), false); return Ok(); });
			on("geosound/unmuteAllGeoSound", q => { L(q.Me, "_mutedGeo").Clear(); L(q.Me, "_mutedUsers").Clear(); L(q.Me, "_mutedCourses").Clear(); return Ok(); });
			on("geosound/muteUserGeoSound", q => { Toggle(L(q.Me, "_mutedUsers"), Doi(Find(Users, "userdoi", q.Need("fromuserdoi"), "user")), true); return Ok(); });
			on("geosound/unmuteUserGeoSound", q => { Toggle(L(q.Me, "_mutedUsers"), Doi(Find(Users, "userdoi", q.Need("fromuserdoi"), "user")), false); return Ok(); });
			on("geosound/muteSoundCourse", q => { Toggle(L(q.Me, "_mutedCourses"), S(Course(q), "channel_doi"), true); return Ok(); });
			on("geosound/unmuteSoundCourse", q => { Toggle(L(q.Me, "_mutedCourses"), S(Course(q), "channel_doi"), false); return Ok(); });
			on("geosound/muteLocalGeoSound", q => {
				Rec me = q.Me;
				double lat = q.D("latitude"), lon = q.D("longitude");
				foreach (Rec g in GeoSounds.Where(g => Visible(g, me) && Distance(lat, lon, N(g, "latitude"), N(g, "longitude")) <= Reach(g)))
					Toggle(L(me, "_mutedGeo"), S(g, "geosound_doi"), true);
				return Ok();
			});
			on("geosound/createGeoSound", q => {
				Rec me = q.Me;
				string title = q.Need("data[geosound_title]"), type = q.Need("data[geosound_type]"), cls = q.Need("data[geosound_class]");
				double lat = q.D("data[latitude]"), lon = q.D("data[longitude]"), radius = q.D("data[radius]");
				Rec g = GeoDefaults();
				string doi = NewDoi("GS");
				Merge(g, new Rec {
					["geosound_doi"] = doi, ["geosound_creationdate"] = Now(), ["geosound_title"] = title, ["geosound_author"] = q.S("data[geosound_author]"),
					["geosound_curator"] = q.S("data[geosound_curator]"), ["geosound_description"] = q.S("data[geosound_description]"), ["geosound_type"] = type,
					["geosound_class"] = cls, ["latitude"] = lat, ["longitude"] = lon, ["source_latitude"] = lat, ["source_longitude"] = lon, ["radius"] = radius,
					["geosound_published"] = "0", ["userdoi"] = Doi(me), ["_wlDoi"] = q.S("data[geosound_wlDoi]")
				});
				GeoSounds.Add(g);
				return Ok(("geosound_doi", doi));
			});
			on("geosound/updateGeoSound", q => {
				Rec g = MyGeo(q);
				Update(g, q, new[] { "geosound_title", "geosound_author", "geosound_curator", "geosound_description", "geosound_type", "geosound_class", "geosound_soundfilename" },
					new[] { "latitude", "longitude", "radius" }, k => "data[" + k + "]");
				g["source_latitude"] = g["latitude"];
				g["source_longitude"] = g["longitude"];
				return Ok();
			});
			on("geosound/updateGeoSoundCoordinates", q => {
				Rec g = MyGeo(q);
				double lat = q.D("data[latitude]"), lon = q.D("data[longitude]"), radius = q.D("data[radius]");
				g["latitude"] = g["source_latitude"] = lat;
				g["longitude"] = g["source_longitude"] = lon;
				g["radius"] = radius;
				return Ok();
			});
			on("geosound/deleteGeoSound", q => {
				Rec g = MyGeo(q);
				string doi = S(g, "geosound_doi");
				GeoSounds.Remove(g);
				foreach (Rec c in Channels)
					L(c, "_geosounds").Remove(doi);
				foreach (Rec grp in Groups)
					L(grp, "_items").RemoveAll(i => S((Rec)i, "geosound_doi") == doi);
				foreach (List<Rec> list in new[] { Shares, Pictures, Playlists })
					list.RemoveAll(r => S(r, "geosound") == doi || S(r, "geosound_doi") == doi);
				PictureFiles.Remove("geosound_picture/" + doi);
				return Ok();
			});
			on("geosound/setGeoSoundVolume", q => { Rec g = MyGeo(q); g["geosound_volume"] = q.D("volume"); return Ok(); });
			foreach (string flag in new[] { "published", "borne", "insitu" }) {
				string name = flag;
				on("geosound/setGeoSound" + (name == "insitu" ? "InSitu" : char.ToUpper(name[0]) + name.Substring(1)), q => {
					Rec g = MyGeo(q);
					g["geosound_" + name] = Flag(q.Need(name));
					return Ok();
				});
			}
			on("geosound/incGeoSoundView", q => { Rec g = Geo(q); g["geosound_nbview"] = (long)N(g, "geosound_nbview") + 1; return Ok(); });
			on("geosound/incGeoSoundPlay", q => { Rec g = Geo(q); g["_nbplay"] = (long)N(g, "_nbplay") + 1; return Ok(); });
			on("geosound/getGeoSound", q => {
				Rec g = Geo(q);
				if (!Visible(g, q.User))
					throw new Refuse("ERR_unknowndoi", "unknown geosound " + S(g, "geosound_doi"));
				return Paged(q, "geosounds", new[] { GeoOut(g, q.User) });
			});
			on("geosound/listGeoSoundInArea", q => {
				string channel = q.S("control[onlypro]") == "1" ? "Public" : q.Fields.ContainsKey("control[channeldoi]") ? q.S("control[channeldoi]") : "Private";
				return Paged(q, "geosounds", Geos(q, InChannel(channel, q.User)));
			});
			on("geosound/listUserGeoSound", q => { string me = Doi(q.Me); return Paged(q, "geosounds", Geos(q, g => S(g, "userdoi") == me)); });
			on("geosound/listPublicGeoSound", q => Paged(q, "geosounds", Geos(q, InChannel(q.S("control[channeldoi]"), q.User))));
			on("geosound/listGeoSound", q => Paged(q, "geosounds", Geos(q, InChannel(q.S("control[channeldoi]"), q.User))));
			on("geosound/listGeoSoundPicture", q => {
				Rec g = Geo(q, q.Has("data[geosounddoi]") ? "data[geosounddoi]" : "geosounddoi");
				return List("pictures", Pictures.Where(p => S(p, "geosound_doi") == S(g, "geosound_doi"))
					.Select(p => Merge(Out(p), new Rec { ["picture_url"] = PictureUrl("carousel", S(p, "picture_doi")) })));
			});
			// a channel action that the app sends on the geosound service
			on("geosound/updateChannelCoordinates", q => {
				Rec c = MyChan(q, "channeldoi");
				double lat = q.D("data[latitude]"), lon = q.D("data[longitude]");
				c["channel_latitude"] = lat;
				c["channel_longitude"] = lon;
				return Ok();
			});

			// channel service
			on("channel/createChannel", q => {
				Rec me = q.Me;
				string title = q.Need("data[title]");
				double lat = q.D("data[latitude]"), lon = q.D("data[longitude]");
				string doi = NewDoi("CH");
				Channels.Add(Merge(ChannelDefaults(), new Rec {
					["channel_doi"] = doi, ["channel_wlDoi"] = q.S("data[wlDoi]"), ["channel_title"] = title, ["channel_maintitle"] = title,
					["channel_subtitle"] = q.S("data[subtitle]"), ["channel_description"] = q.S("data[description]"), ["channel_latitude"] = lat,
					["channel_longitude"] = lon, ["channel_published"] = Flag(q.S("data[published]")), ["channel_ownerdoi"] = Doi(me)
				}));
				return Ok(("channel_doi", doi));
			});
			on("channel/updateChannel", q => {
				Rec c = MyChan(q, "control[channeldoi]");
				Update(c, q, new[] { "channel_title", "channel_maintitle", "channel_subtitle", "channel_description", "channel_published" },
					new[] { "channel_latitude", "channel_longitude" }, k => "data[" + (k == "channel_maintitle" ? "title" : k.Substring(8)) + "]");
				c["channel_published"] = Flag(S(c, "channel_published"));
				// the texts of the request's language replace that language's own texts too
				Rec texts = Sub(Sub(c, "_i18n"), q.S("control[lang]"));
				foreach (string key in texts.Keys.ToList())
					texts[key] = c[key];
				return Ok();
			});
			on("channel/deleteChannel", q => {
				Rec c = MyChan(q, "channeldoi");
				string doi = S(c, "channel_doi");
				Channels.Remove(c);
				Groups.RemoveAll(g => S(g, "_channel") == doi);
				foreach (Rec other in Channels)
					L(other, "_soundcourses").Remove(doi);
				return Ok();
			});
			on("channel/setChannelPublished", q => { Rec c = MyChan(q, "control[channeldoi]"); c["channel_published"] = Flag(q.Need("control[published]")); return Ok(); });
			on("channel/setChannelTimeline", q => { Rec c = MyChan(q, "control[channeldoi]"); c["channel_timeline"] = Flag(q.Need("control[timeline]")); return Ok(); });
			on("channel/linkGeoSound", q => { Rec c = MyChan(q, "channeldoi"); Toggle(L(c, "_geosounds"), S(Geo(q), "geosound_doi"), true); return Ok(); });
			on("channel/unlinkGeoSound", q => { Rec c = MyChan(q, "channeldoi"); Toggle(L(c, "_geosounds"), S(Geo(q), "geosound_doi"), false); return Ok(); });
			on("channel/linkUserGeoSound", q => {
				Rec c = MyChan(q, "channeldoi");
				foreach (Rec g in GeoSounds.Where(g => S(g, "userdoi") == Doi(q.Me)))
					Toggle(L(c, "_geosounds"), S(g, "geosound_doi"), true);
				return Ok();
			});
			on("channel/linkSoundCourse", q => { Rec c = MyChan(q, "channeldoi"); Toggle(L(c, "_soundcourses"), S(Course(q), "channel_doi"), true); return Ok(); });
			on("channel/unlinkSoundCourse", q => { Rec c = MyChan(q, "channeldoi"); Toggle(L(c, "_soundcourses"), S(Course(q), "channel_doi"), false); return Ok(); });
			on("channel/clearGeoSoundChannelLink", q => {
				string doi = S(MyGeo(q), "geosound_doi");
				foreach (Rec c in Channels)
					L(c, "_geosounds").Remove(doi);
				return Ok();
			});
			on("channel/clearSoundCourseChannelLink", q => {
				Rec course = Course(q);
				Owner(q, course, "channel_ownerdoi");
				foreach (Rec c in Channels)
					L(c, "_soundcourses").Remove(S(course, "channel_doi"));
				return Ok();
			});
			on("channel/hasRights", q => { MyChan(q, "channeldoi"); return Ok(); });
			on("channel/listChannel", q => {
				IEnumerable<Rec> source = Channels;
				if (q.Has("geosounddoi")) {
					string doi = S(Geo(q), "geosound_doi");
					source = Channels.Where(c => L(c, "_geosounds").Contains(doi));
				} else if (q.Has("soundcoursedoi")) {
					string doi = S(Course(q), "channel_doi");
					source = Channels.Where(c => L(c, "_soundcourses").Contains(doi));
				}
				return List("channels", ChannelRows(q, source));
			});
			on("channel/listApplicationChannel", q => List("channels", ChannelRows(q, Channels)));
			on("channel/getChannel", q => List("channels", new[] { Localized(Chan(q.Need("channeldoi")), q.S("control[lang]")) }));
			on("channel/getHighlightChannel", q => List("channels", ChannelRows(q, Channels.Where(c => S(c, "_highlight") == "1")).Take(1)));
			on("channel/listHighlightChannel", q => List("channels", ChannelRows(q, Channels.Where(c => S(c, "_highlight") == "1"))));
			on("channel/getApplicationHighlightChannel", q => {
				Rec app = Find(Applications, "application_doi", q.Need("control[wlDoi]"), "application");
				return List("channels", Channels.Where(c => S(c, "channel_doi") == S(app, "_highlight")).Select(c => Localized(c, q.S("control[lang]"))));
			});

			// application service
			on("application/getApplication", q => List("applications", new[] { Localized(Find(Applications, "application_doi", q.Need("application_doi"), "application"), q.S("control[lang]")) }));
			on("application/listApplication", q => List("applications", Applications.Where(a => Listed(q, a)).Select(a => Localized(a, q.S("control[lang]")))));

			// group service
			on("group/listGeoSoundGroup", q => {
				string doi = S(Chan(q.Need("control[channel_doi]")), "channel_doi");
				return List("items", Groups.Where(g => S(g, "_channel") == doi).Select(Out));
			});
			on("group/listGeoSound", q => {
				Rec group = Find(Groups, "group_doi", q.Need("groupdoi"), "group");
				return List("items", L(group, "_items").Cast<Rec>().OrderBy(i => N(i, "geosound_order"))
					.Select(i => Merge(new Rec(i), new Rec { ["group_doi"] = S(group, "group_doi"), ["geosound_title"] = S(GeoSounds.FirstOrDefault(g => S(g, "geosound_doi") == S(i, "geosound_doi")), "geosound_title") })));
			});

			// playlist service
			on("playlist/listPlayListItem", q => {
				string doi = S(Geo(q, "control[geosounddoi]"), "geosound_doi");
				Rec list = Playlists.FirstOrDefault(p => S(p, "geosound_doi") == doi);
				IEnumerable<Rec> items = list == null ? new Rec[0] : L(list, "_items").Cast<Rec>().OrderBy(i => N(i, "playlist_videoorder"))
					.Select(i => Merge(new Rec(i), new Rec { ["playlist_playlistId"] = S(list, "playlist_playlistId"), ["playlist_type"] = S(list, "playlist_type") }));
				return List("items", items);
			});

			// userparameters service
			on("userparameters/getUserParameters", q => {
				Rec me = q.Me, p = Sub(me, "_params");
				Rec row = new Rec {
					["maxCacheSize"] = (long)N(p, "maxCacheSize"), ["maxChannel"] = (long)N(p, "maxChannel"), ["totalChannel"] = Channels.Count(c => S(c, "channel_ownerdoi") == Doi(me)),
					["maxContact"] = (long)N(p, "maxContact"), ["totalContact"] = L(me, "_contacts").Count, ["maxSoundDuration"] = (long)N(p, "maxSoundDuration"),
					["totalSoundDuration"] = (long)GeoSounds.Where(g => S(g, "userdoi") == Doi(me)).Sum(g => N(g, "geosound_duration")),
					["historyOnOff"] = Flag(S(p, "historyOnOff")), ["locationOnOff"] = Flag(S(p, "locationOnOff"))
				};
				return List("usersparameters", new[] { row });
			});
			on("userparameters/updateUserParameters", q => {
				Rec p = Sub(q.Me, "_params");
				string history = Flag(q.Need("data[historyOnOff]")), location = Flag(q.Need("data[locationOnOff]"));
				p["historyOnOff"] = history;
				p["locationOnOff"] = location;
				return Ok();
			});

			// dictionary service
			on("dictionary/listDictionaryLabel", q => Texts(q, "label"));
			on("dictionary/listDictionaryError", q => Texts(q, "error"));
			on("dictionary/listDictionaryMessage", q => Texts(q, "message"));

			// user service (the session cookie carries the signed-in user)
			on("user/login", q => {
				string ident = q.Need("control[ident]"), password = q.Need("control[password]");
				Rec u = Users.FirstOrDefault(x => string.Equals(S(x, "email"), ident, StringComparison.OrdinalIgnoreCase) && S(x, "_password") == password);
				if (u == null)
					throw new Refuse("ERR_login", "wrong e-mail or password");
				Sessions[q.Session] = Doi(u);
				return Ok(("user", UserOut(u)));
			});
			on("user/logout", q => { Sessions[q.Session] = null; return Ok(); });
			on("user/listUserContact", q => {
				string search = q.S("control[searchfor]");
				return Paged(q, "users", L(q.Me, "_contacts").Select(d => UserOf((string)d)).Where(u => u != null).Select(UserOut)
					.Where(u => search == "" || u.Values.Any(v => ((string)v).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)));
			});
			on("user/getUserContact", q => List("users", new[] { UserOut(Find(Users, "userdoi", q.Need("control[userdoi]"), "user")) }));
			on("user/createUserHistory", q => {
				Rec me = q.Me, g = Geo(q, "data[geosounddoi]");
				string action = q.Need("data[action]"), doi = NewDoi("HIS");
				History.Add(new Rec { ["history_doi"] = doi, ["userdoi"] = Doi(me), ["geosounddoi"] = S(g, "geosound_doi"), ["action"] = action, ["creationdate"] = Now() });
				return Ok(("history_doi", doi));
			});
		}
	}
}
