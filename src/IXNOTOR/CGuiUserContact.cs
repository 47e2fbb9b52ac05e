/*
 * Shows a user's contact details in a dialog. Opening without a user shows the signed-in user.
 * Opening from a row control copies that row's user data and shows the company field only for
 * users whose type is not Part.
 */
using System.Collections.Generic;

namespace IXNOTOR
{
	using UnityEngine;

	
	public class CGuiUserContact : CGuiDialog
	{
		/// <summary>
		/// Toggled only when the panel is opened from a row, so other opens keep its last state.
		/// </summary>
		dfLabel companyField;
		dfButton companyTitle;

		//GUI******************
		private void InitLocalization() {
			//Language
			currentLanguage[goPanel.name] = Language.fr;
			
			//Buttons
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfButtons[goPanel.name]["InformationTitle"] = LabelID.INFORMATIONSTITLE;
			ListDfButtons[goPanel.name]["CompanyTitle"] = LabelID.COMPANYTITLE;
			ListDfButtons[goPanel.name]["LastnameTitle"] = LabelID.LASTNAME;
			ListDfButtons[goPanel.name]["FirstnameTitle"] = LabelID.FIRSTNAME;
			ListDfButtons[goPanel.name]["EmailTitle"] = LabelID.EMAIL;
			
			//Labels
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.USERCONTACTSTITLE;
		}

		public override void Init() {
			InitLocalization();
		
			dfPanel panel = goPanel.GetComponent<dfPanel>();

			companyField = panel.Find<dfLabel>("Bind_company");
			companyTitle = panel.Find<dfButton>("CompanyTitle");
		}

		public override void DispatchEvent(EVENTS.GameEvent e) {
			// The target is matched against the class name through typeof, which equals
			// GetType().Name for this class.
			if (e.target != typeof(CGuiUserContact).Name)
				return;
			
			switch (e.gameEvent) {
				case EVENTS.GameEventType.Open:
					OpenUserContactPanel();
					break;

				case EVENTS.GameEventType.Close:
					ClosePanel(null);
					break;

				default:
					break;
				}
		}

		#region Display

		private void bindUserContact(ref CDataUser userData, ref dfPanel userContactPanel) {
			CData.BindData<CDataUser>(userData, ref userContactPanel);
			// The avatar URL is assigned after BindData, on the web sprite.
			userContactPanel.Find<dfWebSprite>("Bind_avatarfilename").URL = userData.avatarfilename;
		}
		#endregion

		#region Open-close functions
		public void OpenUserContactPanel() {
			// The cast picks the CDataUser overload; a bare null would match both the CDataUser
			// and the dfControl overloads.
			OpenUserContactPanel((CDataUser)null);
		}

		public void OpenUserContactPanel(dfControl control) {
			CDataMonoUser monoBounceObject = control.Parent.GetComponent<CDataMonoUser>();
			if (monoBounceObject != null) {
				CDataUser userData = new CDataUser().Init<CDataMonoUser, CDataUser>(monoBounceObject);
				// Users of type Part have the company field hidden; all others have it shown.
				if (userData.userType == UserType.Part) {
					companyField.enabled = false;
				} else {
					companyField.enabled = true;
				}
				OpenUserContactPanel(userData);
			}
		}

		public void OpenUserContactPanel(CDataUser userData) {
			if (OpenPanel()) {
				dfPanel panelSend = goPanel.GetComponent<dfPanel>();
				if (userData == null) {
					// With no user given, the signed-in user's data is shown.
					userData = CUser.Instance.CurrentUser;	// clic on the myAccount button
				}
				bindUserContact(ref userData, ref panelSend);
			}
		}
		#endregion
	}
}
