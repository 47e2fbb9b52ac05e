// The toolbox classes against the stand-in service (seed: stubs/WebService/seed.json), and their error path.
// The JSON helpers of CWebInterface on replies parsed by MiniJSON.
using System;
using System.Collections.Generic;
using System.Linq;
using IXNOTOR;
using MiniJSON;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static Ui;
using Reply = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Drives the web toolbox classes through their callback requests and checks both the data handed
/// back and what CError records when the service refuses a request. The toolbox classes cover
/// applications, channels, geosounds, groups, playlists, user parameters and the dictionary. Call
/// turns each callback request into a blocking call by stepping the engine until the callback
/// fires. SignIn and SignOut bracket the tests that need a user, and HoldMarkerRefresh brackets
/// those whose requests could meet the map's own loading. Cleanup sits in finally blocks so a
/// failing assertion leaves no signed-in user or held refresh behind for the next test in the xUnit
/// collection, whose tests do not run in parallel.
/// </summary>
[Collection("App")]
public class WebTests
{
	/// <summary>
	/// The lambda captures result and done; RunUntil steps the engine for up to 10 seconds until
	/// done is set, and the assertion fails the test if the callback never fires. If the callback
	/// were invoked twice, the later value would win.
	/// </summary>
	static T Call<T>(Action<Action<T>> send) {
		T result = default(T);
		bool done = false;
		send(r => { result = r; done = true; });
		Assert.True(EngineHost.RunUntil(() => done, 10f));
		return result;
	}

	// The map's own listing and group loading share the reply slots used here: hold it (as the channel selector does) and let a pending one end.
	static void HoldMarkerRefresh(bool hold) {
		// Holding only needs one second of engine time so that a request the map already sent can
		// finish before the test reuses the reply slots; releasing needs no wait.
		IxnoTor.Instance.SelectChannelMode = hold;
		if (hold)
			EngineHost.Run(1f);
	}

	/// <summary>
	/// The area is a square of plus or minus 0.001 degrees, given as longitude, latitude pairs from
	/// top-left clockwise. For 48.8900, 2.3900 the latitudes run 48.8890 to 48.8910, so a point at
	/// 48.9000 lies outside it. Only the list argument of the callback is kept.
	/// </summary>
	static List<CDataGeoSound> InArea(double latitude, double longitude, string channeldoi) {
		const double d = 0.001;
		CGeoRect area = new CGeoRect(new[] { longitude - d, latitude + d, longitude + d, latitude + d, longitude + d, latitude - d, longitude - d, latitude - d });
		return Call<List<CDataGeoSound>>(cb => CGeoSound.Instance.ListGeoSoundInArea(area, (a, list, info) => cb(list), channeldoi));
	}

	/// <summary>
	/// The key is the request name the toolbox records, which is not always the method called:
	/// loadGroup is recorded as listGeoSoundGroup.
	/// </summary>
	static void Refused(string action, string message) {
		Assert.True(CError.Instance.IsError(action));
		Assert.Equal(message, CError.Instance.GetErrorMessage(action));
	}

	/// <summary>
	/// Assert.Single needs exactly one application in the reply, and refreshrate is compared as an
	/// unsigned value.
	/// </summary>
	[Fact]
	public void AnApplicationIsGotByItsDoiAndTheListLeavesOutTestApplications() {
		CDataApplication lab = Assert.Single(Call<List<CDataApplication>>(cb => CApplication.Instance.getApplication("APP002", (a, list) => cb(list))));
		Assert.Equal("IxnoTor Lab", lab.title);
		Assert.Equal(20u, lab.refreshrate);
		// application_menu_hrtf "0": no HRTF item, the optional ones keep their order.
		Assert.Equal(new[] { "LOGIN", "INFO", "APPLICATIONS", "HELP", "ABOUT", "SPACER1", "LEGAL", "AGREEMENT" }, lab.menu_items);
		// APP002 is listed only with its test code.
		Assert.Equal(new[] { "APP001" }, Call<List<CDataApplication>>(cb => CApplication.Instance.listApplication((a, list) => cb(list))).Select(app => app.doi));
	}

