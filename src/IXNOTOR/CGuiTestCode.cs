/*
 * Dialog with a "TestCode" textbox that stores either an application test code or a channel test
 * code in static fields readable anywhere. The open call chosen sets callBack, and that decides
 * which field the Validate event (SetTestCode) writes. SetTestCode reads the textbox, passes the
 * text to that callback and closes the panel. Open, Close and Validate arrive as GameEvents
 * targeted at this class name. The panel's back and validate buttons are registered for
 * localization.
 */
using UnityEngine;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	public class CGuiTestCode:CGuiDialog {
		
		/// <summary>
		/// Assigned in Init, so it stays null until this dialog's Start has run.
		/// </summary>
		private static CGuiTestCode _instance;
		public static CGuiTestCode Instance{
			get{return _instance;}
			private set{}
		}
		private dfPanel panel;
		
		private static string applicationTestCode = string.Empty;
		public static string ApplicationTestCode{
			get{ return applicationTestCode;}
		}
		private void setApplicationTestCode(string code)
		{
			applicationTestCode = code;
		}
		private static string channelTestCode = string.Empty;
		public static string ChannelTestCode{
			get{ return channelTestCode;}
		}
		private void setChannelTestCode(string code)
		{
			channelTestCode = code;
		}
		/// <summary>
		/// Chosen by the last Open call; SetTestCode needs one to have been set.
		/// </summary>
		private CallBackSetCode callBack;
		
		private void InitLocalization(){
			// Recorded as French, so the first Show refreshes the texts whenever the current
			// language differs or the reload counter has changed.
			this.currentLanguage [this.goPanel.name] = Language.fr;
			this.ListDfButtons [this.goPanel.name] =  new Dictionary<string, LabelID> ();
			this.ListDfButtons [this.goPanel.name]["CloseWindow"] = LabelID.BACK;
			this.ListDfButtons [this.goPanel.name]["ValidateButton"] = LabelID.VALIDATE;
		}
		
		public override void Init(){
			InitLocalization ();
			_instance = this;
			panel = this.goPanel.GetComponent<dfPanel> ();
			// Start registers DispatchEvent again after Init; CEvents keeps a handler once, so each
			// event is handled once.
			CEvents.instance.AddListener<GameEvent>(this.DispatchEvent);
		}
		
		public override void DispatchEvent(GameEvent e){
			if(e.target == this.GetType().Name){
				switch (e.gameEvent){
				case GameEventType.Open:
					OpenApplicationTestCodePanel();
					break;
				case GameEventType.Close:
					CloseTestCodePanel ();
					break;
				case GameEventType.Validate:
					SetTestCode();
					break;
				default:break;
				}
			}
		}

		public void SetTestCode()
		{
			string result = panel.Find<dfTextbox> ("TestCode").Text;
			this.callBack (result);
			CloseTestCodePanel ();
		}

		public void OpenApplicationTestCodePanel()
		{
			this.callBack = setApplicationTestCode;
			OpenTestCodePanel ();
		}
		
		public void OpenChannelTestCodePanel()
		{
			this.callBack = setChannelTestCode;
			OpenTestCodePanel ();
		}
		
		/// <summary>
		/// The textbox is cleared only when the panel was actually opened; reopening an open panel
		/// keeps what was typed.
		/// </summary>
		public void OpenTestCodePanel(){
			if (OpenPanel()) {
				panel.Find<dfTextbox> ("TestCode").Text = string.Empty;
			}
		}
		
		public void CloseTestCodePanel(){
			ClosePanel (null);
		}
	}
}
