// Issue 6: every screen opens from where the app opens it, shows the stand-in's data (stubs/WebService/seed.json) and its controls work.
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

[Collection("App")]
[TestCaseOrderer("ScreenTests+InOrder", "Tests")]
public class ScreenTests
{
	public class InOrder : ITestCaseOrderer {
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase {
			return cases.OrderBy(c => ((IReflectionMethodInfo)c.TestMethod.Method).MethodInfo.MetadataToken);
		}
	}

	public ScreenTests(AppHost host) {
		EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
		Assert.True(Until(() => Map.Instance.GeoMarkers.Count == 4, 30f));
	}

	static bool Until(Func<bool> condition, float seconds = 10f) {
		return EngineHost.RunUntil(condition, seconds);
	}

	static void Raise(GameEventType type, string target) {
		CEvents.instance.Raise(new GameEvent(type, target));
	}

	// A screen placed under UI Root by the start (Resources/Scene) or added there by its dialog.
	static GameObject Screen(string name) {
		return GameObject.Find("UI Root").transform.FindChild(name).gameObject;
	}

	static T Find<T>(GameObject panel, string name) where T : dfControl {
		return panel.GetComponent<dfControl>().Find<T>(name);
	}

	static void Click(GameObject panel, string name) {
		Find<dfControl>(panel, name).DoClick();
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
		Assert.Equal(new[] { "ENGLISH", "SUOMI" }, language.Items);
		language.SelectedIndex = 1;
		Assert.True(Until(() => title.Text == "Tervetuloa"));
		Assert.Equal(Language.fi, IxnoTor.Instance.currentLanguage);
		Assert.True(Until(() => CApplication.CurrentApplication.subtitle == "Puiston äänet"));
		language.SelectedIndex = 0;
		Assert.True(Until(() => title.Text == "Welcome" && CApplication.CurrentApplication.subtitle == "Sounds of the park"));

		Click(welcome, "WelcomeButton");
		Assert.True(Until(() => !welcome.activeSelf));
		Assert.False(IxnoTor.Instance.GlobalMask.enabled);
		CloseHeader();
	}

	// The application chooser, opened as the left menu's APPLICATIONS item opens it.
	static GameObject OpenChooserFromTheMenu() {
		GameObject menu = Screen("LeftMenu");
		Click(menu, "MenuButton");
		EngineHost.Run(0.5f);
		Click(menu, "APPLICATIONS");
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
		Assert.False(chooser.activeSelf && Until(() => !chooser.activeSelf, 2f));
		if (meanwhile != null)
			meanwhile();
		Assert.True(Until(() => CChannel.Instance.CurrentChannel.doi == channelDoi));
		Assert.Equal(doi, IxnoTor.Instance.application_doi);
		// The channel list that the choice opens.
		CloseHeader();
	}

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
		Assert.Equal(new[] { "2", "1", "0", "1" }, Enumerable.Range(1, 4).Select(i => Find<dfLabel>(chooser, "CountCategory_" + i).Text).ToArray());
		dfPanel lab = Find<dfPanel>(chooser, "APP002"), walks = Find<dfPanel>(chooser, "APP001");
		Assert.Equal("Sounds of the park", walks.Find<dfLabel>("Subtitle").Text);
		Find<dfCheckbox>(chooser, "4").DoClick();
		Assert.True(lab.IsVisible);
		Assert.False(walks.IsVisible);
		Assert.Equal(CLabel.getLabel(LabelID.MUSIC_TITLE), Find<dfLabel>(chooser, "CategoryTitle").Text);
		Find<dfCheckbox>(chooser, "1").DoClick();
		Assert.True(walks.IsVisible);
		SelectApplication("APP002", "CH002");
		Assert.Equal("IxnoTor Lab", CApplication.CurrentApplication.title);
		Assert.True(Until(() => Map.Instance.GeoMarkers.Keys.SequenceEqual(new[] { "GS004" })));
		SelectApplication("APP001", "CH001");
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
		SelectApplication("APP001", "CH001");
	}
}