	[Fact]
	public void AChannelIsCreatedGotLinkedToAGeoSoundAndDeleted() {
		SignIn();
		try {
			CDataChannel channel = new CDataChannel { title = "Canal walk", description = "Along the canal.", latitude = 48.8890, longitude = 2.3880, published = true };
			// The doi comes from the creation reply and is the only handle on the new channel for
			// every later request.
			string doi = (string)Call<Reply>(cb => CChannel.Instance.createChannel(channel, cb.Invoke))["channel_doi"];
			CDataChannel got = Assert.Single(Call<List<CDataChannel>>(cb => CChannel.Instance.getChannel(doi, cb.Invoke)));
			Assert.Equal("Canal walk", got.title);
			Assert.Equal("USR001", got.userdoi);
			Assert.Equal(48.8890, got.latitude);
			// No location of its own: the application's.
			Assert.Equal(CApplication.CurrentApplication.location, got.location);
			Assert.Equal("ok", Call<Reply>(cb => CChannel.Instance.linkGeoSound(doi, "GS001", cb.Invoke))["error"]);
			// The order is checked too: the existing CH001 comes first, then the new channel.
			Assert.Equal(new[] { "CH001", doi }, Call<List<CDataChannel>>(cb => CChannel.Instance.listGeoSoundChannel("GS001", cb.Invoke)).Select(c => c.doi));
			Assert.Equal("ok", Call<Reply>(cb => CChannel.Instance.deleteChannel(doi, cb.Invoke))["error"]);
			Assert.Empty(Call<List<CDataChannel>>(cb => CChannel.Instance.getChannel(doi, cb.Invoke)));
			// The get after deletion returns an empty list to its callback, and the refusal is
			// still recorded by CError.
			Refused("getChannel", "unknown channel " + doi);
		} finally {
			SignOut();
		}
	}

	[Fact]
	public void ACreatedGeoSoundIsListedInItsAreaOnlyFollowsItsCoordinatesAndGoesWhenDeleted() {
		SignIn();
		HoldMarkerRefresh(true);
		try {
			// The arguments are latitude, longitude and a radius of 25, which the listing later
			// gives back unchanged.
			CDataGeoSound geo = CGeoSound.Instance.CreateDefaultGeoSoundData(48.8900, 2.3900, 25);
			string doi = (string)Call<Reply>(cb => CGeoSound.Instance.createGeoSound(geo, (a, j) => cb(j)))["geosound_doi"];
			// The predicate form lets other geosounds share the area while requiring exactly one
			// with the new doi.
			CDataGeoSound listed = Assert.Single(InArea(48.8900, 2.3900, CChannel.PRIVATE), g => g.doi == doi);
			Assert.Equal(geo.title, listed.title);
			Assert.Equal(GeoSoundClass.pro, listed.geoSoundClass);
			Assert.Equal(25, listed.radius);
			Assert.DoesNotContain(InArea(48.9000, 2.3900, CChannel.PRIVATE), g => g.doi == doi);
			// A channel listing gives that channel's geosounds only.
			Assert.DoesNotContain(InArea(48.8900, 2.3900, "CH001"), g => g.doi == doi);
			// Only the latitude moves, by 0.01 degrees, which is enough to leave the first square
			// and enter the one around 48.9000.
			geo.latitude = 48.9000;
			Assert.Equal("ok", Call<Reply>(cb => CGeoSound.Instance.updateGeoSoundCoordinates(doi, geo, (a, j) => cb(j)))["error"]);
			Assert.Contains(InArea(48.9000, 2.3900, CChannel.PRIVATE), g => g.doi == doi);
			Assert.Equal("ok", Call<Reply>(cb => CGeoSound.Instance.deleteGeoSound(doi, (a, j) => cb(j)))["error"]);
			// Deletion is checked at the moved position, where the geosound was last listed.
			Assert.DoesNotContain(InArea(48.9000, 2.3900, CChannel.PRIVATE), g => g.doi == doi);
		} finally {
			HoldMarkerRefresh(false);
			SignOut();
		}
	}

