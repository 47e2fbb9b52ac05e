/*
 * Shows one channel's details in a flat panel and lets the user make that channel current or share
 * it. Init stores the instance in a static field exposed by Instance. The OpenChannelPanel
 * overloads accept a row control, a MonoBehaviour data component or plain data, open the panel,
 * and bind the channel through populateChannelPanel. That method also keeps the channel in
 * currentChannel for later select and share events.
 */
using System;
using System.Collections.Generic;

namespace IXNOTOR
{
	using UnityEngine;

	
	public class CGuiFlatChannel : CGuiDialog
	{
		private static CGuiFlatChannel _instance;
		
		dfPanel panel;
		
		/// <summary>
		/// The setter is empty, so Instance is assigned only in Init and is null before then.
		/// </summary>
		public static CGuiFlatChannel Instance {
			get {
				return _instance;
			}
			private set {
				
			}
		}
		/// <summary>
		/// Set by populateChannelPanel and read by SelectChannel and the Facebook share; null
		/// before the first open.
		/// </summary>
		private CDataChannel currentChannel;

		//GUI******************
		private void InitLocalization() {
			//Language
			currentLanguage[goPanel.name] = Language.fr;
			
			//Buttons
			ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;
			
			//Labels
			ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.CHANNEL;
			ListDfLabels[goPanel.name]["GoButton"] = LabelID.GOCHANNELBUTTON;
		}

		public override void Init() {
			InitLocalization();
			
			_instance = this;

			// dfPanel used to popluate the panel and variates
			panel = goPanel.GetComponent<dfPanel>();
		}

		public override void DispatchEvent(EVENTS.GameEvent e) {
			if (e.target != GetType().Name)
				return;
			
			switch (e.gameEvent) {
				case EVENTS.GameEventType.Open:
					OpenChannelPanel(e.control);
					break;

				case EVENTS.GameEventType.Close:
					CloseChannelPanel();
					break;

				case EVENTS.GameEventType.SelectChannel:
					SelectChannel();
					break;

				case EVENTS.GameEventType.ShareOnFaceBook:
					CSocialSharer.ShareChannelOnFacebook(currentChannel);
					break;
				}
		}

		public void SelectChannel() {
			// The header is closed first, then this panel, and only then is the channel applied,
			// with editChannel false.
			EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close, "CLayoutHeader"));
			CloseChannelPanel();
			CChannel.Instance.SetCurrentChannel(currentChannel, false); //editChannel=false
		}

		#region Display model
		private void populateChannelPanel(CDataChannel channel) {
			currentChannel = channel; // Save the channel being bound
			CData.BindData<CDataChannel>(channel, ref panel);

			// Each text colour comes from the channel's colour fields with full opacity (255).
			panel.Find<dfLabel>("Bind_title").Color = CGraphic.CreateRGBAColor(channel.panelcontentcolor_title, 255);
			panel.Find<dfLabel>("Bind_subtitle").Color = CGraphic.CreateRGBAColor(channel.panelcontentcolor_subtitle, 255);
			panel.Find<dfRichTextLabel>("Bind_description").Color = CGraphic.CreateRGBAColor(channel.panelcontentcolor_description, 255);

			dfLabel categoryLabel = panel.Find<dfLabel>("Bind_category");
			categoryLabel.Text = CApplication.CurrentApplication.category;
			String spriteName;
			string[] categoryCodes = { "docu", "stories", "music" };
			// Each category sprite is enabled only when its code matches the application's
			// codecategory, so when nothing matches all three stay off.
			foreach (String codecategory in categoryCodes) {
				spriteName = "Sprite_" + codecategory;
			
				dfSprite activeButton = categoryLabel.Find<dfSprite>(spriteName);

				if (CApplication.CurrentApplication.codecategory == codecategory) {
					activeButton.enabled = true;
				} else {
					activeButton.enabled = false;
				}
			}
			
			dfLabel durationLabel = panel.Find<dfLabel>("Bind_duration");
			if (channel.duration != 0) {
				// The duration is divided by 60 and floored, e.g. 150 gives 2.5 and shows "2 min";
				// 0 shows "--".
				durationLabel.Text = Math.Floor((channel.duration / 60f)) + " min";
			} else {
				durationLabel.Text = "--";
			}

			dfLabel titleLabel = panel.Find<dfLabel>("HeaderTitle"); // Fixing Flat Channel control overlapping
			titleLabel.Text = channel.title;
			// Layout is forced right after the title changes, so the header is sized from the new
			// text.
			titleLabel.PerformLayout();

			dfScrollPanel scrollPanel = panel.Find<dfScrollPanel>("Scroll Panel");
			// The scroll panel is reset for each channel shown.
			scrollPanel.Reset();

			dfWebSprite picture = panel.Find<dfWebSprite>("Bind_picture");
			if (channel.hasPicture) {
				// The picture is requested at the sprite's current width and height, truncated to
				// whole numbers.
				picture.URL = WebController.GetChannelPictureURL(channel.doi, 
                     (int)picture.Width, 
                     (int)picture.Height);
			}
			else {
				// Without a picture, the sprite shows its loading image.
				picture.Texture = picture.LoadingImage;
			}
		}
		
		private void populateChannelPanel(CDataMonoChannel channel) {
			populateChannelPanel(new CDataChannel().Init<CDataMonoChannel, CDataChannel>(channel));
		}
		#endregion

		#region Open-close functions
		public void OpenChannelPanel(dfControl control) {
			// The row's data component is on the control's parent; when it is missing, the
			// overload below receives null and nothing opens.
			OpenChannelPanel(control.Parent.GetComponent<CDataMonoChannel>());
		}
		
		public void OpenChannelPanel(CDataChannel data) {
			if (data != null ) {
				OpenPanel();
				populateChannelPanel(data);
			}
		}

		public void OpenChannelPanel(CDataMonoChannel data) {
			if (data != null ) {
				OpenPanel();
				populateChannelPanel(data);
			}
		}

		public void CloseChannelPanel() {
			ClosePanel(null);
		}
		#endregion
	}
}
