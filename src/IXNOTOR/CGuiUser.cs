/*
 * Runs the sign-in dialog and sign-out. Events aimed at CGuiUser open, close or validate the
 * panel. Validating sends the Ident and Password texts to CUser.login; on success the panel
 * closes, the user's parameters load again, and the markers and navigation panel refresh. Sign-out
 * does the refresh at once, without waiting for the reply.
 */
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiUser : CGuiDialog
	{
		private dfPanel mainPanel;

		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[goPanel.name]["LoginButton"] = LabelID.LOGIN_BUTTON;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.LOGIN_PANELTITLE;
			ListDfLabels[goPanel.name]["IdentTitle"] = LabelID.IDENT_TITLE;
			ListDfLabels[goPanel.name]["PasswordTitle"] = LabelID.PASSWORD_TITLE;
		}

		public override void Init() {
			InitLocalization();
			mainPanel = goPanel.GetComponent<dfPanel>();
		}

		public override void DispatchEvent(GameEvent e) {
			// Events for other targets are dropped, and so are event types this switch doesn't
			// list, since it has no default.
			if (e.target != GetType().Name)
				return;
			switch (e.gameEvent) {
			case GameEventType.Open:
				OpenLoginPanel();
				break;
			case GameEventType.Close:
				ClosePanel();
				break;
			case GameEventType.Validate:
				DoLogin();
				break;
			}
		}

		public void OpenLoginPanel() {
			if (OpenPanel())
				mainPanel.Find<dfTextbox>("Password").Text = string.Empty;
		}

		public void DoLogin() {
			string ident = mainPanel.Find<dfTextbox>("Ident").Text;
			Debug.Log("CGuiUser: sign in " + ident);
			CUser.Instance.login(ident, mainPanel.Find<dfTextbox>("Password").Text, loginDelegate);
		}

		private void loginDelegate(Dictionary<string, object> j) {
			// Looks up the error under "login"; on failure the error panel opens and the login
			// panel stays open with its fields.
			if (!guiError.CheckAndDisplayError("login")) {
				ClosePanel();
				IxnoTor.Instance.GetComponent<CGuiUserParameters>().LoadCurrentUserParameters(null);
				userChanged();
			}
		}

		public void DoLogout() {
			CUser.Instance.logout(logoutDelegate);
			// This runs before the logout reply arrives, so the markers and navigation refresh
			// even when logout fails; a failure then only opens the error panel.
			userChanged();
		}

		private void logoutDelegate(Dictionary<string, object> j) {
			guiError.CheckAndDisplayError("logout");
		}

		private void userChanged() {
			// Owner mode follows the user, so the markers are listed again.
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
			CEvents.instance.Raise(new GameEvent(GameEventType.RefreshNavigationPanel, "NavigationPanel"));
		}
	}
}
