// The left menu's entries, the HRTF picker, the test code icons, the information sound's mini panel, the carousel,
// the sound course's pick on the map and its way back from the navigation bar, the image picker's answer and the SD scene import, on the stand-in's seed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static Ui;

[Collection("App")]
public class PageTests
{
	readonly AppHost host;

	public PageTests(AppHost host) {
		this.host = host;
		AtTheStart();
	}

	// The channel put in place as a channel row does, the listener staying in GPS mode; its markers listed anew.
	static void SetChannel(string doi, int markers) {
		bool set = false;
		CChannel.Instance.getChannel(doi, channels => { CChannel.Instance.SetCurrentChannel(channels[0], false); set = true; });
		Assert.True(Until(() => set && Map.Instance.GeoMarkers.Count == markers, 30f));
	}

	[Fact]
	public void TheLeftMenuHoldsTheEntriesOfTheApplicationAndOpensTheirPages() {
		GameObject menu = OpenMenu();
		string[] entries = Find<dfScrollPanel>(menu, "MenuPanel").Controls.OrderBy(c => c.ZOrder).Select(c => c.name).ToArray();
		Assert.Equal(CApplication.CurrentApplication.menu_items.Where(item => !item.StartsWith("SPACER")), entries);
		// APPLICATIONS opens the chooser (ScreenTests).
		foreach (string[] entry in new[] { new[] { "LOGIN", "LoginPanel", "CloseButton" }, new[] { "HRTF", "HrtfPanel", "CloseWindow" } }) {
			Click(menu, entry[0]);
			GameObject page = Screen(entry[1]);
			Assert.True(page.activeSelf);
			Click(page, entry[2]);
			Assert.True(Until(() => !page.activeSelf));
			if (entry[0] == "LOGIN")
				menu = OpenMenu();
		}
		EngineHost.Run(0.5f);
	}

	[Fact]
	public void ThePlayButtonPlaysTheChannelsSoundsInTurnThenTheListEnds() {
		dfLabel nowPlaying = Find<dfLabel>(Screen("Footer"), "Title");
		List<string> played = new List<string>();
		try {
			// The sound course CH003 (GS005, GS006, GS009 by rank), in map mode: no zone is around the channel's place.
			SetChannel("CH003", 3);
			Click(OpenMenu(), "SetMapMode");
			EngineHost.Run(0.5f);
			Click(OpenMenu(), "TogglePlayChannel");
			Assert.True(Until(() => IxnoTor.Instance.PlayListMode));
			Assert.True(Until(() => {
				Marker playing = CGeoSound.Instance.CurrentPlayingMarker;
				if (playing != null && playing.IsPlaying() && nowPlaying.Text == playing.DataMonoGeoSound.title && !played.Contains(playing.MarkerDoi))
					played.Add(playing.MarkerDoi);
				return !IxnoTor.Instance.PlayListMode;
			}, 60f));
			Assert.Equal(new[] { "GS005", "GS006", "GS009" }, played);
			Assert.DoesNotContain(Map.Instance.GeoMarkers.Values, marker => marker.IsPlaying());
		} finally {
			Click(OpenMenu(), "SetGpsMode");
			SetChannel("CH001", 4);
		}
	}

