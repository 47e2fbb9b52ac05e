/*
 * Base behaviour for the UI scripts. Its static accessors find shared scene objects on first use
 * and cache them: the dfGUIManager on "UI Root", the "UI Camera", the IxnoTor instance and that
 * instance's CLocation component. Every subclass then shares the same references. Each instance
 * also holds localization tables keyed first by panel GameObject name and then by control name.
 * Derived dialogs fill these tables, and CGuiDialog.updateLocalizedData reads them to rewrite
 * button and label texts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CGui : MonoBehaviour {
		#region attributes
		/// <summary>
		/// Static, so one lookup serves every CGui subclass; each accessor searches again only
		/// while its cached value is still null.
		/// </summary>
		private static dfGUIManager _dfGui = null;
		private static IxnoTor _ixnoTor = null;
		private static Camera _UICamera = null;
		private CGuiError _guiError;
		private static CLocation _loc;
		
		/// <summary>
		/// Compared with IxnoTor.Instance.reloadTextRessource to force a label refresh even when
		/// the language has not changed.
		/// </summary>
		protected int reloadTextRessource = 0;
		
		/// <summary>
		/// Panel name mapped to the language its labels were last filled in.
		/// </summary>
		protected Dictionary<string,Language> currentLanguage = new Dictionary<string, Language>();
		/// <summary>
		/// Panel name, then control name, mapped to the LabelID whose text that control shows.
		/// </summary>
		protected Dictionary<string, Dictionary<string, LabelID>> ListDfButtons = new Dictionary<string, Dictionary<string, LabelID>>();
		protected Dictionary<string, Dictionary<string, LabelID>> ListDfLabels = new Dictionary<string, Dictionary<string, LabelID>>();
		protected Dictionary<string, Dictionary<string, LabelID>> ListDfRichLabels = new Dictionary<string, Dictionary<string, LabelID>>();
		#endregion
		
		#region getters/setters
		protected static IxnoTor ixnoTor{
			get{
				if(_ixnoTor == null)
					_ixnoTor = IxnoTor.Instance;
				return _ixnoTor;
			}
		}

		protected static dfGUIManager dfGui{
			get{
				if(_dfGui == null)
					_dfGui = GameObject.Find("UI Root").GetComponent<dfGUIManager>();
				return _dfGui;
			}
		}
		
		protected static Camera UICamera {
			get {
				if(_UICamera == null)
					_UICamera = GameObject.Find("UI Camera").GetComponent<Camera>();
				return _UICamera;
			}
		}

		/// <summary>
		/// Per instance, unlike the other caches, and it can be replaced through the setter.
		/// </summary>
		protected CGuiError guiError{
			get{
				if(_guiError == null)
					_guiError = IxnoTor.Instance.GetComponent<CGuiError>();
				return _guiError;
			}
			set{_guiError=value;}
		}
		
		protected static CLocation loc{
			get{
				if(_loc == null)
					_loc = IxnoTor.Instance.GetComponent<CLocation>();
				return _loc;
			}
		}
		#endregion
		
		/// <summary>
		/// Does nothing when no dfLabel named objName is found under mainObj; with no value given,
		/// the label is emptied.
		/// </summary>
		public static void SetdfLabelText(dfControl mainObj, string objName, string value=""){
			dfLabel oLabel = mainObj.Find<dfLabel>(objName);
			if(oLabel!=null)
				oLabel.Text = value;
		}
	}
}
