/*
 * Shows the signed-in user's account details in a panel. Events open or close the panel, and
 * opening it fills its bound controls from the current user.
 */
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiUserAccount : CGuiDialog
	{
		/// <summary>
		/// Maps this panel's control names to label ids, keyed by the panel's GameObject name. The
		/// panel starts in French.
		/// </summary>
		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[goPanel.name]["FirstnameTitle"] = LabelID.FIRSTNAME;
			ListDfButtons[goPanel.name]["LastnameTitle"] = LabelID.LASTNAME;
			ListDfButtons[goPanel.name]["EmailTitle"] = LabelID.EMAIL;
			ListDfButtons[goPanel.name]["CompanyTitle"] = LabelID.COMPANYTITLE;
			ListDfButtons[goPanel.name]["ParametersButton"] = LabelID.PARAMETERS;
			ListDfButtons[goPanel.name]["SharedButton"] = LabelID.SHAREDWITHME;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.USERACCOUNTTITLE;
		}

		public override void Init() {
			InitLocalization();
		}

		public override void DispatchEvent(GameEvent e) {
			// Events meant for another dialog are ignored. The target must equal this class's
			// name, "CGuiUserAccount".
			if (e.target != GetType().Name)
				return;
			switch (e.gameEvent) {
			case GameEventType.Open:
				OpenUserAccountPanel();
				break;
			case GameEventType.Close:
				ClosePanel();
				break;
			}
		}

		public void OpenUserAccountPanel() {
			// With no user signed in there is nothing to show, so the panel stays closed.
			if (!CUser.Instance.IsConnected) {
				Debug.Log("CGuiUserAccount: no user signed in");
				return;
			}
			if (OpenPanel()) {
				CDataUser user = CUser.Instance.CurrentUser;
				dfPanel panel = goPanel.GetComponent<dfPanel>();
				CData.BindData<CDataUser>(user, ref panel);
				panel.Find<dfWebSprite>("Bind_avatarfilename").URL = user.avatarfilename;
				// The company label is shown for every user type except Part.
				panel.Find<dfLabel>("Bind_company").enabled = (user.userType != UserType.Part);
			}
		}
	}
}
