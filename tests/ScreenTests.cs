// Every screen opens from where the app opens it, shows the stand-in's data (stubs/WebService/seed.json) and its controls work.
// The tests run in declaration order: the start opens the welcome page, and the application chooser loads its list once (after the test code).
using System;
using System.Collections.Generic;
using System.Linq;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using static Ui;

/// <summary>
/// The App collection gives these tests the one AppHost that the other test classes share, and
/// xUnit does not run them alongside those classes. The orderer is named by its CLR name, which has
/// a plus sign for the nested type, and by the assembly Tests.
/// </summary>
[Collection("App")]
[TestCaseOrderer("ScreenTests+InOrder", "Tests")]
public class ScreenTests
{
	/// <summary>
	/// Orders by the MetadataToken of each test method. The C# compiler gives the methods of a type
	/// rising tokens in source order, so sorting by token gives the order in this file. The cast
	/// expects tests found by reflection.
	/// </summary>
	public class InOrder : ITestCaseOrderer {
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase {
			return cases.OrderBy(c => ((IReflectionMethodInfo)c.TestMethod.Method).MethodInfo.MetadataToken);
		}
	}

	/// <summary>
	/// xUnit builds a new instance for each test, so AtTheStart runs before every one of them.
	/// </summary>
	public ScreenTests(AppHost host) {
		AtTheStart();
	}

	[Fact]
	public void TheWelcomePageOfTheNewApplicationSwitchesTheLanguageAndClosesToTheHeader() {
		GameObject welcome = Screen("WelcomePanel");
		// Opened by the start (APP001 is new), over the mask.
		Assert.True(welcome.activeSelf);
		Assert.True(IxnoTor.Instance.GlobalMask.enabled);
		dfLabel title = Find<dfLabel>(welcome, "WelcomeTitle");
		Assert.Equal("Welcome", title.Text);
		dfDropdown language = Find<dfDropdown>(welcome, "LanguageSelector");
		// The dropdown lists only these two languages, and index 1 is SUOMI.
		Assert.Equal(new[] { "ENGLISH", "SUOMI" }, language.Items);
		// Picking Finnish switches three things, and each is checked: the page title, the app's
		// current language and the application's subtitle.
		language.SelectedIndex = 1;
		Assert.True(Until(() => title.Text == "Tervetuloa"));
		Assert.Equal(Language.fi, IxnoTor.Instance.currentLanguage);
		Assert.True(Until(() => CApplication.CurrentApplication.subtitle == "Puiston äänet"));
		// Going back to index 0 waits for both the title and the subtitle, so the tests after this
		// one start in English.
		language.SelectedIndex = 0;
		Assert.True(Until(() => title.Text == "Welcome" && CApplication.CurrentApplication.subtitle == "Sounds of the park"));

		// Closing the welcome page also takes the mask away. CloseHeader then expects the header's
		// channel list to be open and closes it.
		Click(welcome, "WelcomeButton");
		Assert.True(Until(() => !welcome.activeSelf));
		Assert.False(IxnoTor.Instance.GlobalMask.enabled);
		CloseHeader();
	}

	// The application chooser, opened as the left menu's APPLICATIONS item opens it.
	static GameObject OpenChooserFromTheMenu() {
		Click(OpenMenu(), "APPLICATIONS");
		return Screen("ApplicationPanel");
	}

