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
		GameObject channels = Screen("Header").transform.FindChild("ChannelListPanel").gameObject;
		Assert.True(channels.activeSelf);
		EngineHost.Run(1f);
		Raise(GameEventType.Close, "CLayoutHeader");
		Assert.True(Until(() => !channels.activeSelf));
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
		dfScrollPanel cards = Find<dfScrollPanel>(chooser, "PageItems");
		Assert.True(Until(() => cards != null && cards.Controls.Count == 2));
		Assert.Equal("IxnoTor Lab", cards.Find<dfLabel>("APP002").Find<dfLabel>("Title").Text);
		for (int i = 0; i < 300; i++) { EngineHost.Step(); }
	}
}
