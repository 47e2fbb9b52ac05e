/*
 * Sets up the legal information dialog's localization under its panel's name: French to start, and
 * label ids for the close button, the title and the rich content. Init does only this.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiLegalInfo : CGuiDialog
	{
		private void InitLocalization() {
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"] = LabelID.LEGAL_PANELTITLE;
			ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfRichLabels[goPanel.name]["Content"] = LabelID.LEGAL_CONTENT;
		}

		public override void Init() {
			InitLocalization();
		}
	}
}
