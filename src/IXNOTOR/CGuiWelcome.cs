/*
 * Runs the welcome dialog. Init builds its localization tables, stores the singleton and
 * subscribes to game events; Open and Close events are handled only when their target equals this
 * class name. Picking a language in the dropdown calls setLanguage, which loads the new texts and
 * starts a coroutine that waits for them before refreshing labels and closing the left menu.
 * Closing also clears the global mask and raises an Open event for CLayoutHeader.
 */
using System.Collections;
using System.Collections.Generic;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	public class CGuiWelcome : CGuiDialog
	{
		private static CGuiWelcome _instance;
		
		private dfPanel welcomePanel;
		private dfDropdown dropDown;
		
		public static CGuiWelcome Instance
		{
			get { return _instance; }
			private set { }
		}

		private void InitLocalization()
		{
			// The panel starts marked as French; the keys map named label and rich-label controls
			// to text IDs, and the button table is left empty.
			currentLanguage[goPanel.name] = Language.fr;
			
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			
			ListDfLabels[goPanel.name]["WelcomeTitle"] = LabelID.WELCOME_PANELTITLE;
			ListDfLabels[goPanel.name]["WelcomeButtonText"] = LabelID.WELCOME_BUTTON;
			ListDfLabels[goPanel.name]["WelcomeButtonTextV2"] = LabelID.WELCOME_BUTTONV2;
			
			ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfRichLabels[goPanel.name]["WelcomeContent"] = LabelID.WELCOME_CONTENT;
		}

		public override void Init()
		{
			InitLocalization();
			
			_instance = this;

			CEvents.instance.AddListener<GameEvent>(DispatchEvent);
			
			GestureEnabled = false;
			
			welcomePanel = goPanel.GetComponent<dfPanel> ();
			// The order of Items must match the cases in OnSelectedIndexChanged: index 0 is
			// English and index 1 is Finnish.
			dropDown = welcomePanel.Find<dfDropdown> ("LanguageSelector");
			dropDown.Items = new string[]{"ENGLISH", "SUOMI"};
		}
		
		public override void DispatchEvent(GameEvent e)
		{
			if (e.target == GetType ().Name) {
				switch (e.gameEvent) {
				case GameEventType.Open:
					OpenPanel ();
					break;
					
				case GameEventType.Close:
					IxnoTor.Instance.GlobalMask.enabled = false;
					CEvents.instance.Raise (new GameEvent (GameEventType.Open, "CLayoutHeader"));
					ClosePanel ();
					break;
				}
			}
		}

		public void OpenTestCodePanel(dfControl control, dfMouseEventArgs mouseEvent)
		{
			CEvents.instance.Raise(new GameEvent(GameEventType.Open, "CGuiTestCode"));
		}

		public void OnSelectedIndexChanged(dfControl control, int value){
			switch (value) {
				case 0:
					setLanguage (Language.en);
					break;
				case 1:
					setLanguage (Language.fi);
					break;
				default:
					break;
			}
		}

		public void setLanguage(Language lang){

			// Choosing the language already in use does nothing. The assignment inside the call
			// stores the new language before loading it, and the application reload starts at
			// once, without waiting for the coroutine.
			if (IxnoTor.Instance.currentLanguage != lang) {
				CTextResources.Instance.LoadLocal(IxnoTor.Instance.currentLanguage = lang);
				StartCoroutine(waitForLocal());
				CApplication.Instance.loadCurrentApplication();
			}
		}

		private IEnumerator waitForLocal(){

			// Polls every half second; if the texts never become ready, the coroutine never
			// reaches the refresh.
			while (!CTextResources.IsLocalReady) {
				yield return new WaitForSeconds (.5f);
			}

			IxnoTor.Instance.reloadTextRessource++;
			updateLocalizedData(gameObject);
			CEvents.instance.Raise (new GameEvent (GameEventType.Close, "CGuiLeftMenu"));
		}
	}
}
