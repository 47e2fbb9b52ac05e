/*
 * Shows a waiting dialog with a message label and a progress bar. While the panel is active, the
 * bar follows the web download progress on every frame. An Open event uses the parameterless
 * overload, and each opening plays the label's Blinking tween when it has one.
 */
using EVENTS;
using UnityEngine;
using System.Linq;

namespace IXNOTOR
{
	public class CWaitingPanel : CGuiDialog
	{
		private static CWaitingPanel _instance;
		public dfProgressBar slider;
		private dfPanel waitingPanel;
		private dfLabel messageBox;
		
		public static CWaitingPanel Instance { get { return _instance; } }
		
		public override void Init()
		{
			_instance = this;
			waitingPanel = goPanel.GetComponent<dfPanel>();
			messageBox = waitingPanel.Find<dfLabel>("Label");
		}

		/// <summary>
		/// Returns the panel so that an open call can be chained.
		/// </summary>
		public CWaitingPanel SetWaitingMessage(string message)
		{
			messageBox.Text = message;
			return this;
		}

		void Update ()
		{
			if (goPanel.activeInHierarchy && WebController.Instance != null) {
				// wwwProgress is scaled by 100 for the bar, so 0.25 shows as 25.
				slider.Value = WebController.Instance.wwwProgress * 100;
			}
		}
		
		public override void DispatchEvent(GameEvent e)
		{
			if (e.target == GetType ().Name) {
				switch (e.gameEvent) {
				case GameEventType.Open:
					OpenWaitingPanel ();
					break;
					
				case GameEventType.Close:
					ClosePanel ();
					break;
				}
			}
		}
		
		/// <summary>
		/// flagProgress switches the bar on or off; the bar is reset to 0 either way.
		/// </summary>
		public void  OpenWaitingPanel(bool flagProgress)
		{
			slider.Value = 0;
			slider.enabled = flagProgress;
			OpenPanel (false);
			
			dfTweenComponentBase blink = messageBox.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Blinking");
			if (blink != null)
				blink.Play();
		}	
		
		/// <summary>
		/// Matches OpenWaitingPanel(true), with the bar always on.
		/// </summary>
		public void  OpenWaitingPanel()
		{

			slider.Value = 0;
			slider.enabled = true;
			OpenPanel(false);
			
			dfTweenComponentBase blink = messageBox.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == "Blinking");
			if (blink != null)
				blink.Play();
		}	
	}
	
}
