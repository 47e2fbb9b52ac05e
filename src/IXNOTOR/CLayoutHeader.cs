/*
 * Controls the header bar and its drop-down channel list. Start places the header and hides the
 * list. The list is opened and closed through ToggleChannelListPanel or through GameEvents aimed
 * at "CLayoutHeader". Opening closes the footer, raises IxnoTor.MapInputLevel, rebuilds the list
 * from CChannel's callback and plays the "Show" tween. Closing lowers the level and plays "Hide".
 * The static open flag and the _tweening guard make sure only one transition runs at a time.
 * Picking an item stops the footer playlist, makes that channel current and closes the list, while
 * Update keeps the header label showing the current channel title.
 */
using EVENTS;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace IXNOTOR
{
	public class CLayoutHeader : CGuiLayout
	{
		/* Public Interface */

		public dfLabel guiDisplayChannel;
		public dfPanel ChannelListPanel;
		/// <summary>
		/// When true, items are built from ChannelListElementPrefabV2 and also fill the location,
		/// duration and background-icon parts.
		/// </summary>
		private bool useItemV2;
		public dfPanel ChannelListElementPrefab;
		public dfPanel ChannelListElementPrefabV2;
		public dfControl ApplicationInfoLogoTitlePrefab;
		public dfControl ApplicationInfoDescriptionPrefab;

		/* Internal members */
		private static bool channelListPanelDisplayed = false;
		/// <summary>
		/// Static, so every instance and outside code read one shared open/closed state.
		/// </summary>
		public static bool ChannelListPanelDisplayed {
			get { return channelListPanelDisplayed; }
		}
		/// <summary>
		/// Set while a show or hide tween runs, so open and close requests are ignored until
		/// endTweening or playTweening clears it.
		/// </summary>
		private bool _tweening = false;
		private dfSlicedSprite mainPanel;
		
		/* API */

		/**
		 * @brief Start
		 */
		private void Start()
		{
			CEvents.instance.AddListener<GameEvent>(DispatchEvent);
			this.mainPanel = this.gameObject.GetComponent<dfSlicedSprite>();
			this.mainPanel.ZOrder = 59;
			this.mainPanel.RelativePosition = new Vector2(8, 8);
			this.mainPanel.Width -= 16;
			this.mainPanel.Height = 48;
			// The list stays inactive until openChannelListPanel turns it on.
			this.ChannelListPanel.gameObject.SetActive(false);
		}
		private void populateChannelList()
		{
			dfScrollPanel scrollPanel = this.ChannelListPanel.Find<dfScrollPanel>("ChannelScrollPanel");
			CGuiDialog.clearScrollPanel(scrollPanel);
			// Items are not built here: populateChannelListDelegate receives the list as a
			// callback and builds them.
			CChannel.Instance.listChannel(this.populateChannelListDelegate);
		}
		private void populateChannelListDelegate(List<CDataChannel> channels)
		{
			dfScrollPanel scrollPanel = this.ChannelListPanel.Find<dfScrollPanel>("ChannelScrollPanel");
			// A list that arrives after the panel was closed or deactivated is dropped, so nothing
			// is added to a hidden panel.
			if (scrollPanel == null || !scrollPanel.isActiveAndEnabled)
				return;
			// Items are built only when CheckAndDisplayError returns false for "listChannel".
			if (!IxnoTor.Instance.GetComponent<CGuiError>().CheckAndDisplayError("listChannel")) {

				/* Insert applciation sub informationi at top */
				dfPanel item;
				// Counts up across the optional application header and every channel item, so
				// items keep insertion order with the header at 0.
				int ZOrder = 0;
				// Layout is suspended while items are added and resumed once at the end of this
				// branch.
				scrollPanel.SuspendLayout();
				if (IxnoTor.Instance.layoutHeaderExtraInfo) {
					item = (GameObject.Instantiate(ApplicationInfoLogoTitlePrefab) as dfPanel);
					scrollPanel.AddControl(item); item.ZOrder = ZOrder++;
					// Each item spans the scroll panel's inner width, for example 300 wide with 10
					// px padding on each side gives 280.
					item.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
					dfLabel app_title = item.Find<dfLabel>("Bind_title");
					app_title.Text = CApplication.CurrentApplication.title;
					dfLabel app_subtitle = item.Find<dfLabel>("Bind_subtitle");
					app_subtitle.Text = CApplication.CurrentApplication.subtitle;
					dfLabel app_description = item.Find<dfLabel>("Bind_description");
					app_description.Text = CApplication.CurrentApplication.description;
					dfWebSprite app_picture = item.Find<dfWebSprite>("IconMenu");
					if (app_picture != null) {
						app_picture.enabled = true;
						string appPicAddrUrl = WebController.GetApplicationIconMenuURL(CApplication.CurrentApplication.doi, (int)(app_picture.Width), (int)(app_picture.Height));
						// The URL is assigned only when it differs from the current one.
						if (app_picture.URL != appPicAddrUrl)
							app_picture.URL = appPicAddrUrl;
					}
					// Height is 40 px of spacing plus title and subtitle plus the taller of
					// picture (none counts 0) and description; for example 20 + 16 + max(64, 50) + 40 = 140.
					item.Height = (40.0f + app_title.Height + app_subtitle.Height + Math.Max(app_picture != null ? app_picture.Height : 0, app_description.Height));
				}

				foreach (CDataChannel channel in channels) {
					if (useItemV2)
						item = GameObject.Instantiate(ChannelListElementPrefabV2);
					else
						item = GameObject.Instantiate(ChannelListElementPrefab);
					// Stores the channel data on the item so SelectChannel can read it back from
					// the clicked control.
					item.gameObject.AddComponent<CDataMonoChannel>().Init<CDataChannel, CDataMonoChannel>(channel);
					scrollPanel.AddControl(item); item.ZOrder = ZOrder++;
					item.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

					/* populate title & subtitle labels */
					dfLabel title_label = item.Find<dfLabel>("Title");
					title_label.Text = channel.title;
					dfLabel subtitle_label = item.Find<dfLabel>("SubTitle");
					subtitle_label.Text = channel.subtitle;

					if (useItemV2) {
						/* populate location tag label */
						dfLabel location_tag_label = item.Find<dfLabel>("Location");
						location_tag_label.Text = channel.location;

						/* populate duration label */
						dfLabel duration_label = item.Find<dfLabel>("Duration");
						// The duration is divided by 60 and floored, so 150 shows as "2 mn". A
						// value of 0 shows "--" instead.
						if (channel.duration != 0)
							duration_label.Text = CTextResources.Instance.getLabel(LabelID.DURATION_LABEL) + " " + Math.Floor(channel.duration/60f) + " mn";
						else
							duration_label.Text = CTextResources.Instance.getLabel(LabelID.DURATION_LABEL) + " --";

						/* Populate Background Icon WebSprite */
						dfWebSprite background_sprite = item.Find<dfWebSprite>("IconBackground");
						background_sprite.Opacity = (float)channel.iconbackground_opacity;

						string background_pic_url;
						// Uses the channel's own background when it names one, and otherwise falls
						// back to the current application's background.
						if (channel.iconbackground != string.Empty) {
							background_pic_url = WebController.GetChannelIconBackgroundURL(channel.doi, (int)(background_sprite.Width), (int)(background_sprite.Height));
						} else {
							background_pic_url = WebController.GetApplicationIconBackgroundURL(CApplication.CurrentApplication.doi, (int)(background_sprite.Width), (int)(background_sprite.Height));
						}
						background_sprite.URL = background_pic_url;
						
					}

					/* populate control web sprite */
					dfWebSprite web_sprite = item.Find<dfWebSprite>("Picture");
					if (channel.hasPicture) {
						
						web_sprite.URL = WebController.GetChannelPictureURL(channel.doi, (int)(web_sprite.Width), (int)(web_sprite.Height));
						
					} else {
						// A channel without a picture shows the sprite's LoadingImage as its
						// texture.
						web_sprite.Texture = web_sprite.LoadingImage;
					}

					/* populate binding */
					dfEventBinding binding = item.GetComponent<dfEventBinding>();
					// The binding is unbound before its target changes and bound again afterwards,
					// which routes this item's event to SelectChannel on this component.
					binding.Unbind();
				
					binding.DataTarget.Component = this;
					binding.DataTarget.MemberName = "SelectChannel";
				
					binding.Bind();
				}
				scrollPanel.ResumeLayout();
			}
		}
		public void ToggleChannelListPanel()
		{
			if (!channelListPanelDisplayed)
				this.openChannelListPanel();
			else
				this.closeChannelListPanel();
		}
		private void openChannelListPanel()
		{
			// Does nothing if the list is already open or a tween is still running.
			if (!channelListPanelDisplayed && !this._tweening) {
				this._tweening = true;
				CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CLayoutFooter"));
				this.mainPanel.ZOrder = 59;
				this.ChannelListPanel.gameObject.SetActive(true);
				channelListPanelDisplayed = true;
				// Increments the shared input level while the list is open; closeChannelListPanel
				// undoes this and never lets it go below zero.
				IxnoTor.MapInputLevel++;
				this.ChannelListPanel.Width = mainPanel.Width;
				this.populateChannelList();
				this.playTweening("Show");
			}
		}
		private void closeChannelListPanel()
		{
			if (channelListPanelDisplayed && !this._tweening) {
				this._tweening = true;
				channelListPanelDisplayed = false;
				if (IxnoTor.MapInputLevel > 0)
					IxnoTor.MapInputLevel--;
				this.playTweening("Hide");
			}
		}
		private void playTweening(string name)
		{
			// Picks the panel's tween whose TweenName matches "Show" or "Hide".
			dfTweenComponentBase tw = this.ChannelListPanel.GetComponents<dfTweenComponentBase>().FirstOrDefault(i => i.TweenName == name);
			if (tw != null) {
				// endTweening is scheduled for half a second after the tween's length, for example
				// 0.8 + 0.5 = 1.3 s.
				Invoke("endTweening", (tw.Length + .5f));
				tw.Play();
			} else {
				// Without a matching tween, the guard is cleared at once and endTweening is not
				// scheduled.
				this._tweening = false;
			}
		}
		private void endTweening()
		{
			this._tweening = false;
			// The panel is deactivated only if it is still closed when the tween ends, so
			// reopening during a hide keeps it active.
			if (!channelListPanelDisplayed) {
				this.ChannelListPanel.gameObject.SetActive(false);
			}
		}
		public void SelectChannel(dfControl control, dfMouseEventArgs mouseEvent)
		{
			CDataMonoChannel channel = control.GetComponent<CDataMonoChannel>();
			CEvents.instance.Raise(new GameEvent(GameEventType.StopPlayList, "CLayoutFooter"));
			/* set channel as current channel */
			CChannel.Instance.SetCurrentChannel(channel, false);
			// The list is open when an item is clicked, so this toggle closes it.
			this.ToggleChannelListPanel();
		}

		private void updateChannelInfo()
		{
			if (this.guiDisplayChannel != null )
				this.guiDisplayChannel.Text = CChannel.Instance.GetCurrentChannelTitle(true);
		}

		public void DispatchEvent(GameEvent e)
		{
			// Ignores every event whose target is not this class's name, "CLayoutHeader".
			if (e.target != this.GetType().Name) {
				return;
			}
			switch(e.gameEvent) {
				case GameEventType.Open:
					this.openChannelListPanel();
					break;
				case GameEventType.OpenChannelPanel:
					CGuiFlatChannel.Instance.OpenChannelPanel(e.control);
					break;
				case GameEventType.Close:
					this.closeChannelListPanel();
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Refreshes the header title every frame.
		/// </summary>
		public void Update() {
			this.updateChannelInfo();
		}
	}
}
