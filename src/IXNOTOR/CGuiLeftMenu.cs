/*
 * Builds and animates a slide-in side menu, then turns taps, swipes and bus events into actions on
 * the rest of the app. Start must run first: it finds the panels, hides the scroll panel off to
 * the left, picks up the Show/Hide tweens and subscribes DispatchEvent to CEvents. Opening
 * rebuilds the items from the menu table when the application or language has changed. Each item
 * panel is bound back to SelectItem, which raises the item's action toward its target. The
 * _tweening flag blocks open, close and slide handling until endTweening runs, and the swipe
 * coroutine runs only while the menu is open.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace IXNOTOR {
	public class CGuiLeftMenu : CGui {

		/// <summary>
		/// When set, updateMenu keeps the existing children and createMenuItem looks each item up
		/// by name instead of instantiating one.
		/// </summary>
		private static bool staticLeftMenu = false;
	
		public dfPanel LeftMenuItem;
		public dfPanel MenuItemPanel;
		public dfPanel MenuItemPanelV2;
		/// <summary>
		/// Picks which template InitMenu gives the INFO entry; when true, initInfoPanelDelegate
		/// also skips binding the application data into the panel.
		/// </summary>
		private bool useItemPanelV2 = true;
	
		/// <summary>
		/// Read by updateOfflineCacheButtons: when false, the cachecontrol panel is disabled and
		/// its buttons are not refreshed.
		/// </summary>
		public bool viewCacheButtons = false;
	
		private dfPanel _LeftMenuPanel;
		private dfScrollPanel _MenuScrollPanel;
		private dfPanel _BackGround;
		private dfDragHandle _drag;
	
		private dfTweenComponentBase TweenShowMenu;
		private dfTweenComponentBase TweenHideMenu;
		private dfTweenComponentBase TweenShowBackGround;
		private dfTweenComponentBase TweenHideBackGround;

		private dfLabel gpsButton;
		private dfSprite gpsSprite;
		private dfLabel mapButton;
		private dfSprite mapSprite;
		private dfLabel togglePlayChannelButton;

		private bool _open = false;
		/// <summary>
		/// Set while a show or hide tween plays; OpenLeftMenu, CloseLeftMenu and endSlide return at
		/// once until endTweening clears it.
		/// </summary>
		private bool _tweening = false;

		public bool IsOpen { get { return _open; } }

		/// <summary>
		/// Each key becomes the name of its item panel, which is how SelectItem finds the entry
		/// again from control.name. A null value is a spacer that only uses up a rank. INFO gets
		/// its menuItemPanel in InitMenu, and that is what sends it down the info-panel branch of
		/// updateMenu.
		/// </summary>
		private Dictionary<string,CDataMenuItem> menu = new Dictionary<string, CDataMenuItem>(){
			{ "LOGIN",     new CDataMenuItem(){ label = LabelID.LOGIN,              target = "CGuiUser", onlynotconnected = true } },
			{ "INFO",      new CDataMenuItem(){ label = LabelID.Unknown,              menuItemPanel = null } },
			{ "APPLICATIONS", new CDataMenuItem(){ label = LabelID.MENU_APPLICATION, target = "CGuiApplication" } },
			{ "HELP",      new CDataMenuItem(){ label = LabelID.HELP_MENUTITLE,     target = "CGuiHelp" } },
			{ "ABOUT",     new CDataMenuItem(){ label = LabelID.ABOUT_MENUTITLE,    target = "CGuiAbout" } },
			{ "SPACER1",   null },
			{ "HRTF",      new CDataMenuItem(){ label = LabelID.HRTF_MENUTITLE,     target = "CGuiHRTF" } },
			{ "LEGAL",     new CDataMenuItem(){ label = LabelID.LEGAL_MENUTITLE,    target = "CGuiLegalInfo" } },
			{ "AGREEMENT", new CDataMenuItem(){ label = LabelID.AGREEMENT_MENUTITLE,target = "CGuiAgreement" } }
		};

		/// <summary>
		/// Fires through the dfEventBinding set up in createMenuItem. It closes the header, the
		/// footer and this menu before raising the item's own event.
		/// </summary>
		public void SelectItem(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if(menu.ContainsKey(control.name) && menu[control.name].target != string.Empty)
			{
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close,  "CLayoutHeader"));
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close,  "CLayoutFooter"));
				CloseLeftMenu();
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(menu[control.name].action, menu[control.name].target));
			}
		}

		/// <summary>
		/// rank is passed by ref so ZOrders keep increasing across calls. Example: with a scroll
		/// panel 300 wide and 20 of horizontal padding, each item is 280 wide.
		/// </summary>
		private dfPanel createMenuItem(LabelID label, string name, ref int rank, dfPanel Item = null) {
			dfPanel panel;
			float refHeight = 768f;
			float ratio = ((float)Screen.height) / refHeight;

			if (! staticLeftMenu) {
				// create a new menu item
				if (Item == null) {
					panel = Instantiate(LeftMenuItem) as dfPanel;
				} else {
					panel = Instantiate(Item) as dfPanel;
				}

				panel.name = name;

				// The copied binding is unbound before it is retargeted, then bound again, so
				// clicks reach this component's SelectItem.
				dfEventBinding eventBinding = panel.GetComponent<dfEventBinding>();
				if(eventBinding != null) {
					eventBinding.enabled = true;
					eventBinding.Unbind();
					eventBinding.DataTarget.Component = this;
					eventBinding.DataTarget.MemberName = "SelectItem";
					eventBinding.Bind();
				}

				_MenuScrollPanel.AddControl(panel);
				// Example: if every key is enabled and the user is not connected, LOGIN gets 0,
				// INFO 1, APPLICATIONS 2, HELP 3 and ABOUT 4; the spacer takes 5, so HRTF gets 6.
				panel.ZOrder = rank++;
			} else {
				// static menu item
				panel = _MenuScrollPanel.Find<dfPanel>(name);
			}

			panel.Width = _MenuScrollPanel.Width - _MenuScrollPanel.ScrollPadding.horizontal;

			dfLabel itemLabel = panel.Find<dfLabel>("Item");
			if(itemLabel != null) {
				itemLabel.Text = CTextResources.Instance.getLabel(label);
			}

			return panel;
		}

		private void createMenuSpacer(ref int rank)
		{
			rank++;
		}

		private void clearMenu(dfScrollPanel scrollPanel)
		{
			// Children are collected first and destroyed afterwards, so the transform is not
			// changed while it is being enumerated.
			List<GameObject> children = new List<GameObject>();
			foreach (Transform child in scrollPanel.transform) {
				children.Add(child.gameObject);
			}
			children.ForEach(child => Destroy(child));
		}

		public void OpenTestCodePanel(dfControl control, dfMouseEventArgs mouseEvent)
		{
			EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Open, "CGuiTestCode"));
		}

		private string currentApplicationDoi = string.Empty;

		private void initInfoPanel (dfPanel infoPanel)
		{
			// The application lookup answers through a callback, so the target panel is kept in a
			// field for initInfoPanelDelegate to use.
			_infoPanel = infoPanel;
			CApplication.Instance.getApplication (
					IxnoTor.Instance.application_doi, 
					initInfoPanelDelegate
			);
		}

		private void initInfoPanelDelegate (string action, List<CDataApplication> applications) {
			// Returns when guiError reports the action as an error; otherwise only the first
			// application is used, because of the break at the end of the loop.
			if (guiError.CheckAndDisplayError (action))
				return;

			foreach (var application in applications) {

				/**
				 * WEBSPRITE IMAGE
				 */
				dfWebSprite image = _infoPanel.Find<dfWebSprite> ("IconMenu");
				if(image != null) {
					image.enabled = true;
					string origin = WebController.GetApplicationIconMenuURL(application.doi, (int)image.Width, (int)image.Height);
					// The icon URL is built for the sprite's current size and assigned only when
					// it differs from the current one.
					if(image.URL != origin)
						image.URL = origin;

					// redirect to test code page
					dfEventBinding eventBinding = image.GetComponent<dfEventBinding>();
					if(eventBinding != null) {
						eventBinding.enabled = true;
						eventBinding.Unbind();
						eventBinding.DataTarget.Component = this;
						eventBinding.DataTarget.MemberName = "OpenTestCodePanel";
						eventBinding.Bind();
					}
				}

				if (!useItemPanelV2) {
					CData.BindData (application, ref _infoPanel);

					dfLabel description = _infoPanel.Find<dfLabel> ("Bind_description");
					Vector3 pos = description.Position;
					pos.x += 0.001f;
					description.Position = pos;
				}

				break;
			}
		}

		public void updateMenu()
		{
			if (! staticLeftMenu) {
				// The old items are destroyed before the rebuild; otherwise the new ones would be
				// added beside them.
				clearMenu(_MenuScrollPanel);
			}

			int rank = 0;
			foreach(string key in menu.Keys) {
				// Only keys listed in the current application's menu_items are shown, in the order
				// the dictionary yields them.
				if (! CApplication.CurrentApplication.menu_items.Contains(key))
					continue;
				
				if (menu[key] == null) {
					createMenuSpacer(ref rank);
				}
				// this is the infos item
				else if (menu[key].menuItemPanel != null)
				{
					// static
					if (staticLeftMenu) {
						infoPanel = MenuItemPanel;
					} 
					// non-static
					else {
						infoPanel = createMenuItem(menu[key].label, key, ref rank, menu[key].menuItemPanel);
					}
			        initInfoPanel(infoPanel);
				}
				else if(menu[key].onlyconnected && CUser.Instance.IsConnected || menu[key].onlynotconnected && !CUser.Instance.IsConnected || (!menu[key].onlyconnected && !menu[key].onlynotconnected))
				{
					createMenuItem(menu[key].label, key, ref rank);
				}
			}

			// mode buttons
			gpsButton = _LeftMenuPanel.Find<dfLabel>("SetGpsMode");
			gpsSprite = _LeftMenuPanel.Find<dfSprite>("InSitu");
			mapButton = _LeftMenuPanel.Find<dfLabel>("SetMapMode");
			mapSprite = _LeftMenuPanel.Find<dfSprite>("FromHome");

			togglePlayChannelButton = _LeftMenuPanel.Find<dfLabel>("TogglePlayChannel");
			
			updateModeButtonState();
		}

		public void  InitMenu()
		{
			_LeftMenuPanel.ZOrder = 60;
			if (useItemPanelV2) {
				menu["INFO"].menuItemPanel = MenuItemPanelV2;
			} else {
				menu["INFO"].menuItemPanel = MenuItemPanel;
			}
		}

		// Use this for initialization
		void Start () {
			// OpenLeftMenu compares this stored language, and the stored application identifier,
			// with IxnoTor's current ones, and rebuilds when either differs.
			currentLanguage [this.gameObject.name] = Language.fr;
			_LeftMenuPanel = this.gameObject.GetComponent<dfPanel>();
			_LeftMenuPanel.ZOrder = 60;
			InitMenu();

			_open = false;
			_tweening = false;
			_dragging = false;

			if(_LeftMenuPanel != null) {
				_MenuScrollPanel = _LeftMenuPanel.Find<dfScrollPanel>("MenuPanel");
				_BackGround = _LeftMenuPanel.Find<dfPanel>("BackGround");

				Vector3 menuPanelPosition = _LeftMenuPanel.RelativePosition;
				// Places the scroll panel one full width to the left, so it is hidden until the
				// Show tween plays.
				_MenuScrollPanel.RelativePosition = new Vector3(- _MenuScrollPanel.Width, menuPanelPosition.y, menuPanelPosition.z);

				_BackGround.Opacity = 0f;
				_BackGround.IsInteractive = false;
				_BackGround.IsVisible = false;

				// Tweens are found by TweenName; a missing "Show" or "Hide" leaves its field null,
				// and opening or closing then happens without animation.
				dfTweenComponentBase[] tweens = _MenuScrollPanel.GetComponents<dfTweenComponentBase>();
				foreach(dfTweenComponentBase tweenComponent in tweens) {
					if (tweenComponent.TweenName == "Show") {
						TweenShowMenu = tweenComponent;
					}
					else if (tweenComponent.TweenName == "Hide") {
						TweenHideMenu = tweenComponent;
					}
				}
				tweens = _BackGround.GetComponents<dfTweenComponentBase>();
				foreach(dfTweenComponentBase tweenComponent in tweens) {
					if (tweenComponent.TweenName == "Show") {
						TweenShowBackGround = tweenComponent;
					}
					else if (tweenComponent.TweenName == "Hide") {
						TweenHideBackGround = tweenComponent;
					}
				}

				EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(this.DispatchEvent);
			}
		}


		private dfPanel _infoPanel, infoPanel;


		private void setModeButtonState (bool manual)
		{
			// manual true highlights the from-home map button and dims the GPS one; false does the
			// opposite.
			if(manual) {
				gpsButton.BackgroundSprite = "bouton-left-off";
				gpsButton.Color = Color.white;

				gpsSprite.SpriteName = "pieton blanc 80x80";

				mapButton.BackgroundSprite = "bouton-right-on";
				mapButton.Color = Color.black;

				mapSprite.SpriteName = "ordinateur noir 80x80";
			}
			else {
				gpsButton.BackgroundSprite = "bouton-left-on";
				gpsButton.Color = Color.black;

				gpsSprite.SpriteName = "pieton noir 80x80";

				mapButton.BackgroundSprite = "bouton-right-off";
				mapButton.Color = Color.white;

				mapSprite.SpriteName = "ordinateur blanc 80x80";
			}
		}

		private void updateModeButtonState()
		{
			// state
			CLocation location = IxnoTor.Instance.GetComponent<CLocation>();
			// Without a CLocation only the texts change; the button highlight is left as it was.
			if(location != null)
				setModeButtonState(location.Manual);

			gpsButton.Text = CTextResources.Instance.getLabel(LabelID.BUTTON_INSITU);
			mapButton.Text = CTextResources.Instance.getLabel(LabelID.BUTTON_FROMHOME);

			if (togglePlayChannelButton != null)
			{
				if (IxnoTor.Instance.PlayListMode)
				{
					togglePlayChannelButton.BackgroundSprite = "bouton-on";
					togglePlayChannelButton.Color = Color.black;
				}
				else
				{
					togglePlayChannelButton.BackgroundSprite = "bouton-off";
					togglePlayChannelButton.Color = Color.white;
				}
			}

			updateOfflineCacheButtons();
		}

		private void setGPSMode (bool gpsMode)
		{
			CLocation location = IxnoTor.Instance.GetComponent<CLocation>();
			// Returns when the requested mode is already active. Example: gpsMode false while
			// location.Manual is true changes nothing. This guard is what makes ToggleGPS below
			// switch in the right direction.
			if((gpsMode && !location.Manual) || (!gpsMode && location.Manual))
				return;

			if(gpsMode) {
				setModeButtonState(false);
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.StopPlayList, "CLayoutFooter"));				
			}
			else {
				setModeButtonState(true);
				// Leaving GPS mode moves the location to the current channel's longitude and
				// latitude.
				IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude, CChannel.Instance.CurrentChannel.latitude);
			}

			CloseLeftMenu();
			location.ToggleGPS();
		}

		private void togglePlayChannel()
		{
			if (togglePlayChannelButton != null)
			{
				if(IxnoTor.Instance.PlayListMode)
				{
					EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.StopPlayList, "CLayoutFooter"));		
					
					togglePlayChannelButton.BackgroundSprite = "bouton-off";
					togglePlayChannelButton.Color = Color.white;
				}
				else
				{
					EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.StartPlayList, "CLayoutFooter"));		
					
					togglePlayChannelButton.BackgroundSprite = "bouton-on";
					togglePlayChannelButton.Color = Color.black;
				}
			}

			// Playlist toggling also forces map mode. If a hide tween exists, setGPSMode has
			// already started closing the menu, so the next CloseLeftMenu returns at once on
			// _tweening.
			setGPSMode(false);
			CloseLeftMenu();
		}


		private void updateOfflineCacheButtons()
		{
			dfPanel cachecontrol = _LeftMenuPanel.Find<dfPanel>("cachecontrol");
			
			// go hiden after at the bottom of the left zone
			if(cachecontrol != null)
			{
			    // The panel is brought to the front even when it is then disabled.
			    cachecontrol.BringToFront();
			    cachecontrol.enabled = viewCacheButtons;
				if (!viewCacheButtons)
					return;
            }
			else return;

			dfLabel offlineButton = _LeftMenuPanel.Find<dfLabel>("ToggleOfflineMode");
			dfLabel cacheButton = _LeftMenuPanel.Find<dfLabel>("ToggleCacheMode");

			// offline mode
			if (offlineButton != null)
			{
				if(WebController.Instance.OfflineMode)
				{
					offlineButton.BackgroundSprite = "bouton-on";
					offlineButton.Color = Color.black;
				}
				else
				{
					offlineButton.BackgroundSprite = "bouton-off";
					offlineButton.Color = Color.white;
				}
			}

			// create cache
			if (cacheButton != null)
			{
				if(WebController.Instance.CreateCacheMode)
				{
					cacheButton.BackgroundSprite = "bouton-on";
					cacheButton.Color = Color.black;
				}
				else
				{
					cacheButton.BackgroundSprite = "bouton-off";
					cacheButton.Color = Color.white;
				}
			}
		}
		private void ToggleOfflineMode()
		{
			// Each toggle refreshes the button colours right away.
			WebController.Instance.OfflineMode = !WebController.Instance.OfflineMode;
			updateOfflineCacheButtons();
		}

		private void ToggleCreateCacheMode()
		{
			WebController.Instance.CreateCacheMode = !WebController.Instance.CreateCacheMode;
			updateOfflineCacheButtons();
		}

		/// <summary>
		/// Dispatchs the event.
		/// </summary>
		/// <param name="e">E.</param>
		public void DispatchEvent(EVENTS.GameEvent e)
		{
			// Only events whose target is this class's name, "CGuiLeftMenu", are handled.
			if(e.target != this.GetType().Name)
				return;

			switch(e.gameEvent)	{
			case EVENTS.GameEventType.Open:
				OpenLeftMenu();
				break;
			case EVENTS.GameEventType.Close:
				CloseLeftMenu();
				break;
			case EVENTS.GameEventType.SetGPSMode:
				setGPSMode(true);
				break;
			case EVENTS.GameEventType.SetMapMode:
				setGPSMode(false);
				break;
			case EVENTS.GameEventType.TogglePlayChannel:
				togglePlayChannel();
				break;
			case EVENTS.GameEventType.ToggleOfflineMode:
				ToggleOfflineMode();
				break;
			case EVENTS.GameEventType.ToggleCreateCacheMode:
				ToggleCreateCacheMode();
				break;
			}
		}

		public void OpenLeftMenu()
		{
			if(_tweening)
				return;
			
			// ZOrder is set again on every open, so the menu is drawn above other panels.
			_LeftMenuPanel.ZOrder = 60;

			if (IxnoTor.Instance.application_doi != currentApplicationDoi || IxnoTor.Instance.currentLanguage != currentLanguage[gameObject.name] ) {
				currentApplicationDoi = IxnoTor.Instance.application_doi;
				currentLanguage[gameObject.name] = IxnoTor.Instance.currentLanguage;
				updateMenu();
			}
			
		    updateModeButtonState();

			if(TweenShowMenu != null) {
				_tweening = true;
				// The background is made visible before the tween plays; endTweening hides it
				// again only after a close.
				_BackGround.IsVisible = true;
				TweenShowMenu.Play();
				// endTweening is called by name after the tween's Length in seconds.
				Invoke("endTweening", TweenShowMenu.Length);
				if(TweenShowBackGround != null) {
					TweenShowBackGround.Play();
				}
				_BackGround.IsInteractive = true;
			}
			// _open is set even without a Show tween, so ToggleLeftMenu still alternates
			// correctly.
			_open= true;
			startGesture();
		}
		public void CloseLeftMenu()
		{
			if(_tweening)
				return;
			
			// Closing an already closed menu does nothing, so SelectItem and setGPSMode can call
			// it freely.
			if(_open) {
				if(TweenHideMenu != null) {
					_tweening = true;
					TweenHideMenu.Play();
					Invoke("endTweening", TweenHideMenu.Length);
					if(TweenHideBackGround != null) {
						TweenHideBackGround.Play();
					}
					_BackGround.IsInteractive = false;
				}
				_open = false;
				stopGesture();
			}
		}
	
		public void ToggleLeftMenu()
		{
			if(_open) {
				CloseLeftMenu();
			}
			else {
				OpenLeftMenu();
			}
		}

		void endTweening()
		{
			_tweening = false;
			if(! _open)
			{
				_BackGround.IsVisible = false;
			}
		}


		/// <summary>
		/// Non-null only while the swipe coroutine started in startGesture is running.
		/// </summary>
		CTouchGesture touch;
		private float startPositionX;
		private float deltaX;
		private bool _dragging = false;


		private void leftSwipe()
		{
			CloseLeftMenu();
		}


		void startGesture()
		{
			_dragging = false;
			if (touch == null) {
				touch = new CTouchGesture (GestureSetting);
				StartCoroutine (touch.CheckHorizontalSwipes (
						() => {
							leftSwipe();
						},	
						() => {
						}, 
						(float dist)=> { // drag and release
							// Drags of 20 or less are ignored. Example: dist -15 leaves the panel
							// alone, while -60 moves it to x = -60.
							if(System.Math.Abs(dist) > 20f) {
								_dragging = true;
								_MenuScrollPanel.RelativePosition = new Vector3(dist, _MenuScrollPanel.RelativePosition.y);
							}
						},			
						(float dist) => { 
							// A release ends the slide only if the drag moved the panel.
							if (_dragging) {
								endSlide();
							}
						}
						)
				);
			}
		}
		void stopGesture()
		{
			if (touch != null) {
				// StopAllCoroutines stops every coroutine on this component, not only the gesture
				// one.
				StopAllCoroutines ();
				touch = null;
			}
		}
		/// <summary>
		/// A single settings object is shared by every instance and passed to each new
		/// CTouchGesture.
		/// </summary>
		static CTouchGesture.GestureSettings GestureSetting = new CTouchGesture.GestureSettings ();

		private void endSlide()
		{
			if(_tweening)
				return;

			_dragging = false;
			
			// Example: with a width of 300 the threshold is -75, so a release at -100 closes the
			// menu, while one at -50 replays Show to slide it back in.
			if (_MenuScrollPanel.RelativePosition.x < -_MenuScrollPanel.Width/4f) {
				CloseLeftMenu ();
			} else {
				TweenShowMenu.Play ();
			}
		}
	}
}
