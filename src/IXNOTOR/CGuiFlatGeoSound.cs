/*
 * Dialog that shows one geosound: its text, a picture carousel whose first slot is the geosound's
 * own picture, and a small player for the marker's sound. Each OpenGeoSoundPanel overload ends in
 * loadPanel and populateGeoSoundPanel; the one taking a doi first fetches the data. loadPanel
 * opens the dialog and counts a view. populateGeoSoundPanel binds the fields, picks a picture,
 * locks the marker's sound loader and asks for the picture list. Update then waits each frame for
 * the marker's sound, copies its clip into this panel's AudioSource and moves the time slider
 * while it plays. Closing stops the audio, unpauses the map markers and releases the lock.
 */
using UnityEngine;
using System.Collections;
using UnitySlippyMap;
using MiniJSON;
using System.Collections.Generic;
using System;


namespace IXNOTOR
{
	public class CGuiFlatGeoSound : CGuiDialog{

		//********************************************************************
		// GUi
		//**********	********************************************************

		// *** Properties
		
		// Singleton
		private static CGuiFlatGeoSound _instance;

		dfWebSprite webSpriteZoom = null;
		dfScrollPanel zoomPicture = null;
		dfPanel panel = null;
		/// <summary>
		/// Set by populateGeoSoundPanel; most handlers read it, so they assume a geosound has been
		/// shown.
		/// </summary>
		CDataGeoSound currentGeoSound = null;
		AudioSource audio = null;
		bool isOpen = false;
		/// <summary>
		/// Map marker for the shown geosound, or null when the map has none; Update and the player
		/// use it.
		/// </summary>
		Marker marker = null;
		dfSlider timeSlider = null;
		dfLabel currentTime = null ;
		dfSprite playPause = null;
		dfPanel playerControls = null;
		/// <summary>
		/// Sound loader of that marker. Its SoundLocked stays true while this panel uses the sound.
		/// </summary>
		CMarkerSoundLoader mSound = null;

		/// <summary>
		/// Once pictures arrive, index 0 is an added entry for the geosound's own picture, followed
		/// by the server's pictures.
		/// </summary>
		List<CDataGeoSoundPicture> carousel = null;
		/// <summary>
		/// Index into carousel; 0 means the static picture shown by loadStaticPicture.
		/// </summary>
		int currentPicture = 0;
		int countPicture =0;

		/// <summary>
		/// Set in Init, so it is null until the dialog has been initialised.
		/// </summary>
		public static CGuiFlatGeoSound Instance
        { 
            get { return _instance;}
            private set {} 
        }

		
		// *** Private Method

		private void InitLocalization()
		{
			currentLanguage[goPanel.name] = Language.fr;
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;
		}
		
		/// <summary>
		/// Guards against re-entry when code sets the slider and the slider raises OnValueChanged
		/// in turn.
		/// </summary>
		private bool lockValueChanged = false;
		/// <summary>
		/// Set while the user moves the time slider, so OnMouseUp knows to restart gestures.
		/// </summary>
		private bool dragging = false;

		public override void Init()
		{
			InitLocalization();

			_instance = this;
			isOpen = false;

			panel = goPanel.GetComponent<dfPanel>();
			webSpriteZoom = panel.Find<dfWebSprite>("ZoomImage");
			zoomPicture 	= panel.Find<dfScrollPanel>("ZoomPicture");
			audio = goPanel.GetComponent<AudioSource>();
			timeSlider = panel.Find<dfSlider>("TimeSlider");
			currentTime 	= panel.Find<dfLabel>("CurrentTime");
			playPause 		= panel.Find<dfSprite>("PlayPause");
			playerControls 	= panel.Find<dfPanel>("PlayerControls");

			swipeCloseEvent = new UnityEngine.Events.UnityEvent();
			swipeCloseEvent.AddListener(new UnityEngine.Events.UnityAction(onSwipeClose));
		}

