/*
 * Lets the user pick contacts, one at a time, for a caller's scroll panel. Opening stores the
 * caller's panel and two delegates, clears the list and asks CUserContact for page 1 of up to 200
 * contacts. The reply arrives in bindUserContact, which adds one row per contact not already in
 * the caller's list. A Validate event from a row hands that contact to the select delegate and
 * removes the row. Closing calls the close delegate before the panel shuts.
 */
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiUserContactSelector : CGuiDialog
	{
		/// <summary>
		/// This is the row template, cloned once per listed contact and cast to dfPanel. It is
		/// searched for ContactLabel and avatarfilename children.
		/// </summary>
		public dfControl ContactsListElementPrefab;

		private dfPanel mainPanel;
		private dfScrollPanel contactsScrollPanel;
		/// <summary>
		/// These three are set on each OpenContactSelectorPanel call, and all are null when the
		/// panel is opened through an Open event.
		/// </summary>
		private dfScrollPanel parentScrollPanel;
		private UserContactSelectDelegate contactSelectDelegate;
		private UserContactCloseDelegate contactCloseDelegate;

		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.SELECTCONTACTS;
		}

		public override void Init() {
			InitLocalization();
			mainPanel = goPanel.GetComponent<dfPanel>();
			contactsScrollPanel = mainPanel.Find<dfScrollPanel>("ContactsScrollPanel");
			navigControl = new CNavigControl();
		}

		public override void DispatchEvent(GameEvent e) {
			if (e.target != GetType().Name)
				return;
			switch (e.gameEvent) {
			case GameEventType.Open:
				OpenContactSelectorPanel(null, null, null);
				break;
			case GameEventType.Close:
				CloseContactSelectorPanel();
				break;
			case GameEventType.Validate:
				SelectContact(e.control);
				break;
			}
		}

		private void bindUserContact(List<CDataUser> users, CNavigControlInfo controlInfo) {
			// When guiError reports an error for listUserContact, no rows are added.
			if (guiError.CheckAndDisplayError("listUserContact"))
				return;
			int k = 0;
			foreach (CDataUser user in users) {
				// Contacts already in the caller's list are left out.
				if (parentScrollPanel != null && CGuiDialog.SearchContactControl(parentScrollPanel, user.userdoi) != null)
					continue;
				dfPanel control = UnityEngine.Object.Instantiate(ContactsListElementPrefab) as dfPanel;
				control.gameObject.AddComponent<CDataMonoUser>().Init<CDataUser, CDataMonoUser>(user);
				contactsScrollPanel.AddControl(control);
				// ZOrder counts only the rows actually added. With users A, B and C, and B already
				// in the caller's list, A gets 0 and C gets 1.
				control.ZOrder = k++;
				// Each row spans the scroll panel's width less its horizontal padding.
				control.Width = contactsScrollPanel.Width - contactsScrollPanel.ScrollPadding.horizontal;
				control.Find<dfLabel>("ContactLabel").Text = user.fullname;
				control.Find<dfWebSprite>("avatarfilename").URL = user.avatarfilename;
			}
			contactsScrollPanel.Reset();
		}

		private void SelectContact(dfControl control) {
			// The event's control is a child of the row, and the row's CDataMonoUser carries the
			// contact.
			CDataMonoUser userMono = control.Parent.GetComponent<CDataMonoUser>();
			if (userMono == null)
				return;
			Debug.Log("CGuiUserContactSelector: selected " + userMono.userdoi);
			// The row leaves the list before the delegate runs and is destroyed afterwards, so the
			// same contact cannot be chosen twice.
			contactsScrollPanel.RemoveControl(control.Parent);
			if (contactSelectDelegate != null)
				contactSelectDelegate(userMono);
			Destroy(control.Parent.gameObject);
		}

		public void OpenContactSelectorPanel(dfScrollPanel scrollPanel, UserContactSelectDelegate selectDelegate, UserContactCloseDelegate closeDelegate) {
			parentScrollPanel = scrollPanel;
			contactSelectDelegate = selectDelegate;
			contactCloseDelegate = closeDelegate;
			// Rows from a previous opening are cleared before the request. The reply may fill the
			// list after the panel is already shown.
			CGuiDialog.clearScrollPanel(contactsScrollPanel);
			navigControl.itemperpage = 200;
			navigControl.page = 1;
			CUserContact.Instance.listUserContact(ref navigControl, bindUserContact);
			OpenPanel();
		}

		public void CloseContactSelectorPanel() {
			if (contactCloseDelegate != null)
				contactCloseDelegate();
			ClosePanel();
		}
	}
}
