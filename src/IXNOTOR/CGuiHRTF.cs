/*
 * Dialog for choosing one of five HRTF models while a sound orbits a head. Opening pauses the map
 * markers, starts the Orbit sound, applies the saved hrtfIndex to the head sprite and checks the
 * matching button. Checking a button only previews that model; Validate saves it with
 * SetMainHrtfModel and then closes. Closing, whether by event or by swipe, stops the orbit sound
 * and unpauses the markers.
 */
using UnityEngine;
using System.Collections.Generic;
using UnitySlippyMap;
using Language = IXNOTOR.CLanguage.Language;



namespace IXNOTOR
{
	public class CGuiHRTF : CGuiDialog{

		//**********************************************************************/
		// GUi
		//**********************************************************************/

		// *** Internal
		
		private static CGuiHRTF _instance;
		private Orbit theOrbit;
		private dfPanel panel;
		/// <summary>
		/// Set while updateButtons changes IsChecked, so the checkbox events this raises do not
		/// reach selectHrtfButton.
		/// </summary>
		private bool lockEvent = false;
        /// <summary>
        /// Index into HrtfButtons of the previewed model; validateHrtf saves this index.
        /// </summary>
        private int selectedButton = 1;
		
		// *** Public
		public dfCheckbox[] HrtfButtons;
		
		// *** Properties
		
		public static CGuiHRTF Instance
		{ 
			get { return _instance;}
			private set {} 
		}
		
		// *** Private Method
		
		private void InitLocalization()
		{
			currentLanguage[goPanel.name]= Language.en;
			
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;
			
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.HRTF_PANELTITLE;
			ListDfLabels[goPanel.name]["HrtfTitle"] = LabelID.HRTF_TITLE;
			ListDfLabels[goPanel.name]["ValidateButton"] = LabelID.VALIDATE;
			ListDfLabels[goPanel.name]["CancelButton"] = LabelID.CANCEL;
			
			ListDfRichLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfRichLabels[goPanel.name]["HrtfContent"] = LabelID.HRTF_CONTENT;
		}

		public override void Init()
		{
			InitLocalization();
			// GUI init
			_instance = this;
			panel = goPanel.GetComponent<dfPanel>();
			// Subscribes DispatchEvent, which reacts only to events aimed at this class's name.
			EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(DispatchEvent);
			
			theOrbit = panel.Find("HP").GetComponent<Orbit>();

			swipeCloseEvent = new UnityEngine.Events.UnityEvent();
			swipeCloseEvent.AddListener(new UnityEngine.Events.UnityAction(onSwipeClose));
		}

		public void selectHrtfButton(dfControl control, bool value)
		{
			if (!lockEvent && value) {
				// IndexOf gives -1 for a control that is not in the array; then every button is
				// unchecked and -1 is passed on.
				updateButtons(selectedButton = System.Array.IndexOf(HrtfButtons, control));
				CAudio.SetHrtfModel(panel.Find<dfSprite>("Head").gameObject, selectedButton);
			}
		}
		
		private void updateButtons(int selectedIndex)
		{
			lockEvent = true;
			// Loops over exactly five entries, so HrtfButtons needs at least five.
			for (int i=0; i<5; i++)
			{
				if (selectedIndex== i)
				{
					HrtfButtons[i].IsChecked=true;
				}
				else
				{
					HrtfButtons[i].IsChecked=false;
				}
			}
			lockEvent = false;
		}

		public void validateHrtf()
		{
			CAudio.SetMainHrtfModel(selectedButton);
		}
	
		
		
		override public void DispatchEvent (EVENTS.GameEvent e)
		{
			if (e.target == this.GetType().Name)
			{
				switch (e.gameEvent)
				{               
				case EVENTS.GameEventType.Open:
					OpenHRTF();
					break;
				case EVENTS.GameEventType.Validate:
					validateHrtf();
                    CloseHRTF();
					break;
				case EVENTS.GameEventType.Close:
                    CloseHRTF();
					break;
				}
			}
		}
		
		public void OpenHRTF()
		{
            OpenPanel();
			
			// The preview and the button state are only set when the head object has an Orbit.
			if (theOrbit != null)
			{
				Map.Instance.PauseAllMarker();
				theOrbit.InitOrbit().PlaySound();
				CAudio.SetHrtfModel(panel.Find<dfSprite>("Head").gameObject, IxnoTor.Instance.hrtfIndex);
				updateButtons(selectedButton = IxnoTor.Instance.hrtfIndex);			
			}
		}
		
		public void CloseHRTF()
		{
			theOrbit.StopSound();
			Map.Instance.UnPauseAllMarker();
			ClosePanel();
		}

		void onSwipeClose()
		{
			theOrbit.StopSound();
			Map.Instance.UnPauseAllMarker();
		}

	}
}