		override public void DispatchEvent(EVENTS.GameEvent e)
		{
			if (e.target == this.GetType().Name)
			{
				switch (e.gameEvent)
				{               
				case EVENTS.GameEventType.openZoom:
					openZoom();
					break;
				case EVENTS.GameEventType.closeZoom:
					closeZoom();
					break;
				case EVENTS.GameEventType.RefreshPanel:
					// The panel is rebuilt only while it is visible and only when a shown field
					// differs from the marker's data.
					if (goPanel.activeSelf && Map.Instance.GeoMarkers.ContainsKey(currentGeoSound.doi))
					{
						Marker m = Map.Instance.GeoMarkers[currentGeoSound.doi];
						if (m.DataMonoGeoSound.title != currentGeoSound.title || 
						    m.DataMonoGeoSound.author != currentGeoSound.author || 
						    m.DataMonoGeoSound.description != currentGeoSound.description ||
						    m.DataMonoGeoSound.picture != currentGeoSound.picture)
						{
							populateGeoSoundPanel(m.DataMonoGeoSound);
						}
					}
					break;

                case EVENTS.GameEventType.Open:
                    this.OpenGeoSoundPanel(e.control);
                    break;
				case EVENTS.GameEventType.PreviousPage:
					this.previousPicture();
					break;
				case EVENTS.GameEventType.NextPage:
					this.nextPicture();
					break;
				case EVENTS.GameEventType.Close:
					this.CloseGeoSoundPanel();
					break;
				case EVENTS.GameEventType.FindLocationOnTheMap:
					this.FindLocationOnTheMap(e.control);
					break;
				case EVENTS.GameEventType.ShareOnFaceBook:
					CSocialSharer.ShareGeoSoundOnFacebook(currentGeoSound);
					break;
				}
			}
		}


		public void nextPicture()
		{
			// Wraps in both directions. Example with three entries: next goes 0, 1, 2, 0 and
			// previous goes 0, 2, 1.
			if (currentPicture == countPicture-1)
			{
				currentPicture =0;
			}
			else
			{
				currentPicture++;
			}

			if (currentPicture == 0)
			{
				loadStaticPicture(currentGeoSound);
			}
			else
			{
				loadCarouselPicture(carousel[currentPicture].doi);
			}
		}

		public void previousPicture()
		{
			if (currentPicture == 0)
			{
				currentPicture = countPicture -1 ;
			}
			else
			{
				currentPicture--;
			}
			
			if (currentPicture == 0)
			{
				loadStaticPicture(currentGeoSound);
			}
			else
			{
				loadCarouselPicture(carousel[currentPicture].doi);
			}
		}

		private void loadStaticPicture(CDataGeoSound geo)
		{
			dfWebSprite webSprite = panel.Find<dfWebSprite>("Bind_picture");
			zoomPicture.IsVisible = false;
			// With a picture, the main sprite gets a URL sized to its control and the zoom sprite
			// gets the full picture. Without one, zoom is cleared and the channel picture or the
			// loading image is shown.
			if (geo.hasPicture)
			{
				webSprite.URL = WebController.GetGeoSoundPictureURL(geo.doi,(int)webSprite.Width,(int)webSprite.Height);
				
				webSprite = panel.Find<dfWebSprite>("ZoomImage");
				webSpriteZoom.URL = geo.picture;
			}
			else
			{
				webSpriteZoom.URL = null;
				
				if( CChannel.Instance.CurrentChannel.hasPicture)
				{
					webSprite.URL = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi,(int)webSprite.Width,(int)webSprite.Height);
				}
				else
				{
					webSprite.Texture = webSprite.LoadingImage;
				}
			}
		}

		private void loadCarouselPicture(string doi)
		{
			dfWebSprite webSprite = panel.Find<dfWebSprite>("Bind_picture");
			webSprite.URL = WebController.GetCarouselPictureURL(doi,(int)webSprite.Width,(int)webSprite.Height);
		    // The zoom sprite asks for the carousel picture with both sizes at 0, unlike the main
		    // sprite, which is sized to its control.
		    webSpriteZoom.URL = WebController.GetCarouselPictureURL(doi, 0, 0);
		}


