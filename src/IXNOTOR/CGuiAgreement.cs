/*
 * Sets up the agreement dialog's localization under its panel's name: French to start, and label
 * ids for the accept and decline buttons, the title and two rich content blocks. Init does only
 * this.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiAgreement : CGuiDialog
	{
		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["AcceptButton"] = LabelID.ACCEPT;
			ListDfButtons[goPanel.name]["DeclineButton"] = LabelID.DECLINE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.AGREEMENT_PANELTITLE;
			ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfRichLabels[goPanel.name]["Content0"] = LabelID.AGREEMENT_CONTENT0;
			ListDfRichLabels[goPanel.name]["Content1"] = LabelID.AGREEMENT_CONTENT1;
		}

		public override void Init() {
			InitLocalization();
		}
	}
}