	[Fact]
	public void TheHrtfPickerPreviewsTheTappedModelAndValidateKeepsItForLaterSounds() {
		int before = IxnoTor.Instance.hrtfIndex, picked = before == 3 ? 1 : 3;
		GameObject panel = Screen("HrtfPanel");
		AudioSource preview = Find<dfSprite>(panel, "HP").GetComponent<AudioSource>();
		// The preview's source (HP, beside Head) and the map's sources (beside the listener) take the model.
		Func<GameObject, int, bool> spatialisedWith = (root, model) => root.GetComponentsInChildren<AudioSource>(true)
			.Where(s => s.spatialize).All(s => s.GetSpatializerFloat(0, out float value) && value == model);
		try {
			Click(OpenMenu(), "HRTF");
			Assert.True(panel.activeSelf);
			Assert.True(Find<dfCheckbox>(panel, "Hrtf" + before).IsChecked);
			Find<dfCheckbox>(panel, "Hrtf" + picked).IsChecked = true;
			Assert.Equal(new[] { picked }, Enumerable.Range(0, 5).Where(i => Find<dfCheckbox>(panel, "Hrtf" + i).IsChecked));
			Assert.True(spatialisedWith(panel, picked));
			EngineHost.Run(1f);
			Assert.True(preview.isPlaying);
			Assert.Equal(before, IxnoTor.Instance.hrtfIndex);
			Click(panel, "ValidateButton");
			Assert.True(Until(() => !panel.activeSelf));
			Assert.Equal(picked, IxnoTor.Instance.hrtfIndex);
			Assert.True(spatialisedWith(Map.Instance.gameObject, picked));
			Assert.False(preview.isPlaying);
			// A binaural sound listed afterwards (the footsteps, GS005, in the sound course CH003) starts with the model.
			SetChannel("CH003", 3);
			Assert.True(spatialisedWith(Map.Instance.GeoMarkers["GS005"].gameObject, picked));
		} finally {
			CAudio.SetMainHrtfModel(before);
			SetChannel("CH001", 4);
		}
	}

	[Fact]
	public void TheTestCodePanelOpensFromTheMenuIconAndFromTheWelcomeIcon() {
		GameObject testCode = Screen("TestCodePanel");
		GameObject menu = OpenMenu();
		// The icon is bound once the application's menu icon is in.
		dfWebSprite icon = Find<dfWebSprite>(menu, "IconMenu");
		Assert.True(Until(() => icon.URL != null));
		icon.DoClick();
		Assert.True(testCode.activeSelf);
		Click(testCode, "CloseWindow");
		Assert.True(Until(() => !testCode.activeSelf));
		CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CGuiLeftMenu"));
		EngineHost.Run(0.5f);

		GameObject welcome = Screen("WelcomePanel");
		bool shown = welcome.activeSelf;
		if (!shown)
			CEvents.instance.Raise(new GameEvent(GameEventType.Open, "CGuiWelcome"));
		Click(welcome, "IconMenu");
		Assert.True(testCode.activeSelf);
		Click(testCode, "CloseWindow");
		Assert.True(Until(() => !testCode.activeSelf));
		if (!shown)
			CGuiWelcome.Instance.ClosePanel();
	}

	[Fact]
	public void AnInformationSoundShowsItsMiniPanelUntilAnotherSoundPlays() {
		try {
			// The welcome message (GS006, information with mini panel), then the blackbird (GS001).
			EngineHost.SetDeviceLocation(48.8885f, 2.3835f);
			Transform mini = null;
			Assert.True(Until(() => (mini = GameObject.Find("UI Root").transform.FindChild("InfoMiniPanel")) != null && mini.GetComponent<dfPanel>().IsVisible, 30f));
			Assert.Equal("Welcome", mini.GetComponent<dfPanel>().Find<dfLabel>("Title").Text);
			EngineHost.SetDeviceLocation(48.8880f, 2.3850f);
			Assert.True(Until(() => !mini.GetComponent<dfPanel>().IsVisible, 30f));
			Assert.Equal("GS001", CGeoSound.Instance.CurrentPlayingGeosound.doi);
		} finally {
			// The message hid the lawn (group GRP002): the channel's markers anew.
			EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
			SetChannel("CH001", 4);
		}
	}

	[Fact]
	public void TheGeoSoundPanelsCarouselShowsTheSoundsPicturesFromTheService() {
		GameObject panel = CGuiFlatGeoSound.Instance.goPanel;
		CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(Map.Instance.GeoMarkers["GS001"].DataMonoGeoSound);
		Assert.True(panel.activeSelf);
		EngineHost.Run(1f);
		dfWebSprite picture = Find<dfWebSprite>(panel, "Bind_picture");
		List<string> shown = new List<string>();
		for (int i = 0; i < 3; i++) {
			Click(panel, "Next");
			shown.Add(Regex.Match(picture.URL, "type=\\w+&doi=\\w+").Value);
		}
		Assert.Equal(new[] { "type=carousel&doi=PIC001", "type=carousel&doi=PIC002", "type=geosound_picture&doi=GS001" }, shown);
		Click(panel, "CloseWindow");
		Assert.True(Until(() => !panel.activeSelf));
	}

