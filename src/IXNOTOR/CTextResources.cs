/*
 * Holds the UI texts of the current application, loaded per language from the dictionary service
 * and looked up by LabelID. Texts are only found once LoadLocal's reply has arrived
 * (IsLocalReady). Until then, and for any label without a text, getLabel returns the LabelID's own
 * name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
	public class CTextResources
	{
		private static CTextResources _instance;
		public static CTextResources Instance {
			get {
				if (_instance == null)
					_instance = new CTextResources();
				return _instance;
			}
		}

		private static bool isLocalReady = false;
		public static bool IsLocalReady { get { return isLocalReady; } }

		// Labels by "<application doi>/<language>", then by LabelID name.
		private Dictionary<string, Dictionary<string, string>> labels = new Dictionary<string, Dictionary<string, string>>();

		private CTextResources() {}

		private static string Key(string applicationDoi, Language language) {
			return applicationDoi + "/" + language;
		}

		public void LoadLocal(Language language) {
			// The flag stays false until the reply arrives. It is static and shared by all loads,
			// so any new LoadLocal resets it.
			isLocalReady = false;
			string key = Key(IxnoTor.Instance.application_doi, language);
			CDictionary.Instance.LoadLabel(language, delegate(List<CDataDictionary> entries) {
				Dictionary<string, string> local = new Dictionary<string, string>();
				foreach (CDataDictionary entry in entries)
					local[entry.ident] = entry.str;
				// This replaces any earlier set for the same application and language. A
				// duplicated ident keeps its last entry.
				labels[key] = local;
				isLocalReady = true;
				Debug.Log("CTextResources: " + local.Count + " labels loaded for " + key);
			});
		}

		public string getLabel(LabelID label) {
			Dictionary<string, string> local;
			string text;
			// The key joins the application doi and language, so doi "abc" with Language.fr gives
			// "abc/fr".
			if (labels.TryGetValue(Key(IxnoTor.Instance.application_doi, IxnoTor.Instance.currentLanguage), out local) && local.TryGetValue(label.ToString(), out text))
				return text;
			return label.ToString();
		}
	}
}
