/*
 * Shows a message in an information dialog. Init maps the OK button and the title to label ids,
 * with French to start. OpenInformationMessagePanel logs the text, opens the panel, then writes
 * the text into its Message label.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiInformationMessage : CGuiDialog
	{
		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.OK;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.INFORMATIONSTITLE;
		}

		public override void Init() {
			InitLocalization();
		}

		public void OpenInformationMessagePanel(string text) {
			Debug.Log("CGuiInformationMessage: " + text);
			OpenPanel();
			goPanel.GetComponent<dfPanel>().Find<dfLabel>("Message").Text = text;
		}
	}
}
