/*
 * Shows the errors that CError keeps for each action. Init maps the close button and the title and
 * finds the Message label, so it must run before OpenErrorPanel. CheckAndDisplayError opens the
 * panel only when CError holds an error for that action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiError : CGuiDialog
	{
		private dfLabel message;

		public override void Init() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.ERRORTITLE;
			message = goPanel.GetComponent<dfPanel>().Find<dfLabel>("Message");
		}

		// True when the action failed; the error is then shown.
		public bool CheckAndDisplayError(string action) {
			if (!CError.Instance.IsError(action))
				return false;
			OpenErrorPanel(action);
			return true;
		}

		/// <summary>
		/// The error is not reset here, so CheckAndDisplayError keeps returning true for this
		/// action until CError.ResetError clears it.
		/// </summary>
		public void OpenErrorPanel(string action) {
			string text = CError.Instance.GetErrorMessage(action);
			Debug.Log("CGuiError: " + action + ": " + text);
			message.Text = text;
			OpenPanel();
		}
	}
}