	[Fact]
	public void TheSoundCoursePanelLeavesForItsMarkersOnTheMapAndTheNavigationBarBringsItBack() {
		GameObject navigation = Screen("NavigationPanel");
		CGuiSoundCourse soundCourse = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
		GameObject button = navigation.transform.FindChild("SelectGeoSoundFromMap").gameObject;
		try {
			// CH003 is a sound course: GS005 is its first stop.
			SetChannel("CH003", 3);
			Assert.True(Until(() => CDisplaySoundCourseMarker.SoundCourseDisplayed));
			Assert.Equal("1", CDisplaySoundCourseMarker.GeoMarkers[1].rankLabel.Text);
			Click(navigation, "SoundCourse");
			Assert.True(soundCourse.goPanel.activeSelf);
			Assert.Equal("CH003", soundCourse.CurrentMonoSoundCourse.doi);
			// Picking a sound on the map: the panel gives way and the course's markers show their rank alone.
			Transform first = Map.Instance.GeoMarkers["GS005"].GeoSoundTransform;
			Click(soundCourse.goPanel, "SelectFromMapButton");
			Assert.True(IxnoTor.Instance.SelectGeoSoundFromMapMode);
			Assert.True(Until(() => !soundCourse.goPanel.activeSelf && button.activeSelf, 3f));
			Assert.False(first.FindChild("Sphere").FindChild("VoidSprite").gameObject.activeSelf);
			Assert.Equal("1", first.FindChild("CubeRank").FindChild("Info").GetComponent<TextMesh>().text);
			// The navigation bar's button ends the mode, brings the panel back and redraws the path.
			Click(navigation, "SelectGeoSoundFromMap");
			Assert.False(IxnoTor.Instance.SelectGeoSoundFromMapMode);
			Assert.True(soundCourse.goPanel.activeSelf);
			Assert.False(CDisplaySoundCourseMarker.SoundCourseDisplayed);
			Assert.True(Until(() => CDisplaySoundCourseMarker.SoundCourseDisplayed && !button.activeSelf, 3f));
			Assert.True(first.FindChild("Sphere").FindChild("VoidSprite").gameObject.activeSelf);
			Click(soundCourse.goPanel, "CloseButton");
			Assert.True(Until(() => !soundCourse.goPanel.activeSelf));
		} finally {
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;
			SetChannel("CH001", 4);
		}
	}

	[Fact]
	public void TheImagePickersAnswerGoesBackToItsCaller() {
		string chosen = null;
		CImageSelector.Instance.OpenImageSelector(path => chosen = path);
		CImageSelector.Instance.onActivityResult(128, -1, new AndroidJavaObject("android.content.Intent").Answer("getDataString", "content://media/external/images/media/7"));
		Assert.Equal("content://media/external/images/media/7", chosen);
		CGuiInformationMessage information = IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
		Assert.True(information.goPanel.activeSelf);
		Click(information.goPanel, "CloseButton");
		Assert.True(Until(() => !information.goPanel.activeSelf));
	}

	[Fact]
	public void AnSDSceneChosenInTheFileDialogPutsItsGeoSoundsOnTheMap() {
		// A scene in the service's list form: the street band (GS007), not in CH001.
		string file = Path.Combine(Application.persistentDataPath, "scene.json");
		using (HttpClient http = new HttpClient()) {
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, host.BaseUrl + "/geosound");
			request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "action", "getGeoSound" }, { "geosounddoi", "GS007" } });
			using (StreamReader reply = new StreamReader(http.Send(request).Content.ReadAsStream()))
				File.WriteAllText(file, reply.ReadToEnd());
		}
		try {
			Click(Screen("NavigationPanel"), "ImportSDScene");
			Assert.True(UniFileBrowser.use.ChooseFile(file));
			Assert.Equal("Street band", Map.Instance.GeoMarkers["GS007"].DataMonoGeoSound.title);
			// The channel's next listing leaves it in place.
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			EngineHost.Run(2f);
			Assert.True(Map.Instance.GeoMarkers.ContainsKey("GS007"));
		} finally {
			SetChannel("CH001", 4);
		}
	}
}