	[Fact]
	public void TheTestCodeRevealsAHiddenApplicationInTheChooser() {
		GameObject testCode = Screen("TestCodePanel");
		Raise(GameEventType.Open, "CGuiTestCode");
		Assert.True(testCode.activeSelf);
		Find<dfTextbox>(testCode, "TestCode").Text = "IXNOLAB";
		Click(testCode, "ValidateButton");
		Assert.True(Until(() => !testCode.activeSelf));
		Assert.Equal("IXNOLAB", CGuiTestCode.ApplicationTestCode);

		GameObject chooser = OpenChooserFromTheMenu();
		Assert.True(chooser.activeSelf);
		dfScrollPanel cards = null;
		// Find can give null until the chooser has built PageItems, so the lookup is done inside
		// the wait. The test code makes the chooser list two cards, and the hidden APP002 is one
		// of them.
		Assert.True(Until(() => (cards = Find<dfScrollPanel>(chooser, "PageItems")) != null && cards.Controls.Count == 2));
		Assert.Equal("IxnoTor Lab", cards.Find<dfPanel>("APP002").Find<dfLabel>("Title").Text);
		Raise(GameEventType.Close, "CGuiApplication");
		Assert.True(Until(() => !chooser.activeSelf));
		// Put back: no code.
		Raise(GameEventType.Open, "CGuiTestCode");
		Click(testCode, "ValidateButton");
		Assert.Equal("", CGuiTestCode.ApplicationTestCode);
	}

	// Picks an application in the chooser (opened by its Open event) and waits for its highlight channel.
	static void SelectApplication(string doi, string channelDoi, Action meanwhile = null) {
		Raise(GameEventType.Open, "CGuiApplication");
		GameObject chooser = Screen("ApplicationPanel");
		Assert.True(chooser.activeSelf);
		Find<dfPanel>(chooser, doi).DoClick();
		Assert.False(chooser.activeSelf);
		if (meanwhile != null)
			meanwhile();
		Assert.True(Until(() => CChannel.Instance.CurrentChannel.doi == channelDoi));
		Assert.Equal(doi, IxnoTor.Instance.application_doi);
		// The channel list that the choice opens.
		CloseHeader();
	}

	/// <summary>
	/// The one-second run lets the list's opening end before the Close event.
	/// TheHeadersChannelListSwitchesChannel relies on the same thing.
	/// </summary>
	static void CloseHeader() {
		GameObject channels = Screen("Header").transform.FindChild("ChannelListPanel").gameObject;
		Assert.True(channels.activeSelf);
		EngineHost.Run(1f);
		Raise(GameEventType.Close, "CLayoutHeader");
		Assert.True(Until(() => !channels.activeSelf));
	}

	[Fact]
	public void TheChooserListsAndFiltersTheApplicationsAndSelectingOneLoadsItsChannel() {
		GameObject chooser = Screen("ApplicationPanel");
		Raise(GameEventType.Open, "CGuiApplication");
		// The four category counters, in order from CountCategory_1 to CountCategory_4, must read
		// 2, 1, 0 and 1.
		Assert.Equal(new[] { "2", "1", "0", "1" }, Enumerable.Range(1, 4).Select(i => Find<dfLabel>(chooser, "CountCategory_" + i).Text).ToArray());
		dfPanel lab = Find<dfPanel>(chooser, "APP002"), walks = Find<dfPanel>(chooser, "APP001");
		Assert.Equal("Sounds of the park", walks.Find<dfLabel>("Subtitle").Text);
		// The checkbox named 4 keeps only the lab card visible and sets the music title. The
		// checkbox named 1 makes the walks card visible again.
		Find<dfCheckbox>(chooser, "4").DoClick();
		Assert.True(lab.IsVisible);
		Assert.False(walks.IsVisible);
		Assert.Equal(CLabel.getLabel(LabelID.MUSIC_TITLE), Find<dfLabel>(chooser, "CategoryTitle").Text);
		Find<dfCheckbox>(chooser, "1").DoClick();
		Assert.True(walks.IsVisible);
		SelectApplication("APP002", "CH002");
		Assert.Equal("IxnoTor Lab", CApplication.CurrentApplication.title);
		// APP002's channel CH002 must list GS004 and nothing else.
		Assert.True(Until(() => Map.Instance.GeoMarkers.Keys.SequenceEqual(new[] { "GS004" })));
		// Its sounds loaded (the waiting panel closes) before the next choice.
		Assert.True(Until(() => !Screen("WaitingPanel").activeSelf));
		SelectApplication("APP001", "CH001");
		// Back on APP001, CH001 shows its four markers again.
		Assert.True(Until(() => Map.Instance.GeoMarkers.Count == 4));
	}

