/*
 * Lists channels in a scrollable dialog, lets the user make one the current channel, and opens an
 * edit panel to create or update channels. OpenChannelSelectorPanel clears the list, requests
 * channels asynchronously and fills it in bindListChannel. A tapped row is either handed to a
 * caller-supplied delegate or made current, saved in PlayerPrefs and used to recentre the map.
 * channelSelectDelegate also acts as a mode switch: when it is null, the public/private rows and
 * the owner edit buttons appear. SetCurrentChanel, GoToHighlightChannel and the GPS callback chain
 * fall back to the public or highlight channel when a request returns nothing, and EndInit must
 * run before a new channel is edited because that step reads the map centre.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace IXNOTOR
{
public class CGuiChannelSelector : CGuiDialog {

	/// <summary>
	/// Reads CChannel.Instance on every access instead of keeping a reference of its own.
	/// </summary>
	private CChannel channel { get { return CChannel.Instance; } }

	/// <summary>
	/// Null until EndInit runs; read only when the edit panel opens in create mode.
	/// </summary>
	private UnitySlippyMap.Map map;

	private dfPanel mainPanel;
	private dfScrollPanel channelScrollPanel;
	
	/// <summary>
	/// Instantiated once per list row; the copy must contain ChannelLabel, ChannelCheckbox and
	/// ShowInfoArea children, and may contain EditButton.
	/// </summary>
	public dfControl ChannelListElementPrefab;
	public GameObject goEditChannelPanel;

	/// <summary>
	/// Null selects the standalone mode: public/private rows and edit buttons are shown, and a tap
	/// makes the channel current. Non-null selects picker mode, where a tap only passes the row's
	/// data to this delegate.
	/// </summary>
	private ChannelSelectDelegate channelSelectDelegate;
	private ChannelCloseDelegate channelCloseDelegate;
	private dfScrollPanel parentScrollPanel;

	/// <summary>
	/// Text of the IMGUI text area drawn in OnGUI. It is seeded when the edit panel opens and
	/// copied into the bound textbox every frame.
	/// </summary>
	private string tempEditedChannelDescription;
	/// <summary>
	/// Data component of the row being edited; null means the edit panel is in create mode.
	/// </summary>
	private CDataMonoChannel editedChannel;
	/// <summary>
	/// Scroll offset to restore after the list is rebuilt; Vector2.zero means there is nothing to
	/// restore.
	/// </summary>
	private Vector2 lastScrollPanelPosition = Vector2.zero;
	private string lastDisplayedChannelDoi;
	/// <summary>
	/// Row currently highlighted by ShowChannelInfo, or the row of the current channel after
	/// binding.
	/// </summary>
	private dfPanel lastDisplayedChannelControl;

	//GUI*********************
	private void InitLocalization() {
		//Language
		currentLanguage[goPanel.name] = Language.fr;
		
		//Buttons
		ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
		// Keys are the names of child controls of goPanel, and values are the labels to show on
		// them.
		ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
		
		//Labels
		ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
		ListDfLabels[goPanel.name]["Title"] = LabelID.CHANNELSTITLE;
		ListDfLabels[goPanel.name]["DescriptionTitle"] = LabelID.DESCRIPTION;
		ListDfLabels[goPanel.name]["NoChannelLabel"] = LabelID.NOCHANNEL;
	}

	public override void Init() {
		InitLocalization();

		// The edit panel starts hidden and is shown only through OpenEditChannelPanel.
		goEditChannelPanel.SetActive(false);
		
		//We update the panel size and position when the orientation change
		CGuiCameraHelper.Instance.OnOrientationChanged += delegate {
			// Subscribed once per Init call, so the edit panel is laid out again on every
			// orientation change, even while it is hidden.
			computeSizeAndPosition(goEditChannelPanel);
		};

		mainPanel = goPanel.GetComponent<dfPanel>();
		channelScrollPanel = mainPanel.Find<dfScrollPanel>("ChannelScrollPanel");

		// Requires CurrentChannel to be non-null at Init time.
		lastDisplayedChannelDoi = CChannel.Instance.CurrentChannel.doi;
	}
	
	//I have to call map when start() is called; this avoid bug and a lots of "if(map==null)" conditions
	public void EndInit() {
		// Runs after Init so that map holds the live singleton for OpenEditChannelPanel.
		map = UnitySlippyMap.Map.Instance;
	}

	public void SetCurrentChanel(string channelDoi) {
		// The doi is written into the existing current channel object, so for a server channel the
		// current channel keeps its old other fields until SetCurrentChannelDelegate replaces it.
		CChannel.Instance.CurrentChannel.doi = channelDoi;
		
		switch (channelDoi) {
			
			case CChannel.PUBLIC:
				CChannel.Instance.SetCurrentChannelToPublic();
				return;
				
			case CChannel.PRIVATE:
				CChannel.Instance.SetCurrentChannelToPrivate();
				return;
		}
		
		// For any other doi the channel is fetched asynchronously and applied in
		// SetCurrentChannelDelegate.
		channel.getChannel(channelDoi, SetCurrentChannelDelegate);
	}

	private void SetCurrentChannelDelegate(List<CDataChannel> channels) {
		if (!CError.Instance.IsError("getChannel")) {
			// The loop breaks after its first pass, so only channels[0] becomes current.
			if (channels.Count > 0) {
				foreach (CDataChannel objChannel in channels) {
					CChannel.Instance.CurrentChannel = objChannel;
					break;
				}
			} else {
				//Request success but we don't have channel with this doi -> Set to public
				CChannel.Instance.SetCurrentChannelToPublic();
			}
			
			// An exception from context initialisation is swallowed; in that case
			// lastDisplayedChannelDoi is not updated.
			try {
				CChannel.Instance.InitCurrentChannelContext();
				
				//Update 
				lastDisplayedChannelDoi = CChannel.Instance.CurrentChannel.doi;
			} catch (Exception) { }
		} else {
			// A failed request leaves the current channel with only its doi changed.
			guiError.OpenErrorPanel("getChannel");
		}
	}

	public void GoToHighlightChannel() {
		channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
	}

	/// <summary>
	/// A false status does nothing. A latitude or longitude of exactly 0 counts as no fix, so a
	/// reading of 0 falls back to the highlight channel.
	/// </summary>
	private void StartGpsDelegate(bool status) {
		if (status) {
			LocationInfo locationInfo = Input.location.lastData;
			float latitude = locationInfo.latitude;
			float longitude = locationInfo.longitude; 
			if (latitude != 0 && longitude != 0) {
				CChannel.Instance.listLocalChannel(latitude, longitude, 500, GoToLocalChannelDelegate);
			} else {
				channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
			}
		}
	}

	private void GoToLocalChannelDelegate(List<CDataChannel> channels) {
		// An error or an empty result falls back to the highlight channel instead of showing an
		// error.
		if (!CError.Instance.IsError("listChannel") && channels.Count > 0) {
			foreach (CDataChannel objChannel in channels) {
				CChannel.Instance.CurrentChannel = objChannel;

				//Update 
				lastDisplayedChannelDoi = objChannel.doi;

				break;
			}

			// SelectChannelMode stays true while markers are freed and the new channel context is
			// built, and is cleared before the markers are marked dirty.
			CGui.ixnoTor.SelectChannelMode = true;
			CGuiGeoSound CGuiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			CGuiGeoSound.FreeMarkers();
			CChannel.Instance.InitCurrentChannelContext();
			// A latitude of 0 counts as a channel without a position, so GPS is toggled only for
			// channels that have a position.
			if (CChannel.Instance.CurrentChannel.latitude != 0) {
				CGui.loc.ToggleGPS();
			}
			CGui.ixnoTor.SelectChannelMode = false;
			CGuiGeoSound.MarkerDirty = true;
		} else {
			channel.getApplicationHighlightChannel(GoToHighlightChannelDelegate);
		}
	}

	private void GoToHighlightChannelDelegate(List<CDataChannel> channels) {
		if (!CError.Instance.IsError("getApplicationHighlightChannel")) {
			// A successful but empty result does nothing: no error is shown and the current
			// channel is unchanged.
			if (channels.Count > 0) {
				foreach (CDataChannel objChannel in channels) {
					CChannel.Instance.CurrentChannel = objChannel;

					//Update 
					lastDisplayedChannelDoi = objChannel.doi;

					break;
				}
				CGui.ixnoTor.SelectChannelMode = true;
				CGuiGeoSound CGuiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
				CGuiGeoSound.FreeMarkers();
				
				// Set before InitCurrentChannelContext so that markers created there see the
				// channel's synchro flag.
				UnitySlippyMap.Marker.WaitSynchro = CChannel.Instance.isSynchro;
			
				CChannel.Instance.InitCurrentChannelContext();
				if (CChannel.Instance.CurrentChannel.latitude != 0) {
					// JumpToPosition takes longitude first and latitude second.
					IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude, CChannel.Instance.CurrentChannel.latitude);
				}
				CGuiGeoSound.MarkerDirty = true;
				CGui.ixnoTor.SelectChannelMode = false;
			}
		} else {
			guiError.OpenErrorPanel("getApplicationHighlightChannel");
		}
	}
	
	#region Events openpanel
	public override void DispatchEvent(EVENTS.GameEvent e) {
		// Every dialog receives the event; only those whose target string equals this class name
		// act on it.
		if (e.target != GetType().Name)
			return;
		
		switch (e.gameEvent) {
			case EVENTS.GameEventType.SelectChannel:
				SelectChannel(e.control);
				break;
			case EVENTS.GameEventType.SelectGeoSoundFromMap:
				// These event types are accepted but deliberately do nothing in this dialog.
				break;
			case EVENTS.GameEventType.NextPage:
				break;
			case EVENTS.GameEventType.PreviousPage:
				break;
			case EVENTS.GameEventType.TogglePublished:
				break;
				
			case EVENTS.GameEventType.CreateChannel:
				CreateChannel();
				break;
			case EVENTS.GameEventType.UpdateChannel:
				UpdateChannel();
				break;

			case EVENTS.GameEventType.OpenEditChannel:
				OpenEditChannelPanel(e.control);
				break;
			case EVENTS.GameEventType.CloseEditChannel:
				CloseEditChannelPanel();
				break;
				
			case EVENTS.GameEventType.BrowseMicrophone:
				break;
			case EVENTS.GameEventType.ShowChannelInfo:
				ShowChannelInfo(e.control);
				break;
			case EVENTS.GameEventType.AcceptSharedGeoSound:
				break;
			case EVENTS.GameEventType.Open:
				
				OpenChannelSelectorPanel();
				break;
				
			case EVENTS.GameEventType.Close:
				
				CloseChannelSelectorPanel();
				break;
			default:
				break;
		}
	}

	#endregion

	/// <summary>
	/// Builds a row for the PUBLIC and PRIVATE pseudo-channels from label text instead of server
	/// data, with timeline false. Such rows never get an edit button.
	/// </summary>
	private void createChannelEntry(string doi, string title, string description, ref dfScrollPanel scrollPanel, dfControl prefab, int rank) {
		dfPanel listElement = UnityEngine.Object.Instantiate(prefab) as dfPanel;

		CDataChannel objChannel = new CDataChannel();
		objChannel.doi = doi;
		objChannel.title = title;
		objChannel.description = description;
		objChannel.timeline = false;
		listElement.gameObject.AddComponent<CDataMonoChannel>().Init<CDataChannel, CDataMonoChannel>(objChannel);

		scrollPanel.AddControl(listElement);
		
		dfSlicedSprite editButton = listElement.Find<dfSlicedSprite>("EditButton");
		if (editButton != null)
			editButton.enabled = false;
		
		listElement.ZOrder = rank;
		listElement.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
		listElement.Find<dfLabel>("ChannelLabel").Text = objChannel.title;
		
		dfCheckbox channelCheckbox = listElement.Find<dfCheckbox>("ChannelCheckbox");
		// ignoreEvents brackets the code-driven IsChecked assignment and is turned off again at
		// the end of the method.
		channelCheckbox.GetComponent<CButton>().ignoreEvents = true;
		// The row of the current channel also fills the description label and becomes
		// lastDisplayedChannelControl.
		if (CChannel.Instance.CurrentChannel.doi == doi) {
			channelCheckbox.IsChecked = true;
			//Set description 
			mainPanel.Find<dfLabel>("Description").Text = description;
			
			//Remember for selecting another channel
			lastDisplayedChannelControl = listElement;
			
		} else {
			channelCheckbox.IsChecked = false;
		}
		channelCheckbox.GetComponent<CButton>().ignoreEvents = false;
	}

	private void bindChannels(ref List<CDataChannel> channels, ref dfScrollPanel scrollPanel, dfControl prefab) {
		if (scrollPanel != null) {
			//Select Channel Panel
			if (channelSelectDelegate == null) {
				// Ranks 1 and 2 are kept for the public and private rows, and the loop starts at
				// 3, so server channels always sort after them. When the user is not connected,
				// rank 2 is left unused.
				createChannelEntry(CChannel.PUBLIC, CLabel.getLabel(LabelID.PublicChannel), CLabel.getLabel(LabelID.PublicChannelInfo), ref scrollPanel, prefab, 1);

				if (CUser.Instance.IsConnected) {
					createChannelEntry(CChannel.PRIVATE, CLabel.getLabel(LabelID.PrivateChannel), CLabel.getLabel(LabelID.PrivateChannelInfo), ref scrollPanel, prefab, 2);
				}
			}
			
			int rank = 3;
			foreach (CDataChannel objChannel in channels) {
				dfPanel listElement = UnityEngine.Object.Instantiate(prefab) as dfPanel;
				listElement.gameObject.AddComponent<CDataMonoChannel>().Init<CDataChannel, CDataMonoChannel>(objChannel);
				scrollPanel.AddControl(listElement);
				
				listElement.ZOrder = rank++;
				listElement.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
				listElement.Find<dfLabel>("ChannelLabel").Text = objChannel.title;
				dfSlicedSprite editButton = listElement.Find<dfSlicedSprite>("EditButton");
				//Different function by call : channelSelectPanel or not
				if (channelSelectDelegate == null) {
					//Channel is manageable if you are the owner
					if (editButton != null) {
						// The edit button is enabled only for a connected user who owns the
						// channel.
						if (!CUser.Instance.IsConnected || !CUserRights.IsOwner(objChannel)) {
							editButton.enabled = false;
						} else {
							editButton.enabled = true;
						}
					}
				} else {
					// In picker mode no row can be edited.
					editButton.enabled = false;
				}
				
				dfCheckbox channelCheckbox = listElement.Find<dfCheckbox>("ChannelCheckbox");
				channelCheckbox.GetComponent<CButton>().ignoreEvents = true;
				if (CChannel.Instance.CurrentChannel.doi == objChannel.doi) {
					channelCheckbox.IsChecked = true;
					//Set description 
					mainPanel.Find<dfLabel>("Description").Text = objChannel.description;
					
					//Remember for selecting another channel
					lastDisplayedChannelControl = listElement;
					
				} else {
					channelCheckbox.IsChecked = false;
				}
				channelCheckbox.GetComponent<CButton>().ignoreEvents = false;
			}
			// Reset runs after all rows are added; a saved scroll offset is then applied once and
			// cleared, so later rebinds start at the top.
			scrollPanel.Reset();
			if (lastScrollPanelPosition != Vector2.zero) {
				channelScrollPanel.ScrollPosition = lastScrollPanelPosition;
				lastScrollPanelPosition = Vector2.zero;
			}
		}
	}

	private void bindListChannel(List<CDataChannel> channels) {
		// When the request failed, the error is displayed and no rows are added.
		if (!guiError.CheckAndDisplayError("listChannel")) {
			bindChannels(ref channels, ref channelScrollPanel, ChannelListElementPrefab);
		}
	}

	#region channel description textarea
	//Displaying stuff
	void OnGUI() {
		// While the edit panel is active, an IMGUI text area is drawn over the description
		// textbox's screen rect. Its text is copied back into the textbox every frame so that
		// BindEditData in UpdateChannel/CreateChannel reads the typed description.
		if (goEditChannelPanel.activeInHierarchy) {
			dfPanel p = goEditChannelPanel.GetComponent<dfPanel>();
			// The bound textbox is looked up by name on every OnGUI call, so exactly one object
			// with this name must exist.
			Transform bind = GameObject.Find("BindEdit_description").transform;
			GUI.SetNextControlName("InformationTextArea");
			
			tempEditedChannelDescription = GUI.TextArea(bind.GetComponent<dfTextbox>().GetScreenRect(), tempEditedChannelDescription);
			bind.GetComponent<dfTextbox>().Text = tempEditedChannelDescription;
			// When the IMGUI area has focus, the title textbox is unfocused so the two fields do
			// not both take keyboard input.
			if (GUI.GetNameOfFocusedControl() == "InformationTextArea") {
				p.Find<dfTextbox>("BindEdit_title").Unfocus();
			}
		}
	}
	#endregion

	#region Edit channel
	
	//EDIT A CHANNEL
	private void UpdateChannel() {

		dfPanel editChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();
		CDataChannel objChannel = new CDataChannel();
		// BindEditData copies the panel's controls into the new object; doi and published are not
		// bound by it and are set below.
		CData.BindEditData<CDataChannel>(ref editChannelPanel, objChannel);
		
		//add something CDataChannel have but not the UICONTROL
		objChannel.doi = editedChannel.doi;
		dfCheckbox checkbox = editChannelPanel.Find<dfCheckbox>("PublishedCheckbox");
		objChannel.published = checkbox.IsChecked;

		channel.updateChannel(objChannel, updateChannelDelegate);
	}
	
	private void updateChannelDelegate(Dictionary<string, object> j) {
		if (!guiError.CheckAndDisplayError("updateChannel")) {
			//Current panel "channelScrollPanel"
			//Keep the scroll position
			lastScrollPanelPosition = channelScrollPanel.ScrollPosition;
			clearScrollPanel(channelScrollPanel);
			channel.listChannel(bindListChannel);
			
			// The edit panel closes only on success; after an error it stays open with the entered
			// values.
			ClosePanel(goEditChannelPanel);
		}
	}
	
	//CREATE CHANNEL
	private void CreateChannel() {
		dfPanel editChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();
		CDataChannel objChannel = new CDataChannel();
		CData.BindEditData<CDataChannel>(ref editChannelPanel, objChannel);

		//add something CDataCcahnnel have but not the UICONTROL
		dfCheckbox checkbox = editChannelPanel.Find<dfCheckbox>("PublishedCheckbox");
		objChannel.published = checkbox.IsChecked;

		channel.createChannel(objChannel, createChannelDelegate);

	}

	private void createChannelDelegate(Dictionary<string, object> j) {
		if (!guiError.CheckAndDisplayError("createChannel")) {
			//Current panel "channelScrollPanel"
			//Don't keep the scroll position
			lastScrollPanelPosition = Vector2.zero;
			clearScrollPanel(channelScrollPanel);
			channel.listChannel(bindListChannel);
			
			ClosePanel(goEditChannelPanel);
		}
	}
	#endregion
	
	private void OpenEditChannelPanel(dfControl control) {
		// The row data sits on the parent of the tapped control. A tap without it, for example
		// from the Add button, leaves editedChannel null and opens the panel in create mode.
		editedChannel = control.Parent.GetComponent<CDataMonoChannel>();		

		dfPanel editChannelPanel = goEditChannelPanel.GetComponent<dfPanel>();
		
		// The fields are filled only when OpenPanel reports that the panel opened.
		if (OpenPanel(goEditChannelPanel)) {
			dfCheckbox checkbox = editChannelPanel.Find<dfCheckbox>("PublishedCheckbox");

			if (editedChannel != null) {
				tempEditedChannelDescription = editedChannel.description;
				CDataMono.BindEditData<CDataMonoChannel>(editedChannel, ref editChannelPanel);

				checkbox.IsChecked = editedChannel.published;
				editChannelPanel.Find<dfButton>("CreateButton").enabled = false;
				editChannelPanel.Find<dfButton>("UpdateButton").enabled = true;
			} else {
				tempEditedChannelDescription = string.Empty;
				
				CDataChannel objChannel = new CDataChannel();
				// Index 1 of CenterWGS84 is read as latitude and index 0 as longitude, each
				// rounded to 7 decimals, e.g. 2.35221234 becomes 2.3522123.
				objChannel.latitude = System.Math.Round(map.CenterWGS84[1], 7);
				objChannel.longitude = System.Math.Round(map.CenterWGS84[0], 7);
				CData.BindEditData<CDataChannel>(objChannel, ref editChannelPanel);

				checkbox.IsChecked = false;
				
				editChannelPanel.Find<dfButton>("CreateButton").enabled = true;
				editChannelPanel.Find<dfButton>("UpdateButton").enabled = false;
			}
		}
	}
	public void CloseEditChannelPanel() {
		ClosePanel(goEditChannelPanel);
	}
	
	private void SelectChannel(dfControl control) {
		// Taps on controls whose parent has no CDataMonoChannel are ignored.
		CDataMonoChannel monoBounceObject = control.Parent.GetComponent<CDataMonoChannel>();
		
		if (monoBounceObject != null) {
			if (channelSelectDelegate != null) {
				// In picker mode the caller receives the row, and the panel is not closed here.
				channelSelectDelegate(monoBounceObject);
			} else {
					// The row component is copied into a new CDataChannel, which replaces the
					// current channel.
					channel.CurrentChannel = new CDataChannel().Init<CDataMonoChannel, CDataChannel>(monoBounceObject);
					
					//LAST USED CHANNEL MANAGEMENT
					PlayerPrefs.SetString("Channel", channel.CurrentChannel.doi);
					PlayerPrefs.Save();					
					
					CGui.ixnoTor.SelectChannelMode = true;
					CGuiGeoSound CGuiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
					CGuiGeoSound.FreeMarkers();
					IxnoTor.Instance.GetComponent<CLocation>().MoveUserManually();
					// A channel with a latitude of 0 gets no jump, so the map stays where
					// MoveUserManually left it.
					if (CChannel.Instance.CurrentChannel.latitude != 0) {
						IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude, CChannel.Instance.CurrentChannel.latitude);
					}
					CGuiGeoSound.MarkerDirty = true;
					CGui.ixnoTor.SelectChannelMode = false;

				CloseChannelSelectorPanel();
			}
		}
	}

	private void ShowChannelInfo(dfControl control) {
		CDataMonoChannel monoBounceObject = control.Parent.GetComponent<CDataMonoChannel>();
		if (monoBounceObject != null) {
			// The row shown before gets back the colour of the tapped area.
			if (lastDisplayedChannelControl != null)
				lastDisplayedChannelControl.Find<dfButton>("ShowInfoArea").Color = control.Color;
			lastDisplayedChannelControl = control.Parent.GetComponent<dfPanel>();
			dfButton infoArea = lastDisplayedChannelControl.Find<dfButton>("ShowInfoArea");
			// Highlight is white at alpha 39 out of 255.
			infoArea.Color = new Color32(255, 255, 255, 39);

			mainPanel.Find<dfLabel>("Description").Text = monoBounceObject.description;
		}
	}


	#region method to open-close channel select panel
	public void OpenChannelSelectorPanel() {
		// The no-argument overload opens the standalone mode with no delegates.
		OpenChannelSelectorPanel(null, null, null);
	}
	
	public void OpenChannelSelectorPanel(dfScrollPanel scrollPanel, ChannelSelectDelegate selectDelegate, ChannelCloseDelegate closeDelegate) {
			parentScrollPanel = scrollPanel;
		//need this to determine if we open channelSelectPanel or channelPanel (if null => channelSelectPanel)
		channelSelectDelegate = selectDelegate;
		//delegate to call function when channel panel close
		channelCloseDelegate = closeDelegate;
		
		
		// Cleared before listing so rows from a previous opening are not kept alongside the new
		// ones; a clean-up still pending from a close within the last second is dropped.
		CancelInvoke("doPanelCleanUp");
		doPanelCleanUp();
		
		// Rows appear asynchronously when bindListChannel runs, after the panel has already
		// opened.
		channel.listChannel(bindListChannel);
		
		OpenPanel();
		
		dfButton addButton = mainPanel.Find<dfButton>("AddButton");
		if (channelSelectDelegate == null) {
			// Only pro users see an enabled Add button, and only in standalone mode.
			addButton.enabled = CUser.Instance.isUserPro;
		} else {
			addButton.enabled = false;
		}
	}
	public void CloseChannelSelectorPanel() {
		
		if (channelCloseDelegate != null) {
			// The close delegate runs before the cleanup is scheduled and before the panel closes.
			channelCloseDelegate();
		}
		
		// Cleanup waits one second, presumably so the list stays visible while the panel closes;
		// reopening before then cancels it.
		Invoke("doPanelCleanUp", 1);

		ClosePanel(null);		
	}
	#endregion
	
	private void doPanelCleanUp() {
		// Clears both the list rows and the description label.
		CGuiDialog.clearScrollPanel(channelScrollPanel);
		//clean description
		mainPanel.Find<dfLabel>("Description").Text = string.Empty;
	}
}
}