		void FindLocationOnTheMap(dfControl control)
		{
			// Longitude is passed before latitude.
			CGui.loc.JumpToPosition(currentGeoSound.longitude, currentGeoSound.latitude);
			CloseGeoSoundPanel();
			EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close, "CLayoutFooter"));
			EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.StopPlayList,"CLayoutFooter"));
			CGui.loc.MoveUserManually();
			// Invoke finds the method by name and calls it after one second, so that name has to
			// match setMarkerDirty.
			Invoke("setMarkerDirty",1);
		}
		public void setMarkerDirty()
		{
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty =true;
		}

		public void OpenURL()
		{
			if (currentGeoSound.url.Contains("://"))
			{
				Application.OpenURL(currentGeoSound.url);
			}
			else
			{
				Application.OpenURL("http://" + currentGeoSound.url);
			}
		}
		
		private void loadPlayList(string doi)
		{
			CGeoSoundPlayList.Instance.getGeoSoundPlayList(doi, loadPlayListDelegate);
		}
		
		IEnumerator loadVideo(string url)
		{
			yield break;
		}

		private void loadPlayListDelegate(CDataGeoSoundPlayList playList)
		{
			bool isFirst=true;
			if (playList!= null && playList.playListItems != null)
			{
				foreach(CDataGeoSoundPlayListItem item in playList.playListItems)
				{
					if (isFirst)
					{
						isFirst = false;
					}
				}
			}
			else
			{
				Debug.Log("loadPlayListDelegate: no playlist");
			}
		}

		private void populateGeoSoundPanel(CDataGeoSound geo)
		{
			currentGeoSound = geo;
			
			if (playerControls != null)
			{
				// Player controls stay off until Update sees that the marker's sound is ready.
				playerControls.enabled = false;
			}
			
			// Fills the panel's bound controls from the data before colours and the header are
			// set.
			CData.BindData(geo, ref panel);
			
			dfScrollPanel scroll = panel.Find<dfScrollPanel>("Scroll Panel");
			scroll.Reset();
			
			panel.Find<dfLabel>("Bind_title").Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.panelcontentcolor_title,255);
			panel.Find<dfLabel>("Bind_author").Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.panelcontentcolor_author,255);
			panel.Find<dfRichTextLabel>("Bind_description").Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.panelcontentcolor_description,255);
			
			
			
			dfLabel headerTitle = panel.Find<dfLabel>("HeaderTitle");
			headerTitle.Text = geo.title;
			headerTitle.PerformLayout();
			
			dfLabel webSite 	= panel.Find<dfLabel>("WebSite");
			webSite.enabled		= (geo.url !=string.Empty);
			
			
			/* Load Channel background picture */
			loadStaticPicture(geo);
			
			// The playlist result is only walked and is not shown.
			loadPlayList(geo.doi);
			
			// A geosound with no marker on the map (shared from elsewhere) has no player.
			Map.Instance.GeoMarkers.TryGetValue(currentGeoSound.doi, out marker);
			
			
			// The player is set up only for a geosound that has a map marker, has player control
			// enabled and has a sound.
			if (marker != null && currentGeoSound.playercontrol && currentGeoSound.hasSound)
			{
				mSound = marker.GetComponent<CMarkerSoundLoader>();
				
				if (mSound != null)
				{
					if (audio != null)
					{
						// Clearing the clip is what lets Update notice that the new sound is ready
						// and take it.
						audio.clip = null;
					}
					
					// The loader is locked before loading; CloseGeoSoundPanel and onSwipeClose
					// release it.
					mSound.SoundLocked = true;
					mSound.LoadSound();
					if (timeSlider != null)
					{
						timeSlider.MinValue = 0;
						// The duration from the data is a first estimate; Update replaces it with
						// the clip length once the clip is loaded.
						timeSlider.MaxValue = (float)currentGeoSound.duration;
						timeSlider.Value = 0;
						UpdatePlayStopButton(false);
						currentTime.Text = "0:00";
					}
				}
			}
		
			// The reply arrives in listGeoSoundPictureDelegate, which sets up the carousel and the
			// previous and next buttons.
			CGeoSoundPicture.Instance.listGeoSoundPicture(geo.doi, listGeoSoundPictureDelegate);
		}


		private void populateGeoSoundPanel(CDataMonoGeoSound geo)
		{
			// CGuiGeoSound is given the mono data before it is converted into a CDataGeoSound for
			// display.
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().CurrentMonoGeoSound = geo;
			populateGeoSoundPanel(new CDataGeoSound().Init<CDataMonoGeoSound,CDataGeoSound> (geo));
		}

		void Update()
		{
			if (isOpen && marker != null && currentGeoSound.playercontrol && currentGeoSound.hasSound)
			{
				// The clip is null only until it is assigned, so this setup runs once per shown
				// geosound.
				if (marker.MarkerSoundReady && audio != null && audio.clip == null)
				{
					if (playerControls != null)
					{
						playerControls.enabled = true;
					}
					audio.clip = marker.AudioManager.getAudioClip();
					audio.time = 0;
					if (timeSlider != null)
					{
						timeSlider.MaxValue = audio.clip.length;
					}
				}
				
				if (audio.clip != null)
				{
					if (audio.isPlaying)
					{
						updateSoundSliderPosition();
					}
				}	
			}
		}
	
		public void PlayLocalSound()
		{
			if (audio.clip != null && !audio.isPlaying) 
			{
				// Pauses the map's marker sounds first so they do not play over the panel.
				Map.Instance.PauseAllMarker();
				audio.Play();
				UpdatePlayStopButton(true);
			}
		}
		
		/// <summary>
		/// Pausing keeps the position; passing false calls Stop instead.
		/// </summary>
		public void StopLocalSound(bool pause = true)
		{
			if (audio.clip != null && audio.isPlaying) 
			{
                if (pause)
                    audio.Pause();
                else
                    audio.Stop();
				UpdatePlayStopButton(false);
			}
		}
		
		private void UpdatePlayStopButton(bool playing)
		{
			playPause.SpriteName = (playing) ? "pause" : "play";
		}
		
		public void TogglePlayPause(dfControl control, dfMouseEventArgs mouseEvent )
		{
			if (audio.clip != null && audio.isPlaying) 
			{
				StopLocalSound();
			}
			else
			{
				PlayLocalSound();
			}
		}
		
		private void updateSoundSliderPosition()
		{
			if (!lockValueChanged)
			{
				lockValueChanged = true;
				float value=  audio.time;
				if (timeSlider != null)
				{
					timeSlider.Value = value;
				}
				
				if (currentTime != null)
				{
					// Example: 125.7 s gives (int)(125.7/60) = 2 and (int)(125.7%60) = 5, shown as
					// "2:05".
					currentTime.Text = string.Format("{0}:{1:00}",(int)(value/60),(int)(value%60));
				}
				lockValueChanged = false;
			}
		}
		
		public void OnMouseUp(dfControl control, dfMouseEventArgs args)
		{
			if (dragging)
			{
				startGesture();
				dragging = false;
			}
		}
		
		/// <summary>
		/// Seeks when the user drags the slider. stopGesture here is paired with startGesture in
		/// OnMouseUp.
		/// </summary>
		public void OnValueChanged(dfControl control, float value)
		{
			if (!lockValueChanged)
			{
				lockValueChanged = true;
				dragging = true;
				stopGesture();
				if (currentTime != null)
				{
					if (audio.clip != null)
					{
						// Kept 0.01 s short of the end so the seek stays inside the clip. Example:
						// a 30 s clip and value 30 give 29.99, shown as "0:29".
						float time = Mathf.Clamp(value, 0, audio.clip.length-0.01f);
						audio.time = time;
						currentTime.Text = string.Format("{0}:{1:00}", (int)(time / 60), (int)(time % 60));
					}
					else
					{
						audio.time = 0;
						currentTime.Text = "0:00";
					}
				}
				
				lockValueChanged = false;
			}
		}
		
		private void listGeoSoundPictureDelegate(string action, List<CDataGeoSoundPicture> pictures)
		{
			
			// On an error the carousel and the buttons are left as they were.
			if (guiError.CheckAndDisplayError(action))
				return;
			
			
			dfWebSprite webSprite = panel.Find<dfWebSprite>("Bind_picture");
			dfPanel navPrevious = panel.Find<dfPanel>("Previous");
			dfPanel navNext 	= panel.Find<dfPanel>("Next");
			
			currentPicture = 0;
			
			if (pictures != null && pictures.Count > 0)
			{
				carousel = pictures;
					
				// Adds a slot at 0 for the geosound's own picture, so index 0 loads the static
				// picture. Example: two server pictures give countPicture 3.
				CDataGeoSoundPicture gs = new CDataGeoSoundPicture();
				gs.doi = currentGeoSound.doi;
				gs.localname= string.Empty;
				gs.carousel = false;
				carousel.Insert(0,gs);
				
				navPrevious.enabled =true;
				navNext.enabled = true;
				
				countPicture = carousel.Count;
			}
			else
			{
				// With no extra pictures, navigation is switched off and countPicture is 0.
				navPrevious.enabled =false;
				navNext.enabled =false;
				countPicture =0;

			}
		}

		public void OpenGeoSoundPanel(string geosounddoi)
		{
			CGeoSound.Instance.getGeoSound(geosounddoi, OpenGeoSoundPanelDelegate);
		}
		
		private void OpenGeoSoundPanelDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
		{
			if (guiError.CheckAndDisplayError(action))
				return;
			
			// Only the first geosound returned is opened.
			foreach (CDataGeoSound geo in geoSounds)
			{
               OpenGeoSoundPanel(geo);
				break;
			}
		}

        public void OpenGeoSoundPanel(dfControl control)
        {
            OpenGeoSoundPanel(control.Parent.GetComponent<CDataMonoGeoSound>());
        }

        private void loadPanel(string doi)
        {
			// Navigation starts off and is switched on only when the picture list arrives.
			draggingEnable = true;
            OpenPanel(false);
            isOpen = true;
			
			dfPanel navPrevious = panel.Find<dfPanel>("Previous");
			dfPanel navNext 	= panel.Find<dfPanel>("Next");
			
			navPrevious.enabled =false;
			navNext.enabled =false;
			
        	// The view-count reply only clears the error state for that action.
        	CGeoSound.Instance.incGeoSoundView(doi, incGeoSoundViewDelegate);
        }

        public void OpenGeoSoundPanel(CDataMonoGeoSound data)
        {
            if (data != null)
            {
                loadPanel(data.doi);
                this.populateGeoSoundPanel(data);
            }
        }

        public void OpenGeoSoundPanel(CDataGeoSound data)
        {
            if (data != null)
            {
                loadPanel(data.doi);
				this.populateGeoSoundPanel(data);
            }
        }

		public void CloseGeoSoundPanel()
		{
			isOpen = false;
			
			// Audio and marker cleanup happen only for geosounds with player control.
			if (currentGeoSound.playercontrol)
			{
				if (audio.isPlaying)
				{
					audio.Stop();
				}
				Map.Instance.UnPauseAllMarker();
				if (mSound != null)
				{
					mSound.SoundLocked = false;
				}
			}
			
			ClosePanel();
		}

		/// <summary>
		/// Registered for swipe-close in Init. It does the same cleanup as CloseGeoSoundPanel but
		/// does not call ClosePanel.
		/// </summary>
		void onSwipeClose()
		{
			isOpen = false;
			
			if (currentGeoSound.playercontrol)
			{
				if (audio.isPlaying)
				{
					audio.Stop();
				}
				Map.Instance.UnPauseAllMarker();
				if (mSound != null)
				{
					mSound.SoundLocked = false;
				}
			}
			
			Map.Instance.UnPauseAllMarker();
		}

		void openZoom()
		{
			// Zoom opens only when the zoom image is wider than the panel; dragging is turned off
			// so the scroll panel gets the drag.
			if (webSpriteZoom.Width>panel.Width)
			{
				draggingEnable = false;
				zoomPicture.IsVisible = true;
			}
		}

		void closeZoom()
		{
			draggingEnable = true;
			zoomPicture.IsVisible = false;
		}
		
		//*******************************************************************
		// Note count
		//*******************************************************************
		private void incGeoSoundViewDelegate(string action, Dictionary<string, System.Object> j)
		{
			CError.Instance.ResetError(action);
		}		
	}
}