	[Fact]
	public void TheWaitingPanelFollowsTheDownloadOfASynchroChannel() {
		GameObject waiting = Screen("WaitingPanel");
		dfProgressBar progress = Find<dfProgressBar>(waiting, "Progress");
		// CH002, APP002's highlight channel, is synchro: its sounds load under the waiting panel, then start together.
		SelectApplication("APP002", "CH002", () => {
			Assert.True(Until(() => waiting.activeSelf));
			Assert.Equal("Chargement en cours...", Find<dfLabel>(waiting, "Label").Text);
			Assert.True(Until(() => progress.Value == 100 * WebController.Instance.wwwProgress && progress.Value > 0));
			Assert.True(Until(() => !waiting.activeSelf));
			Assert.True(Map.Instance.GeoMarkers["GS004"].MarkerSoundReady);
		});
		// Puts APP001 and CH001 back for the tests that follow.
		SelectApplication("APP001", "CH001");
	}

	/// <summary>
	/// Looked up on each use, with GetComponent on the app's object.
	/// </summary>
	static CLocation Location { get { return IxnoTor.Instance.GetComponent<CLocation>(); } }

	/// <summary>
	/// The callback only sets done. The wait needs both the callback and a Pro account, since
	/// creating a channel needs the Add button, which is enabled only for this user.
	/// </summary>
	static void SignInPro() {
		bool done = false;
		CUser.Instance.login("pro@ixnotor.test", "pro", j => done = true);
		Assert.True(Until(() => done) && CUser.Instance.isUserPro);
	}

	[Fact]
	public void TheChannelListSelectsAChannelAndAProOwnerCreatesAndEditsOne() {
		GameObject panel = IxnoTor.Instance.GetComponent<CGuiChannelSelector>().goPanel;
		dfScrollPanel rows = Find<dfScrollPanel>(panel, "ChannelScrollPanel");
		// The rows come from the service, so the test waits for CH003's row before it reads the
		// list. The current channel CH001 must be ticked, and Add is disabled while signed out.
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Until(() => Row(rows, "CH003") != null));
		Assert.True(Row(rows, "CH001").Find<dfCheckbox>("ChannelCheckbox").IsChecked);
		Assert.Equal("Sounds placed along the park's paths.", Find<dfLabel>(panel, "Description").Text);
		Assert.False(Find<dfButton>(panel, "AddButton").enabled);
		// Ticking a row sets the current channel at once. The panel closes and the channel's
		// markers arrive later, which is why only that part is waited for.
		Row(rows, "CH003").Find<dfCheckbox>("ChannelCheckbox").DoClick();
		Assert.Equal("CH003", CChannel.Instance.CurrentChannel.doi);
		Assert.True(Until(() => !panel.activeSelf && Map.Instance.GeoMarkers.ContainsKey("GS005")));
		// The listener went to the channel, in map mode.
		Assert.True(Location.Manual);
		// The chosen channel is stored in PlayerPrefs under the key Channel.
		Assert.Equal("CH003", PlayerPrefs.GetString("Channel", ""));

