// The tests' shared helpers, to drive the app as a person would: wait, raise an event, find a screen and its controls, click, tap a pin,
// sign in and out.
using System;
using System.Linq;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;

static class Ui {
	// The listener back at the start, outside every zone, the channel's four markers listed.
	public static void AtTheStart() {
		EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
		Assert.True(Until(() => Map.Instance.GeoMarkers.Count == 4, 30f));
	}

	public static bool Until(Func<bool> condition, float seconds = 10f) {
		return EngineHost.RunUntil(condition, seconds);
	}

	public static void Raise(GameEventType type, string target) {
		CEvents.instance.Raise(new GameEvent(type, target));
	}

	// A screen placed under UI Root by the start (Resources/Scene) or added there by its dialog.
	public static GameObject Screen(string name) {
		return GameObject.Find("UI Root").transform.FindChild(name).gameObject;
	}

	public static T Find<T>(GameObject panel, string name) where T : dfControl {
		return panel.GetComponent<dfControl>().Find<T>(name);
	}

	public static void Click(GameObject panel, string name) {
		Find<dfControl>(panel, name).DoClick();
	}

	// The rank pin over the marker (IxnoTor.MarkerRank), tapped.
	public static void TapPin(string doi) {
		GameObject marker = Map.Instance.GeoMarkers[doi].gameObject;
		dfEventBinding pin = null;
		Assert.True(Until(() => (pin = GameObject.Find("UI Root").GetComponentsInChildren<dfEventBinding>(true).FirstOrDefault(b => b.DataTarget.Component != null && b.DataTarget.Component.gameObject == marker)) != null, 5f));
		pin.GetComponent<dfControl>().DoClick();
	}

	public static GameObject OpenMenu() {
		GameObject menu = Screen("LeftMenu");
		Click(menu, "MenuButton");
		EngineHost.Run(0.5f);
		return menu;
	}

	// The row of a channel or of a geosound in a list.
	public static dfControl Row(dfScrollPanel rows, string doi) {
		return rows.Controls.FirstOrDefault(r => r.GetComponent<CDataMonoChannel>() != null ? r.GetComponent<CDataMonoChannel>().doi == doi : r.GetComponent<CDataMonoGeoSound>().doi == doi);
	}

	// The seed's users: USR001 pro@ixnotor.test / "pro" (Pro), USR002 part@ixnotor.test / "part" (Part).
	public static void SignIn(string ident = "pro@ixnotor.test", string password = "pro") {
		bool done = false;
		CUser.Instance.login(ident, password, j => done = true);
		Assert.True(Until(() => done) && CUser.Instance.IsConnected);
	}

	public static void SignOut() {
		bool done = false;
		CUser.Instance.logout(j => done = true);
		Assert.True(Until(() => done));
		Assert.False(CUser.Instance.IsConnected);
	}
}