	[Fact]
	public void LoadGroupGivesTheChannelsGroupsThenMarksTheirMarkers() {
		// The map must have loaded its markers before groups are loaded, since the group load
		// marks existing markers; 30 seconds covers the map's first listing.
		Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers.ContainsKey("GS002"), 30f));
		HoldMarkerRefresh(true);
		try {
			// Refused: no groups, and the loading ends.
			Assert.Empty(Call<Dictionary<string, CDataGroup>>(cb => CGroup.Instance.loadGroup("CH999", (a, groups) => cb(groups))));
			// GroupLoaded is set again even after a refusal, so a later load is not blocked.
			Assert.True(CGroup.Instance.GroupLoaded);
			Refused("listGeoSoundGroup", "unknown channel CH999");
			Dictionary<string, CDataGroup> park = Call<Dictionary<string, CDataGroup>>(cb => CGroup.Instance.loadGroup("CH001", (a, groups) => cb(groups)));
			Assert.Equal(GroupType.trigger_show, park["GRP001"].type);
			Assert.Equal(GroupType.trigger_hide, park["GRP002"].type);
			// The groups callback comes before their items; each group's items stay null until
			// their own reply arrives in a later frame.
			Assert.True(EngineHost.RunUntil(() => park.Values.All(g => g.items != null), 10f));
			Assert.True(park["GRP001"].items["GS001"].trigger);
			Assert.Equal(2, park["GRP001"].items["GS002"].rank);
			// The markers take their group; trigger items get Trigger, the others of a trigger_show group are hidden.
			Marker blackbird = Map.Instance.GeoMarkers["GS001"], fountain = Map.Instance.GeoMarkers["GS002"];
			// Assert.Same shows that the markers hold the very group objects handed to the
			// callback.
			Assert.Same(park["GRP001"], fountain.Group);
			Assert.Same(park["GRP002"], Map.Instance.GeoMarkers["GS003"].Group);
			Assert.True(blackbird.CheckMarkerStatus(MarkerStatusFlag.Trigger));
			Assert.True(fountain.CheckMarkerStatus(MarkerStatusFlag.Hidden));
		} finally {
			HoldMarkerRefresh(false);
		}
	}

	// Job: the channel's groups asked again while one group's items are still coming: the load in progress ends first.
	[Fact]
	public void LoadGroupAskedAgainWhileItemsAreComingLetsTheLoadInProgressEnd() {
		Assert.True(EngineHost.RunUntil(() => Map.Instance.GeoMarkers.ContainsKey("GS002"), 30f));
		HoldMarkerRefresh(true);
		try {
			Dictionary<string, CDataGroup> park = null;
			// The two groups' items often come in the same frame: load until one comes before the other.
			for (int i = 0; i < 200 && (park == null || park.Values.Count(g => g.items != null) != 1); i++) {
				Assert.True(EngineHost.RunUntil(() => CGroup.Instance.GroupLoaded, 10f));
				park = Call<Dictionary<string, CDataGroup>>(cb => CGroup.Instance.loadGroup("CH001", (a, groups) => cb(groups)));
				for (int frame = 0; frame < 10000 && park.Values.All(g => g.items == null); frame++)
					EngineHost.Step();
			}
			// This fails the test if no try caught the in-between state.
			Assert.Single(park.Values, g => g.items != null);
			bool again = false;
			CGroup.Instance.loadGroup("CH001", (a, groups) => again = true);
			Assert.True(EngineHost.RunUntil(() => park.Values.All(g => g.items != null) && CGroup.Instance.GroupLoaded, 10f));
			// The second request's callback never fires while the first load is finishing, so the
			// second request does not start a load of its own.
			Assert.False(again);
		} finally {
			HoldMarkerRefresh(false);
		}
	}

	// Job: a geosound's own picture deleted by its owner.
	[Fact]
	public void AGeoSoundsPictureIsDeleted() {
		SignIn();
		HoldMarkerRefresh(true);
		try {
			CDataGeoSound geo = CGeoSound.Instance.CreateDefaultGeoSoundData(48.8900, 2.3900, 25);
			string doi = (string)Call<Reply>(cb => CGeoSound.Instance.createGeoSound(geo, (a, j) => cb(j)))["geosound_doi"];
			// Any bytes serve as the picture; the check is only that the picture field becomes
			// non-empty.
			Assert.Equal("ok", Call<Reply>(cb => CGeoSound.Instance.updateGeoSoundPicture(doi, new byte[] { 1, 2, 3 }, (a, j) => cb(j)))["error"]);
			Assert.NotEqual("", Assert.Single(Call<List<CDataGeoSound>>(cb => CGeoSound.Instance.getGeoSound(doi, (a, list, info) => cb(list)))).picture);
			Assert.Equal("ok", Call<Reply>(cb => CGeoSound.Instance.deleteGeoSoundPicture(doi, (a, j) => cb(j)))["error"]);
			// After deletion the picture field is an empty string rather than null.
			Assert.Equal("", Assert.Single(Call<List<CDataGeoSound>>(cb => CGeoSound.Instance.getGeoSound(doi, (a, list, info) => cb(list)))).picture);
			Assert.Equal("ok", Call<Reply>(cb => CGeoSound.Instance.deleteGeoSound(doi, (a, j) => cb(j)))["error"]);
		} finally {
			HoldMarkerRefresh(false);
			SignOut();
		}
	}

	// Job: a geosound listed with more views than a short number holds.
	[Fact]
	public void AMuchViewedGeoSoundIsGotWithItsViews() {
		// The street band (GS007): 40000 views.
		Assert.Equal(40000, Assert.Single(Call<List<CDataGeoSound>>(cb => CGeoSound.Instance.getGeoSound("GS007", (a, list, info) => cb(list)))).nbviews);
	}

	// Job: an edit form bound to a data object: a field still null shows blank, and an enum field is edited by its name.
	[Fact]
	public void AnEditFormShowsANullFieldBlankAndTakesAnEnumByName() {
		GameObject form = new GameObject("GroupForm");
		try {
			dfPanel panel = form.AddComponent<dfPanel>();
			// A textbox named BindEdit_ plus a field name is the control bound to that field.
			foreach (string name in new[] { "BindEdit_doi", "BindEdit_type" })
				panel.AddControl(new GameObject(name).AddComponent<dfTextbox>());
			// doi is left null here, which the form shows as an empty string.
			CData.BindEditData(new CDataGroup { type = GroupType.trigger_show }, ref panel);
			Assert.Equal("", panel.Find<dfTextbox>("BindEdit_doi").Text);
			Assert.Equal("trigger_show", panel.Find<dfTextbox>("BindEdit_type").Text);
			panel.Find<dfTextbox>("BindEdit_doi").Text = "GRP003";
			panel.Find<dfTextbox>("BindEdit_type").Text = "trigger_hide";
			CDataGroup edited = new CDataGroup();
			// This overload reads the textboxes back into the object, parsing the enum text by its
			// name.
			CData.BindEditData(ref panel, edited);
			Assert.Equal("GRP003", edited.doi);
			Assert.Equal(GroupType.trigger_hide, edited.type);
		} finally {
			// The form GameObject is destroyed even if an assertion failed.
			UnityEngine.Object.Destroy(form);
		}
	}

	[Fact]
	public void AGeoSoundsPlayListIsGotAndOneWithoutHasNoItems() {
		CDataGeoSoundPlayList list = Call<CDataGeoSoundPlayList>(cb => CGeoSoundPlayList.Instance.getGeoSoundPlayList("GS006", cb.Invoke));
		Assert.Equal("PL001", list.playListID);
		Assert.Equal(PlayListType.youtube, list.playListType);
		Assert.Equal(new[] { "VID001", "VID002" }, list.playListItems.Select(i => i.itemID));
		// itemOrder is unsigned, and the second item has order 2.
		Assert.Equal(2u, list.playListItems[1].itemOrder);
		// A geosound without a playlist still yields a playlist object, whose item list is null
		// rather than empty.
		Assert.Null(Call<CDataGeoSoundPlayList>(cb => CGeoSoundPlayList.Instance.getGeoSoundPlayList("GS001", cb.Invoke)).playListItems);
	}

	[Fact]
	public void TheUserParametersAreGotAndTheSwitchesUpdated() {
		SignIn();
		try {
			CDataUserParameters got = Call<CDataUserParameters>(cb => CUserParameters.Instance.getUserParameters(cb.Invoke));
			Assert.Equal(5, got.maxChannel);
			Assert.Equal(1, got.totalContact);
			Assert.True(got.locationOnOff);
			// Both switches are sent, so historyOnOff is set explicitly to keep its value.
			CDataUserParameters off = new CDataUserParameters { historyOnOff = true, locationOnOff = false };
			Assert.Equal("ok", Call<Reply>(cb => CUserParameters.Instance.updateUserParameters(off, cb.Invoke))["error"]);
			Assert.False(Call<CDataUserParameters>(cb => CUserParameters.Instance.getUserParameters(cb.Invoke)).locationOnOff);
			// Location is switched back on so that the next run finds it true, as the earlier
			// assertion expects.
			off.locationOnOff = true;
			Call<Reply>(cb => CUserParameters.Instance.updateUserParameters(off, cb.Invoke));
		} finally {
			SignOut();
		}
	}

	[Fact]
	public void TheDictionaryGivesTheLabelsErrorsAndMessagesOfALanguage() {
		List<CDataDictionary> labels = Call<List<CDataDictionary>>(cb => CDictionary.Instance.LoadLabel(Language.fi, cb.Invoke));
		// Each entry carries the language it was loaded for.
		Assert.Contains(labels, e => e.ident == "Mute" && e.str == "Mykistä" && e.lang == Language.fi);
		// The application's own entries come with its doi.
		Assert.Contains(labels, e => e.ident == "HEADER_APPLICATION");
		Assert.Contains(Call<List<CDataDictionary>>(cb => CDictionary.Instance.LoadError(Language.en, cb.Invoke)), e => e.ident == "ERR_login" && e.str == "Wrong e-mail or password.");
		Assert.Contains(Call<List<CDataDictionary>>(cb => CDictionary.Instance.LoadMessage(Language.en, cb.Invoke)), e => e.ident == "MESS_quit" && e.str == "Quit IxnoTor?");
	}

	[Fact]
	public void ARefusedRequestIsKeptByCErrorAndTheCallbackStillGetsItsEmptyResult() {
		// The test starts signed out, which relies on the other tests signing out in their finally
		// blocks.
		Assert.False(CUser.Instance.IsConnected);
		Assert.Empty(Call<List<CDataGeoSound>>(cb => CGeoSound.Instance.getGeoSound("GS999", (a, list, info) => cb(list))));
		Refused("getGeoSound", "unknown geosound GS999");
		// A refused delete still calls back, with "nok" in the reply's error field.
		Assert.Equal("nok", Call<Reply>(cb => CGeoSound.Instance.deleteGeoSound("GS007", (a, j) => cb(j)))["error"]);
		Refused("deleteGeoSound", "not signed in");
		Assert.Empty(Call<List<CDataApplication>>(cb => CApplication.Instance.getApplication("APP999", (a, list) => cb(list))));
		Refused("getApplication", "unknown application APP999");
		// The playlist refusal is recorded under the item-listing request.
		Assert.Null(Call<CDataGeoSoundPlayList>(cb => CGeoSoundPlayList.Instance.getGeoSoundPlayList("GS999", cb.Invoke)).playListItems);
		Refused("listPlayListItem", "unknown geosound GS999");
		// When refused, the callback gets an object whose maxChannel equals that of a newly
		// constructed one.
		Assert.Equal(new CDataUserParameters().maxChannel, Call<CDataUserParameters>(cb => CUserParameters.Instance.getUserParameters(cb.Invoke)).maxChannel);
		Refused("getUserParameters", "not signed in");
	}

	[Fact]
	public void TheJsonHelpersReadASuccessAFailureAndAListEnvelope() {
		Reply ok = (Reply)Json.Deserialize("{\"error\":\"ok\",\"title\":\"Walk\",\"on\":\"1\",\"off\":\"0\",\"rate\":2.5,\"sound\":\"https:\\/\\/host\\/a.wav\","
			+ "\"nbItem\":2,\"items\":[{\"ident\":\"A\"},{\"ident\":\"B\"}]}");
		Reply nok = (Reply)Json.Deserialize("{\"error\":\"nok\",\"message\":\"refused\"}"), bare = (Reply)Json.Deserialize("{\"message\":\"ok\"}");
		// The status is true only when the error key holds "ok"; a reply with no error key counts
		// as failed.
		Assert.True(CWebInterface.checkJsonErrorStatus(ref ok));
		Assert.False(CWebInterface.checkJsonErrorStatus(ref nok));
		Assert.False(CWebInterface.checkJsonErrorStatus(ref bare));
		Assert.Equal("Walk", CWebInterface.getJsonString(ref ok, "title"));
		Assert.Equal("none", CWebInterface.getJsonString(ref ok, "author", "none"));
		Assert.True(CWebInterface.getJsonBool(ref ok, "on"));
		// The string "0" reads as false even when the default is true; the default only applies to
		// a missing key.
		Assert.False(CWebInterface.getJsonBool(ref ok, "off", true));
		Assert.True(CWebInterface.getJsonBool(ref ok, "missing", true));
		Assert.Equal(2.5, CWebInterface.getJsonDouble(ref ok, "rate"));
		// A missing number reads as 0.
		Assert.Equal(0, CWebInterface.getJsonDouble(ref ok, "missing"));
		// A sound is fetched as mp3 unless a wav of a synchro sound; a path goes http unless useHTTPS.
		Assert.Equal("https://host/a.mp3", CWebInterface.getJsonSoundFile(ref ok, "sound", false));
		Assert.Equal("https://host/a.wav", CWebInterface.getJsonSoundFile(ref ok, "sound", true));
		Assert.False(IxnoTor.Instance.useHTTPS);
		// With useHTTPS false, an https path is rewritten to http.
		Assert.Equal("http://host/a.wav", CWebInterface.getJsonPathFile(ref ok, "sound"));
		// A missing key gives an empty path, not null.
		Assert.Equal("", CWebInterface.getJsonPathFile(ref ok, "picture"));
		// The envelope as the list handlers read it.
		Assert.Equal(2L, (long)ok["nbItem"]);
		// Items come as a list of objects, each a dictionary; it is copied to a local because the
		// helpers take the reply by ref.
		Reply second = (Reply)((List<object>)ok["items"])[1];
		Assert.Equal("B", CWebInterface.getJsonString(ref second, "ident"));
	}
}