		SignInPro();
		// The 1.1-second run lets the closed list finish its clean-up before it is opened again.
		// The test-code test does the same.
		EngineHost.Run(1.1f);
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Find<dfButton>(panel, "AddButton").enabled);
		Assert.True(Until(() => Row(rows, "CH001") != null));
		GameObject edit = IxnoTor.Instance.GetComponent<CGuiChannelSelector>().goEditChannelPanel;
		// Add opens the editor in create mode, so Update is disabled there.
		Click(panel, "AddButton");
		Assert.True(edit.activeSelf);
		Assert.False(Find<dfButton>(edit, "UpdateButton").enabled);
		// The latitude box is filled with the map centre's latitude, which is element 1 of
		// CenterWGS84, rounded to 7 decimals. It is parsed with the invariant culture so a decimal
		// comma cannot break the comparison.
		Assert.Equal(Math.Round(Map.Instance.CenterWGS84[1], 7), double.Parse(Find<dfTextbox>(edit, "BindEdit_latitude").Text, System.Globalization.CultureInfo.InvariantCulture));
		Find<dfTextbox>(edit, "BindEdit_title").Text = "Canal walk";
		Find<dfTextbox>(edit, "BindEdit_description").Text = "Along the locks.";
		Click(edit, "CreateButton");
		dfControl created = null;
		// The new channel's doi is not known yet, so its row is found by its title.
		Assert.True(Until(() => !edit.activeSelf && (created = rows.Controls.FirstOrDefault(r => r.Find<dfLabel>("ChannelLabel").Text == "Canal walk")) != null));
		Assert.True(created.Find<dfSlicedSprite>("EditButton").enabled);
		created.Find<dfSlicedSprite>("EditButton").DoClick();
		Assert.True(edit.activeSelf);
		Assert.Equal("Along the locks.", Find<dfTextbox>(edit, "BindEdit_description").Text);
		// Opened from the row's edit button, the editor is in update mode, so Create is disabled.
		Assert.False(Find<dfButton>(edit, "CreateButton").enabled);
		Find<dfTextbox>(edit, "BindEdit_title").Text = "Canal walk at night";
		Click(edit, "UpdateButton");
		// The doi is read from the row itself, so the row can be found again after the update
		// lists the channels anew.
		string doi = created.GetComponent<CDataMonoChannel>().doi;
		Assert.True(Until(() => !edit.activeSelf && Row(rows, doi) != null && Row(rows, doi).Find<dfLabel>("ChannelLabel").Text == "Canal walk at night"));

		// Put back: CH001, GPS mode, signed out.
		Row(rows, "CH001").Find<dfCheckbox>("ChannelCheckbox").DoClick();
		Assert.True(Until(() => !panel.activeSelf && CChannel.Instance.CurrentChannel.doi == "CH001"));
		// Setting Manual to false goes back to GPS mode. The logout callback is awaited so that
		// the next test starts signed out.
		Location.Manual = false;
		bool done = false;
		CUser.Instance.logout(j => done = true);
		Assert.True(Until(() => done));
	}

	[Fact]
	public void TheChannelListsTestCodeListsAChannelBehindTheCode() {
		GameObject panel = IxnoTor.Instance.GetComponent<CGuiChannelSelector>().goPanel;
		GameObject testCode = Screen("TestCodePanel");
		dfScrollPanel rows = Find<dfScrollPanel>(panel, "ChannelScrollPanel");
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Until(() => Row(rows, "CH001") != null));
		// Without the code, CH004 is not listed.
		Assert.Null(Row(rows, "CH004"));
		Click(panel, "TestCodeButton");
		Assert.True(testCode.activeSelf);
		Find<dfTextbox>(testCode, "TestCode").Text = "GARDEN";
		Click(testCode, "ValidateButton");
		Assert.True(Until(() => !testCode.activeSelf));
		// The channel's test code is stored apart from the application's, which stays empty.
		Assert.Equal("GARDEN", CGuiTestCode.ChannelTestCode);
		Assert.Equal("", CGuiTestCode.ApplicationTestCode);
		// The list asked again lists the hidden garden (CH004); the earlier list's clean-up ends first.
		Click(panel, "CloseButton");
		Assert.True(Until(() => !panel.activeSelf));
		EngineHost.Run(1.1f);
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Until(() => Row(rows, "CH004") != null));
		Assert.Equal("Garden", Row(rows, "CH004").Find<dfLabel>("ChannelLabel").Text);
		// Put back: no code.
		Click(panel, "TestCodeButton");
		Click(testCode, "ValidateButton");
		Assert.Equal("", CGuiTestCode.ChannelTestCode);
		Click(panel, "CloseButton");
		Assert.True(Until(() => !panel.activeSelf));
		EngineHost.Run(1.1f);
	}

	[Fact]
	public void TheHeadersChannelListSwitchesChannel() {
		GameObject header = Screen("Header");
		dfLabel title = Find<dfLabel>(header, "ChannelTitle");
		dfScrollPanel rows = Find<dfScrollPanel>(header, "ChannelScrollPanel");
		Assert.Equal(CChannel.Instance.GetCurrentChannelTitle(true), title.Text);
		title.DoClick();
		Assert.True(Until(() => Row(rows, "CH003") != null));
		Assert.Equal("Follow the sounds", Row(rows, "CH003").Find<dfLabel>("SubTitle").Text);
		// (the list closes once its opening has ended)
		EngineHost.Run(1f);
		// Clicking a header row changes the channel at once. The list hides and the markers
		// follow, and the title then shows the new channel.
		Row(rows, "CH003").DoClick();
		Assert.Equal("CH003", CChannel.Instance.CurrentChannel.doi);
		Assert.True(Until(() => !rows.gameObject.activeInHierarchy && Map.Instance.GeoMarkers.ContainsKey("GS005")));
		Assert.Equal(CChannel.Instance.GetCurrentChannelTitle(true), title.Text);
		title.DoClick();
		Assert.True(Until(() => Row(rows, "CH001") != null));
		EngineHost.Run(1f);
		Row(rows, "CH001").DoClick();
		// Back on CH001: four markers, with GS001 among them.
		Assert.True(Until(() => !rows.gameObject.activeInHierarchy && Map.Instance.GeoMarkers.Count == 4 && Map.Instance.GeoMarkers.ContainsKey("GS001")));
	}

	[Fact]
	public void TheLeftMenuSwitchesBetweenMapAndGpsMode() {
		GameObject menu = Screen("LeftMenu");
		// Each half-second run lets the menu's opening or closing end before the next click.
		Click(menu, "MenuButton");
		EngineHost.Run(0.5f);
		// SetMapMode must switch to manual location, close the menu, and show the sprites of map
		// mode.
		Click(menu, "SetMapMode");
		Assert.True(Location.Manual);
		Assert.False(menu.GetComponent<CGuiLeftMenu>().IsOpen);
		Assert.Equal("ordinateur noir 80x80", Find<dfSprite>(menu, "FromHome").SpriteName);
		Assert.Equal("bouton-right-on", Find<dfLabel>(menu, "SetMapMode").BackgroundSprite);
		// The listener is put at the channel's place.
		Assert.True(Until(() => GeoHelpers.ComputeDistance(Map.Instance.GetLocationMarkerLatitude(), Map.Instance.GetLocationMarkerLongitude(), 48.8873776, 2.3855842) < 1));
		EngineHost.Run(0.5f);
		Click(menu, "MenuButton");
		EngineHost.Run(0.5f);
		// Back in GPS mode, the listener marker must return to within 1 of the device's start
		// place, as ComputeDistance measures it.
		Click(menu, "SetGpsMode");
		Assert.False(Location.Manual);
		Assert.Equal("pieton noir 80x80", Find<dfSprite>(menu, "InSitu").SpriteName);
		Assert.True(Until(() => GeoHelpers.ComputeDistance(Map.Instance.GetLocationMarkerLatitude(), Map.Instance.GetLocationMarkerLongitude(), AppHost.StartLatitude, AppHost.StartLongitude) < 1));
		EngineHost.Run(0.5f);
	}

	[Fact]
	public void TheMapsZoomButtonsStepTheZoomUpToItsMaximum() {
		GameObject zoom = Screen("Zoom");
		// Each button steps the rounded zoom by one: 16, then 17, then 15.
		Assert.Equal(16, Map.Instance.RoundedZoom);
		Click(zoom, "ZoomIn");
		Assert.Equal(17, Map.Instance.RoundedZoom);
		Click(zoom, "ZoomOut");
		Click(zoom, "ZoomOut");
		Assert.Equal(15, Map.Instance.RoundedZoom);
		// Map_MaxZoom is 19.
		for (int i = 0; i < 5; i++)
			Click(zoom, "ZoomIn");
		Assert.Equal(19, Map.Instance.RoundedZoom);
		for (int i = 0; i < 3; i++)
			Click(zoom, "ZoomOut");
		Assert.Equal(16, Map.Instance.RoundedZoom);
	}

	[Fact]
	public void TheFooterListsTheNearbySoundsAndMutesOne() {
		GameObject footer = Screen("Footer");
		dfScrollPanel rows = Find<dfScrollPanel>(footer, "SoundScrollPanel");
		Click(footer, "CountPlaying");
		// CountPlaying opens the footer's list. The doi values are sorted before the comparison
		// because the order of the rows is not part of the check.
		Assert.True(Until(() => rows.Controls.Count == 3));
		// The ambience (GS003) is not listed.
		Assert.Equal(new[] { "GS001", "GS002", "GS006" }, rows.Controls.Select(r => r.GetComponent<CDataMonoGeoSound>().doi).OrderBy(d => d));
		Assert.Equal("Blackbird", Row(rows, "GS001").Find<dfLabel>("Title").Text);
		// In the blackbird's zone: it plays, shown in the footer and in its row with its mute box.
		EngineHost.SetDeviceLocation(48.8880f, 2.3850f);
		dfCheckbox mute = Row(rows, "GS001").Find<dfCheckbox>("SoundCheckBox");
		// The mute box shows only once the blackbird plays. The wait has a limit of 30, since the
		// sound has to load after the move.
		Assert.True(Until(() => mute.IsVisible, 30f));
		Assert.Equal("Blackbird", Find<dfLabel>(footer, "Title").Text);
		// Muting from the row sets the marker's Mute flag and also ticks the box in the footer's
		// current-sound block. A second click clears the flag.
		mute.DoClick();
		Marker blackbird = Map.Instance.GeoMarkers["GS001"];
		Assert.True(blackbird.CheckMarkerStatus(MarkerStatusFlag.Mute));
		Assert.True(Find<dfCheckbox>(Find<dfPanel>(footer, "CurrentGeoSoundBlock").gameObject, "SoundCheckBox").IsChecked);
		mute.DoClick();
		Assert.False(blackbird.CheckMarkerStatus(MarkerStatusFlag.Mute));
		// The listener goes back to the start, and the list is closed again so that it does not
		// stay open for later tests.
		EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
		EngineHost.Run(1f);
		Click(footer, "CountPlaying");
		Assert.True(Until(() => !rows.gameObject.activeInHierarchy));
	}

	[Fact]
	public void TheGeoSoundPanelShowsASoundAndPlaysAndPausesIt() {
		GameObject footer = Screen("Footer");
		dfScrollPanel rows = Find<dfScrollPanel>(footer, "SoundScrollPanel");
		Click(footer, "CountPlaying");
		Assert.True(Until(() => Row(rows, "GS006") != null));
		// The info button of GS006's row opens the sound's panel with its title and description.
		Row(rows, "GS006").Find<dfButton>("InfoButton").DoClick();
		GameObject panel = CGuiFlatGeoSound.Instance.goPanel;
		Assert.True(panel.activeSelf);
		Assert.Equal("Welcome", Find<dfLabel>(panel, "HeaderTitle").Text);
		Assert.Equal("Welcome to the park.", Find<dfRichTextLabel>(panel, "Bind_description").Text);
		AudioSource player = panel.GetComponent<AudioSource>();
		// The clip must be loaded before play is pressed. The slider must have moved after half a
		// second of playing.
		Assert.True(Until(() => player.clip != null, 30f));
		dfSprite playPause = Find<dfSprite>(panel, "PlayPause");
		playPause.DoClick();
		Assert.True(player.isPlaying);
		Assert.Equal("pause", playPause.SpriteName);
		EngineHost.Run(0.5f);
		Assert.True(Find<dfSlider>(panel, "TimeSlider").Value > 0);
		playPause.DoClick();
		Assert.False(player.isPlaying);
		Assert.Equal("play", playPause.SpriteName);
		Click(panel, "CloseWindow");
		Assert.True(Until(() => !panel.activeSelf));
		// Opened again, it waits for the play button.
		Row(rows, "GS006").Find<dfButton>("InfoButton").DoClick();
		EngineHost.Run(0.5f);
		Assert.False(player.isPlaying);
		Click(panel, "CloseWindow");
		Assert.True(Until(() => !panel.activeSelf));
		Click(footer, "CountPlaying");
		Assert.True(Until(() => !rows.gameObject.activeInHierarchy));
	}

	// On the device a hidden or disabled control can't be pressed.
	[Fact]
	public void ATapOnAHiddenOrADisabledControlDoesNothing() {
		GameObject navigation = Screen("NavigationPanel");
		// Hidden: the way back to the sound course, outside the select-from-map mode.
		Assert.False(navigation.transform.FindChild("SelectGeoSoundFromMap").gameObject.activeSelf);
		// The control is hidden, so the click must not open the sound course panel.
		Click(navigation, "SelectGeoSoundFromMap");
		EngineHost.Run(0.5f);
		Assert.False(IxnoTor.Instance.GetComponent<CGuiSoundCourse>().goPanel.activeSelf);
		// Disabled: a new channel, signed out.
		CGuiChannelSelector channels = IxnoTor.Instance.GetComponent<CGuiChannelSelector>();
		Click(navigation, "Channels");
		// Add is disabled while signed out, so clicking it must leave the editor closed.
		Assert.False(Find<dfButton>(channels.goPanel, "AddButton").enabled);
		Click(channels.goPanel, "AddButton");
		Assert.False(channels.goEditChannelPanel.activeSelf);
		Click(channels.goPanel, "CloseButton");
		Assert.True(Until(() => !channels.goPanel.activeSelf));
		// Lets the channel list's clean-up end before the next test.
		EngineHost.Run(1.1f);
	}

	// What every dialog rests on: turned, the open panel fits the screen again (CGuiCameraHelper); dragged a little and slowly it
	// comes back to its place (its Show tween), a quick left swipe closes it (CTouchGesture).
	[Fact]
	public void AnOpenDialogFitsTheTurnedScreenComesBackAfterAShortDragAndAQuickLeftSwipeClosesIt() {
		GameObject legal = IxnoTor.Instance.GetComponent<CGuiLegalInfo>().goPanel;
		dfPanel panel = legal.GetComponent<dfPanel>();
		Click(Screen("NavigationPanel"), "Legal");
		Assert.True(legal.activeSelf);
		// One frame is enough for the open panel to take the landscape size. The portrait size is
		// given half a second.
		EngineHost.SetScreenSize(1920, 1080);
		EngineHost.Step();
		Assert.Equal(new Vector2(1920, 1080), panel.Size);
		EngineHost.SetScreenSize(1080, 1920);
		EngineHost.Run(0.5f);
		Assert.Equal(new Vector2(1080, 1920), panel.Size);
		Assert.Equal(0, panel.RelativePosition.x);
		// 100 px to the left in a second, then let go.
		EngineHost.SetMouse(new Vector3(900, 800), true);
		EngineHost.Step();
		EngineHost.SetMouse(new Vector3(800, 800), true);
		EngineHost.Run(1f);
		Assert.Equal(-100, panel.RelativePosition.x);
		EngineHost.SetMouse(new Vector3(800, 800), false);
		Assert.True(Until(() => panel.RelativePosition.x == 0, 1f));
		Assert.True(legal.activeSelf);
		// 200 px in a frame.
		EngineHost.SetMouse(new Vector3(900, 800), true);
		EngineHost.Step();
		EngineHost.SetMouse(new Vector3(700, 800), true);
		EngineHost.Step();
		Assert.Equal(-200, panel.RelativePosition.x);
		EngineHost.SetMouse(new Vector3(100, 800), false);
		Assert.True(Until(() => !legal.activeSelf, 1f));
	}

	// Job: the channel list (CGuiChannelSelector): closed and opened again within a second, it keeps the rows and the description
	// it lists anew.
	[Fact]
	public void TheChannelListOpenedAgainWithinASecondKeepsItsRows() {
		GameObject panel = IxnoTor.Instance.GetComponent<CGuiChannelSelector>().goPanel;
		dfScrollPanel rows = Find<dfScrollPanel>(panel, "ChannelScrollPanel");
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Until(() => Row(rows, "CH001") != null));
		Click(panel, "CloseButton");
		Assert.True(Until(() => !panel.activeSelf));
		// Reopened at once, without the usual 1.1-second wait, so the earlier close's clean-up is
		// still running. After that time has passed, the row and the description must still be
		// there.
		Click(Screen("NavigationPanel"), "Channels");
		Assert.True(Until(() => Row(rows, "CH001") != null));
		EngineHost.Run(1.1f);
		Assert.NotNull(Row(rows, "CH001"));
		Assert.Equal("Sounds placed along the park's paths.", Find<dfLabel>(panel, "Description").Text);
		Click(panel, "CloseButton");
		Assert.True(Until(() => !panel.activeSelf));
		// Lets the last close's clean-up end before the next test.
		EngineHost.Run(1.1f);
	}

	// Job: the dialogs' panel stack (CGuiDialog): the back key closes the topmost panel, one a press; a close for a panel that
	// is not open leaves the open ones, and the input level, as they are.
	[Fact]
	public void TheBackKeyClosesOnePanelAPressAndACloseForAClosedPanelLeavesTheOthers() {
		GameObject channels = IxnoTor.Instance.GetComponent<CGuiChannelSelector>().goPanel;
		GameObject testCode = Screen("TestCodePanel");
		Click(Screen("NavigationPanel"), "Channels");
		// The test code panel opens over the channel list, so one Escape must close only the test
		// code panel.
		Click(channels, "TestCodeButton");
		Assert.True(testCode.activeSelf);
		EngineHost.PressKey(KeyCode.Escape);
		Assert.True(Until(() => !testCode.activeSelf));
		Assert.True(channels.activeSelf);
		// The legal page is not open.
		int level = IxnoTor.MapInputLevel;
		Raise(GameEventType.Close, "CGuiLegalInfo");
		Assert.Equal(level, IxnoTor.MapInputLevel);
		Assert.True(IxnoTor.Instance.EditMode);
		EngineHost.PressKey(KeyCode.Escape);
		Assert.True(Until(() => !channels.activeSelf));
		// Closing the channel list lowers the map's input level by exactly one.
		Assert.Equal(level - 1, IxnoTor.MapInputLevel);
		EngineHost.Run(1.1f);
	}

	// Job: the footer's sound list (CLayoutFooter): with a hide slower than half a second it still closes and opens again.
	[Fact]
	public void TheFootersSoundListClosesAfterASlowHideAndOpensAgain() {
		GameObject footer = Screen("Footer");
		dfScrollPanel rows = Find<dfScrollPanel>(footer, "SoundScrollPanel");
		// The list's tween named Hide is made 0.8 seconds long for this test. The finally block
		// puts its length back, so later tests keep the usual timing.
		dfTweenComponentBase hide = Find<dfPanel>(footer, "SoundListPanel").GetComponents<dfTweenComponentBase>().First(t => t.TweenName == "Hide");
		float length = hide.Length;
		try {
			hide.Length = 0.8f;
			Click(footer, "CountPlaying");
			Assert.True(Until(() => rows.Controls.Count == 3));
			EngineHost.Run(1f);
			Click(footer, "CountPlaying");
			// The list is given up to 3 to close after the slow hide. It is then opened and closed
			// once more to show the list still works after that hide.
			Assert.True(Until(() => !rows.gameObject.activeInHierarchy, 3f));
			Click(footer, "CountPlaying");
			Assert.True(Until(() => rows.gameObject.activeInHierarchy && rows.Controls.Count == 3));
			EngineHost.Run(1f);
			Click(footer, "CountPlaying");
			Assert.True(Until(() => !rows.gameObject.activeInHierarchy, 3f));
		} finally {
			hide.Length = length;
		}
	}
}
