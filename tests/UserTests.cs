// Users and their pages: sign in and out, the user screens and the text pages, on the stand-in's seed
// (stubs/WebService/seed.json: USR001 pro@ixnotor.test / "pro", Pro; USR002 part@ixnotor.test / "part", Part; contacts of each other).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EVENTS;
using IXNOTOR;
using UnityEngine;
using UnitySlippyMap;
using Xunit;
using static Ui;

[Collection("App")]
public class UserTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so this runs before each one; SignOut waits for
	/// the logout reply and asserts no user is connected, so each test starts signed out whatever
	/// the previous test left behind.
	/// </summary>
	public UserTests(AppHost host) {
		SignOut();
	}

	// Checks again (each check waits for its own replies) until it holds: for what a reply does not show.
	static bool Eventually(Func<bool> check) {
		// Up to 30 tries with 100 ms real-time pauses between them. The engine runs only inside
		// each check's own Until waits, not during the sleep. If the condition never holds, the
		// result is false and the caller's assertion fails.
		for (int i = 0; i < 30; i++) {
			if (check())
				return true;
			Thread.Sleep(100);
		}
		return false;
	}

	// A dialog on its own panel under UI Root (Resources/Scene).
	static T SceneDialog<T>(string panel) where T : CGuiDialog {
		// The panel must already sit under UI Root. GetComponent<T> returns the dialog component
		// that T names, which the tests then drive through goPanel.
		return GameObject.Find("UI Root").transform.FindChild(panel).GetComponent<T>();
	}

	static void Close(CGuiDialog dialog) {
		// Clicks CloseButton, then waits up to Until's default 10 seconds and asserts the panel
		// went inactive. Callers count on the dialog being shut once this returns.
		Click(dialog.goPanel, "CloseButton");
		Assert.True(Until(() => !dialog.goPanel.activeSelf));
	}

	static List<CDataGeoSound> PendingSharedWithMe() {
		// result stays null until the service callback runs. An empty list still ends the wait;
		// only no reply at all makes Until time out.
		List<CDataGeoSound> result = null;
		CGeoSound.Instance.listPendingSharedGeoSoundWithMe((action, geoSounds, info) => result = geoSounds);
		Assert.True(Until(() => result != null));
		return result;
	}

	static List<CDataGeoSound> UserGeoSounds() {
		List<CDataGeoSound> result = null;
		// 200 items per page, so the user's whole list comes back in one reply. navig is passed by
		// ref because listUserGeoSound takes it that way.
		CNavigControl navig = new CNavigControl() { itemperpage = 200 };
		CGeoSound.Instance.listUserGeoSound(ref navig, null, (action, geoSounds, info) => result = geoSounds);
		Assert.True(Until(() => result != null));
		return result;
	}

	/// <summary>
	/// One sign-in story: a refused password, then an accepted one, a geosound added, the account
	/// checked, and sign-out seen both in the app and at the service.
	/// </summary>
	[Fact]
	public void ARefusedSignInShowsTheErrorThenTheAcceptedOneKeepsTheUserUntilSignOut() {
		GameObject navigation = GameObject.Find("NavigationPanel");
		GameObject addGeoSound = navigation.transform.FindChild("AddGeoSound").gameObject;
		// AddGeoSound is hidden while nobody is signed in. Its visibility is the app's signal of
		// the signed-in state, checked here and again at 332 and 357.
		Assert.True(Until(() => !addGeoSound.activeSelf, 3f));
		GameObject login = IxnoTor.Instance.GetComponent<CGuiUser>().goPanel;
		Click(navigation, "Login");
		Assert.True(login.activeSelf);
		// Titles are compared with CLabel.getLabel, so the check follows whatever language the
		// label table holds.
		Assert.Equal(CLabel.getLabel(LabelID.LOGIN_PANELTITLE), Find<dfLabel>(login, "Title").Text);
		Find<dfTextbox>(login, "Ident").Text = "pro@ixnotor.test";
		Find<dfTextbox>(login, "Password").Text = "wrong";
		Click(login, "LoginButton");

		// A wrong password brings up the error panel. The user stays disconnected and OwnerMode
		// stays off.
		GameObject error = IxnoTor.Instance.GetComponent<CGuiError>().goPanel;
		Assert.True(Until(() => error.activeSelf));
		Assert.False(CUser.Instance.IsConnected);
		Assert.False(CUser.Instance.OwnerMode);
		Assert.Equal("wrong e-mail or password", Find<dfLabel>(error, "Message").Text);
		Close(IxnoTor.Instance.GetComponent<CGuiError>());
		// The login panel stays open under the error, so the second attempt reuses the Ident text
		// already typed.
		Assert.True(login.activeSelf);

		Find<dfTextbox>(login, "Password").Text = "pro";
		Click(login, "LoginButton");
		// Waits for both the connection and the login panel closing. Checking only one could pass
		// before the other has happened.
		Assert.True(Until(() => CUser.Instance.IsConnected && !login.activeSelf));
		Assert.False(error.activeSelf);
		Assert.True(CUser.Instance.isUserPro);
		Assert.True(CUser.Instance.OwnerMode);
		Assert.Equal("USR001", CUser.Instance.CurrentUser.userdoi);
		Assert.Equal(IXNOTOR.UserType.Pro, CUser.Instance.CurrentUser.userType);
		Assert.True(Until(() => addGeoSound.activeSelf, 3f));
		// A new geosound of the pro user where the listener stands.
		List<CDataGeoSound> before = UserGeoSounds();
		Click(navigation, "AddGeoSound");
		List<CDataGeoSound> created = null;
		// The new geosound reaches the service list with no reply to wait on, hence Eventually.
		// The condition keeps only dois missing from before. For example, if before holds GS005
		// and GS006 and the list now adds one more doi, Count is 1 and created keeps that single
		// entry for the next asserts.
		Assert.True(Eventually(() => (created = UserGeoSounds().Where(g => !before.Any(b => b.doi == g.doi)).ToList()).Count == 1));
		Assert.Equal(GeoSoundClass.pro, created[0].geoSoundClass);
		Assert.Equal("USR001", created[0].userdoi);

		// The account shows the signed-in user.
		Click(navigation, "Account");
		CGuiUserAccount account = IxnoTor.Instance.GetComponent<CGuiUserAccount>();
		Assert.True(account.goPanel.activeSelf);
		Assert.Equal("Paula", Find<dfLabel>(account.goPanel, "Bind_firstname").Text);
		Assert.Equal("Pro", Find<dfLabel>(account.goPanel, "Bind_lastname").Text);
		Assert.Equal("pro@ixnotor.test", Find<dfLabel>(account.goPanel, "Bind_email").Text);
		Assert.Equal("IxnoTor Studio", Find<dfLabel>(account.goPanel, "Bind_company").Text);
		// Only the end of the avatar URL is checked, so the service's base address does not
		// matter.
		Assert.EndsWith("picture?type=avatar&doi=USR001", Find<dfWebSprite>(account.goPanel, "Bind_avatarfilename").URL);
		Assert.Equal(CLabel.getLabel(LabelID.USERACCOUNTTITLE), Find<dfLabel>(account.goPanel, "Title").Text);
		Close(account);

		// Asserted straight after the click with no wait: signing out clears the local user at
		// once. The button's hiding is awaited for up to 3 s.
		Click(navigation, "Logout");
		Assert.False(CUser.Instance.IsConnected);
		Assert.False(CUser.Instance.isUserPro);
		Assert.Null(CUser.Instance.CurrentUser);
		Assert.True(Until(() => !addGeoSound.activeSelf, 3f));
		// The service forgot the session too: the user's own list is refused.
		Assert.True(Eventually(() => UserGeoSounds().Count == 0 && CError.Instance.GetErrorMessage("listUserGeoSound") == "not signed in"));
	}

	[Fact]
	public void SignedInTheUserJobsRunAndSignedOutTheyAreRefused() {
		// The constructor signed out, so the user's list is refused: the list is empty and an
		// error is recorded under "listUserGeoSound".
		List<CDataGeoSound> refused = UserGeoSounds();
		Assert.Empty(refused);
		Assert.True(CError.Instance.IsError("listUserGeoSound"));

		SignIn("pro@ixnotor.test", "pro");
		List<CDataGeoSound> own = UserGeoSounds();
		// After signing in, the same call succeeds and no error stays recorded under its name.
		Assert.False(CError.Instance.IsError("listUserGeoSound"));
		Assert.Contains(own, g => g.doi == "GS005");
		Assert.All(own, g => Assert.Equal("USR001", g.userdoi));

		// The geosound picker lists the user's own geosounds.
		CGuiGeoSoundSelector selector = SceneDialog<CGuiGeoSoundSelector>("GeoSoundSelectorPanel");
		CDataMonoGeoSound picked = null;
		bool closed = false;
		// The first argument is null. The pick callback stores the chosen row's data and the close
		// callback sets closed; both are checked after the click and the close.
		selector.OpenGeoSoundSelectorPanel(null, g => picked = g, () => closed = true);
		// One frame lets the panel build its rows before the list is searched.
		EngineHost.Step();
		dfScrollPanel list = Find<dfScrollPanel>(selector.goPanel, "GeoSoundsScrollPanel");
		// The picker holds exactly one row per geosound of the user, the same count the service
		// returned at 369.
		Assert.True(Until(() => list.Controls.Count == own.Count));
		dfControl row = Row(list, "GS005");
		Assert.Equal("Footsteps", row.Find<dfLabel>("GeoLabel").Text);
		row.Find<dfButton>("SelectButton").DoClick();
		Assert.Equal("GS005", picked.doi);
		// A picked row leaves the list, so Row no longer finds it.
		Assert.Null(Row(list, "GS005"));
		Close(selector);
		Assert.True(closed);

		// The channel list offers the private channel and, to a pro user, a new channel.
		CGuiChannelSelector channels = IxnoTor.Instance.GetComponent<CGuiChannelSelector>();
		dfScrollPanel channelList = Find<dfScrollPanel>(channels.goPanel, "ChannelScrollPanel");
		// Kept as a function so the same check can be turned around after sign-out at 403.
		Func<bool> hasPrivate = () => channelList.Controls.Any(c => c.GetComponent<CDataMonoChannel>().doi == CChannel.PRIVATE);
		Click(GameObject.Find("NavigationPanel"), "Channels");
		Assert.True(channels.goPanel.activeSelf);
		// AddButton is enabled for the signed-in pro user here and disabled once signed out at
		// 402.
		Assert.True(Find<dfButton>(channels.goPanel, "AddButton").enabled);
		Assert.True(Until(hasPrivate));
		Close(channels);
		SignOut();
		Click(GameObject.Find("NavigationPanel"), "Channels");
		Assert.True(channels.goPanel.activeSelf);
		Assert.False(Find<dfButton>(channels.goPanel, "AddButton").enabled);
		// Signed out, the list must show the public channel and must not show the private one.
		Assert.True(Until(() => channelList.Controls.Any(c => c.GetComponent<CDataMonoChannel>().doi == CChannel.PUBLIC) && !hasPrivate()));
		Close(channels);
	}

	[Fact]
	public void AGeoSoundOpenedFromItsMarkerIsSharedWithAContactWhoAcceptsIt() {
		SignIn("pro@ixnotor.test", "pro");
		// The welcome message (GS006), unpublished first to see the share publish it.
		bool unpublished = false;
		// GS006 is unpublished first (0), so the published flag checked at 455 can only have come
		// from the share.
		CGeoSound.Instance.setGeoSoundPublished("GS006", 0, (action, j) => unpublished = true);
		Assert.True(Until(() => unpublished));
		Assert.False(UserGeoSounds().Single(g => g.doi == "GS006").published);
		// Its panel opened from the pin over its marker; the share panel from there.
		TapPin("GS006");
		GameObject geoSoundPanel = CGuiFlatGeoSound.Instance.goPanel;
		Assert.True(geoSoundPanel.activeSelf);
		Assert.Equal("GS006", IxnoTor.Instance.GetComponent<CGuiGeoSound>().CurrentMonoGeoSound.doi);
		CGuiShareGeoSound share = SceneDialog<CGuiShareGeoSound>("ShareGeoSoundPanel");
		Click(geoSoundPanel, "ShareWithContactsButton");
		Assert.True(share.goPanel.activeSelf);

		// Shared with a contact picked in the contact selector.
		Click(share.goPanel, "SelectButton");
		CGuiUserContactSelector contactSelector = IxnoTor.Instance.GetComponent<CGuiUserContactSelector>();
		Assert.True(contactSelector.goPanel.activeSelf);
		dfScrollPanel contacts = Find<dfScrollPanel>(contactSelector.goPanel, "ContactsScrollPanel");
		// The signed-in user has exactly one contact, the other seeded user.
		Assert.True(Until(() => contacts.Controls.Count == 1));
		Assert.Equal("Pekka Part", contacts.Controls[0].Find<dfLabel>("ContactLabel").Text);
		contacts.Controls[0].Find<dfButton>("SelectButton").DoClick();
		// Picking a contact moves it: it leaves the selector and appears once in the share panel's
		// chosen list.
		Assert.Empty(contacts.Controls);
		dfScrollPanel chosen = Find<dfScrollPanel>(share.goPanel, "ContactsScrollPanel");
		Assert.Single(chosen.Controls);
		Assert.Equal("USR002", chosen.Controls[0].GetComponent<CDataMonoUser>().userdoi);
		Assert.Equal("Pekka Part", chosen.Controls[0].Find<dfLabel>("ContactLabel").Text);
		Close(contactSelector);
		Assert.True(share.goPanel.activeSelf);
		// Opened again, the selector leaves out the contact already chosen (the reply has come within a second).
		Click(share.goPanel, "SelectButton");
		// Nothing signals that a reply did not add a row, so the engine runs one full second by
		// stopwatch; Until's result is ignored. Only then is the selector's emptiness checked.
		Stopwatch second = Stopwatch.StartNew();
		Until(() => second.ElapsedMilliseconds > 1000);
		Assert.Empty(contacts.Controls);
		Close(contactSelector);
		// A chosen contact can be taken off the list again.
		chosen.Controls[0].Find<dfButton>("DeleteButton").DoClick();
		// Deleting the chosen contact empties the list, and the selector offers that contact again
		// at 449.
		Assert.Empty(chosen.Controls);
		Click(share.goPanel, "SelectButton");
		Assert.True(Until(() => contacts.Controls.Count == 1));
		Close(contactSelector);
		// And typed e-mails are shared with too.
		Find<dfTextbox>(share.goPanel, "UserEmailTextbox").Text = "part@ixnotor.test";
		// Sharing closes the panel. The service publishes GS006 later, hence Eventually at 455.
		Click(share.goPanel, "ShareButton");
		Assert.True(Until(() => !share.goPanel.activeSelf));
		Assert.True(Eventually(() => UserGeoSounds().Single(g => g.doi == "GS006").published));
		Click(geoSoundPanel, "CloseWindow");
		// A second one, straight through CGeoSound, for the picker of pending shares.
		bool shared = false;
		// A second share, GS005 to USR002 with an empty third argument. It gives the other user a
		// second pending share for the account's pending picker further down.
		CGeoSound.Instance.shareGeoSound("GS005", new[] { "USR002" }, "", (action, j) => shared = true);
		Assert.True(Until(() => shared));
		Assert.False(CError.Instance.IsError("shareGeoSound"));
		SignOut();

		// The receiving user is not pro, which 465 checks.
		SignIn("part@ixnotor.test", "part");
		Assert.False(CUser.Instance.isUserPro);
		dfScrollPanel rows = OpenSharedList();
		CGuiSharedGeoSound sharedList = SceneDialog<CGuiSharedGeoSound>("SharedGeoSoundPanel");
		// Both shares must be listed before rows are inspected, as the list fills from replies.
		Assert.True(Until(() => Row(rows, "GS006") != null && Row(rows, "GS005") != null));
		dfControl row = Row(rows, "GS006");
		Assert.Equal("Welcome", row.Find<dfLabel>("GeoLabel").Text);
		Assert.True(row.GetComponent<CDataMonoGeoSound>().pending);
		dfButton accept = row.Find<dfButton>("AddUserContactButton");
		Assert.True(accept.enabled);
		// Accepting disables the button at once. The service's pending list drops GS006 later, so
		// 476 waits with Eventually.
		accept.DoClick();
		Assert.False(accept.enabled);
		Assert.True(Eventually(() => !PendingSharedWithMe().Any(g => g.doi == "GS006")));

		// The contact who shared it.
		CGuiUserContact contact = IxnoTor.Instance.GetComponent<CGuiUserContact>();
		// The row's contact button opens the page of the user who shared it.
		row.Find<dfButton>("ContactButton").DoClick();
		Assert.True(Until(() => contact.goPanel.activeSelf));
		Assert.Equal("Paula", Find<dfLabel>(contact.goPanel, "Bind_firstname").Text);
		Assert.Equal("pro@ixnotor.test", Find<dfLabel>(contact.goPanel, "Bind_email").Text);
		Close(contact);

		// The pending shares, from the account: picking one accepts it.
		Close(sharedList);
		CGuiGeoSoundSelector selector = SceneDialog<CGuiGeoSoundSelector>("GeoSoundSelectorPanel");
		// PendingButton opens the same geosound picker on the pending shares. GS006 was accepted
		// above, so GS005 should be the only row.
		Click(IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel, "PendingButton");
		Assert.True(selector.goPanel.activeSelf);
		dfScrollPanel list = Find<dfScrollPanel>(selector.goPanel, "GeoSoundsScrollPanel");
		Assert.True(Until(() => list.Controls.Count == 1));
		Assert.NotNull(Row(list, "GS005"));
		Row(list, "GS005").Find<dfButton>("SelectButton").DoClick();
		// Picking the pending row accepts it, and the service's pending list ends empty.
		Assert.True(Eventually(() => PendingSharedWithMe().Count == 0));
		Close(selector);
		Close(IxnoTor.Instance.GetComponent<CGuiUserAccount>());
		SignOut();
	}

	// The shared list, opened from the signed-in user's account.
	static dfScrollPanel OpenSharedList() {
		// The account is opened first because SharedButton sits on its panel. Callers close both
		// panels when done.
		Click(GameObject.Find("NavigationPanel"), "Account");
		Click(IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel, "SharedButton");
		GameObject sharedList = SceneDialog<CGuiSharedGeoSound>("SharedGeoSoundPanel").goPanel;
		Assert.True(sharedList.activeSelf);
		// (the rows of an earlier opening go at the next frame)
		EngineHost.Step();
		// Without the frame stepped just before, rows left from an earlier opening could still be
		// in the list and satisfy a Row lookup.
		return Find<dfScrollPanel>(sharedList, "GeoSoundsScrollPanel");
	}

	[Fact]
	public void ASharedGeoSoundWithoutAMarkerOpensWithItsDetailsAndClosingItRefreshesItsRow() {
		SignIn("pro@ixnotor.test", "pro");
		// The street band (GS007), shared by the other user, is in no channel of the map.
		dfScrollPanel rows = OpenSharedList();
		Assert.True(Until(() => Row(rows, "GS007") != null));
		// GS007 has no map marker, which is the case this test covers.
		Assert.False(Map.Instance.GeoMarkers.ContainsKey("GS007"));
		dfControl row = Row(rows, "GS007");
		row.Find<dfButton>("OpenButton").DoClick();
		GameObject panel = CGuiFlatGeoSound.Instance.goPanel;
		Assert.True(panel.activeSelf);
		Assert.Equal("Street band", Find<dfLabel>(panel, "Bind_title").Text);
		Assert.Equal("A band passing by.", Find<dfRichTextLabel>(panel, "Bind_description").Text);
		Assert.Contains("type=geosound_picture&doi=GS007", Find<dfWebSprite>(panel, "Bind_picture").URL);
		// Its carousel: the geosound's picture, then PIC003.
		Assert.True(Until(() => Find<dfPanel>(panel, "Next").enabled));
		Click(panel, "Next");
		Assert.Contains("type=carousel&doi=PIC003", Find<dfWebSprite>(panel, "Bind_picture").URL);
		// No marker, no player: a tap on it plays nothing.
		EngineHost.Run(0.5f);
		// After half a second the player controls are still disabled, and PlayPause leaves the
		// panel's AudioSource silent.
		Assert.False(Find<dfPanel>(panel, "PlayerControls").enabled);
		Click(panel, "PlayPause");
		Assert.False(panel.GetComponent<AudioSource>().isPlaying);

		// The row is refreshed from the geosound when the panel closes, not before.
		row.Find<dfLabel>("GeoLabel").Text = "";
		// Half a second with the label blanked shows nothing rewrites the row while the panel is
		// open. Closing it at 540 must restore the title.
		EngineHost.Run(0.5f);
		Assert.Equal("", row.Find<dfLabel>("GeoLabel").Text);
		Click(panel, "CloseWindow");
		Assert.True(Until(() => row.Find<dfLabel>("GeoLabel").Text == "Street band"));
		Close(SceneDialog<CGuiSharedGeoSound>("SharedGeoSoundPanel"));
		Close(IxnoTor.Instance.GetComponent<CGuiUserAccount>());
		SignOut();
	}

	[Fact]
	public void FindOnTheMapFromTheSharedListKeepsTheListenerAtTheSoundUntilTheDeviceMoves() {
		SignIn("part@ixnotor.test", "part");
		// The fountain (GS002), shared with this user by the other one.
		dfScrollPanel rows = OpenSharedList();
		Assert.True(Until(() => Row(rows, "GS002") != null));
		// Manual mode is off before the button, so the checks below are about what the location
		// button leaves behind.
		Assert.False(IxnoTor.Instance.GetComponent<CLocation>().Manual);
		try {
			// The location button switches the app to the private channel, checked on the next
			// line, and moves the listener to the sound.
			Row(rows, "GS002").Find<dfButton>("LocationButton").DoClick();
			Assert.Equal(CChannel.PRIVATE, CChannel.Instance.CurrentChannel.doi);
			// The listener stays at the sound, in GPS mode, and its marker is listed there.
			Assert.True(Until(() => Map.Instance.GeoMarkers.ContainsKey("GS002"), 30f));
			EngineHost.Run(2f);
			// Two seconds later the location marker is still within 1 m of 48.8868, 2.3862,
			// GS002's centre. A device update would have pulled it back to the start.
			Assert.InRange(GeoHelpers.ComputeDistance(Map.Instance.GetLocationMarkerLatitude(), Map.Instance.GetLocationMarkerLongitude(), 48.8868, 2.3862), 0, 1);
			// The device's next position brings it back.
			EngineHost.SetDeviceLocation(AppHost.StartLatitude, AppHost.StartLongitude);
			// The next device position replaces the sound's position: the marker returns to within
			// 1 m of the start.
			Assert.True(Until(() => GeoHelpers.ComputeDistance(Map.Instance.GetLocationMarkerLatitude(), Map.Instance.GetLocationMarkerLongitude(), AppHost.StartLatitude, AppHost.StartLongitude) < 1));
		} finally {
			if (IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel.activeSelf)
				Close(IxnoTor.Instance.GetComponent<CGuiUserAccount>());
			// Puts back channel CH001 and sets MarkerDirty, the same pair of steps the other
			// channel-changing tests use, so later tests find CH001's markers.
			IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel("CH001");
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			SignOut();
		}
	}

	[Fact]
	public void UserParametersAreLoadedAtSignInShownSavedAndReadBack() {
		GameObject navigation = GameObject.Find("NavigationPanel");
		// Clearing the parameters first means the wait at 583 can only pass on values loaded by
		// this sign-in, not on ones left from an earlier test.
		CUserParameters.Instance.CurrentUserParameters = null;
		GameObject login = IxnoTor.Instance.GetComponent<CGuiUser>().goPanel;
		Click(navigation, "Login");
		Find<dfTextbox>(login, "Ident").Text = "part@ixnotor.test";
		Find<dfTextbox>(login, "Password").Text = "part";
		Click(login, "LoginButton");
		// The signed-in user's values from the service, without opening the panel.
		Assert.True(Until(() => CUserParameters.Instance.CurrentUserParameters.maxSoundDuration == 600));
		Assert.True(CUserParameters.Instance.IsHistory);
		Assert.False(CUserParameters.Instance.IsLocation);

		CGuiUserParameters parameters = IxnoTor.Instance.GetComponent<CGuiUserParameters>();
		Click(navigation, "Account");
		Click(IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel, "ParametersButton");
		Assert.True(parameters.goPanel.activeSelf);
		// The panel fills its rows after opening, so the test waits for a checkbox to exist before
		// reading anything.
		Assert.True(Until(() => Find<dfCheckbox>(parameters.goPanel, "locationOnOff") != null));
		dfScrollPanel rows = Find<dfScrollPanel>(parameters.goPanel, "ParametersScrollPanel");
		// Five rows. Row 0 shows the same 600 as maxSoundDuration; row 2's value is only compared
		// as text.
		Assert.Equal(5, rows.Controls.Count);
		Assert.Equal("600", rows.Controls[0].Find<dfLabel>("Value").Text);
		Assert.Equal("20", rows.Controls[2].Find<dfLabel>("Value").Text);
		Assert.True(Find<dfCheckbox>(parameters.goPanel, "historyOnOff").IsChecked);
		Assert.False(Find<dfCheckbox>(parameters.goPanel, "locationOnOff").IsChecked);

		// Saved, then read back from the service.
		Find<dfCheckbox>(parameters.goPanel, "historyOnOff").IsChecked = false;
		Find<dfCheckbox>(parameters.goPanel, "locationOnOff").IsChecked = true;
		Click(parameters.goPanel, "SaveButton");
		// Saving closes the panel and updates CUserParameters; the waited condition needs both.
		Assert.True(Until(() => !parameters.goPanel.activeSelf && CUserParameters.Instance.IsLocation));
		Assert.False(CUserParameters.Instance.IsHistory);
		Assert.Equal(600, CUserParameters.Instance.CurrentUserParameters.maxSoundDuration);
		Click(IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel, "ParametersButton");
		Assert.True(Until(() => Find<dfCheckbox>(parameters.goPanel, "locationOnOff") != null));
		Assert.False(Find<dfCheckbox>(parameters.goPanel, "historyOnOff").IsChecked);
		Assert.True(Find<dfCheckbox>(parameters.goPanel, "locationOnOff").IsChecked);

		// Put back as seeded.
		Find<dfCheckbox>(parameters.goPanel, "historyOnOff").IsChecked = true;
		// The seeded values are saved back because the service keeps them for the tests that
		// follow.
		Find<dfCheckbox>(parameters.goPanel, "locationOnOff").IsChecked = false;
		Click(parameters.goPanel, "SaveButton");
		Assert.True(Until(() => !parameters.goPanel.activeSelf && !CUserParameters.Instance.IsLocation));
		Close(IxnoTor.Instance.GetComponent<CGuiUserAccount>());
		SignOut();
	}

	[Fact]
	public void TheTextPagesShowTheirTextsAndClose() {
		GameObject navigation = GameObject.Find("NavigationPanel");
		CGuiLegalInfo legal = IxnoTor.Instance.GetComponent<CGuiLegalInfo>();
		Click(navigation, "Legal");
		Assert.True(legal.goPanel.activeSelf);
		Assert.Equal(CLabel.getLabel(LabelID.LEGAL_PANELTITLE), Find<dfLabel>(legal.goPanel, "Title").Text);
		Assert.Equal(CLabel.getLabel(LabelID.LEGAL_CONTENT), Find<dfRichTextLabel>(legal.goPanel, "Content").Text);
		Close(legal);

		CGuiAgreement agreement = IxnoTor.Instance.GetComponent<CGuiAgreement>();
		Click(navigation, "Agreement");
		Assert.True(agreement.goPanel.activeSelf);
		Assert.Equal(CLabel.getLabel(LabelID.AGREEMENT_PANELTITLE), Find<dfLabel>(agreement.goPanel, "Title").Text);
		Assert.Equal(CLabel.getLabel(LabelID.AGREEMENT_CONTENT0), Find<dfRichTextLabel>(agreement.goPanel, "Content0").Text);
		Assert.Equal(CLabel.getLabel(LabelID.AGREEMENT_CONTENT1), Find<dfRichTextLabel>(agreement.goPanel, "Content1").Text);
		Assert.Equal(CLabel.getLabel(LabelID.ACCEPT), Find<dfButton>(agreement.goPanel, "AcceptButton").Text);
		Assert.Equal(CLabel.getLabel(LabelID.DECLINE), Find<dfButton>(agreement.goPanel, "DeclineButton").Text);
		// Accept closes the agreement page, which the next line waits for.
		Click(agreement.goPanel, "AcceptButton");
		Assert.True(Until(() => !agreement.goPanel.activeSelf));

		// Help and About are opened by the left menu's events.
		foreach (string target in new[] { "CGuiHelp", "CGuiAbout" }) {
			// Help and About are found by panel name and opened by raising an Open event whose
			// target is the dialog's component name, as the left menu does.
			CGuiDialog page = SceneDialog<CGuiDialog>(target == "CGuiHelp" ? "HelpPanel" : "AboutPanel");
			Raise(GameEventType.Open, target);
			Assert.True(page.goPanel.activeSelf);
			LabelID title = target == "CGuiHelp" ? LabelID.HELP_PANELTITLE : LabelID.ABOUT_PANELTITLE;
			LabelID content = target == "CGuiHelp" ? LabelID.HELP_CONTENT : LabelID.ABOUT_CONTENT;
			Assert.Equal(CLabel.getLabel(title), Find<dfLabel>(page.goPanel, "Title").Text);
			Assert.Equal(CLabel.getLabel(content), Find<dfRichTextLabel>(page.goPanel, "Content").Text);
			Close(page);
		}

		CGuiInformationMessage information = IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
		// The message text is shown as given in the Message label, under the information title.
		information.OpenInformationMessagePanel("Request code : 130");
		Assert.True(information.goPanel.activeSelf);
		Assert.Equal("Request code : 130", Find<dfLabel>(information.goPanel, "Message").Text);
		Assert.Equal(CLabel.getLabel(LabelID.INFORMATIONSTITLE), Find<dfLabel>(information.goPanel, "Title").Text);
		Close(information);
	}

	// Job: the geosound picker (CGuiGeoSoundSelector): a caller's close callback runs for its own opening only, not for the
	// pending shares opened later from the account.
	[Fact]
	public void TheGeoSoundPickersCloseCallbackRunsForItsOwnOpeningOnly() {
		SignIn("pro@ixnotor.test", "pro");
		CGuiGeoSoundSelector selector = SceneDialog<CGuiGeoSoundSelector>("GeoSoundSelectorPanel");
		int closed = 0;
		// No pick callback, only a close callback that counts its calls.
		selector.OpenGeoSoundSelectorPanel(null, null, () => closed++);
		Assert.True(selector.goPanel.activeSelf);
		EngineHost.Run(0.5f);
		Close(selector);
		Assert.Equal(1, closed);
		Click(GameObject.Find("NavigationPanel"), "Account");
		Click(IxnoTor.Instance.GetComponent<CGuiUserAccount>().goPanel, "PendingButton");
		Assert.True(selector.goPanel.activeSelf);
		EngineHost.Run(0.5f);
		Close(selector);
		// Still 1: opening from the account's PendingButton must not call the callback registered
		// by the earlier opening.
		Assert.Equal(1, closed);
		Close(IxnoTor.Instance.GetComponent<CGuiUserAccount>());
		SignOut();
	}
}
