/*
 * Drives the map screen's footer. It shows the geosound now playing (title, author, time,
 * remaining time, picture and mute box), a sliding list of the current channel's geosounds, and a
 * channel playlist that plays geosounds one after another. Start caches the panels and registers
 * DispatchEvent with the event bus. After that, Update runs three refreshes every frame, reading
 * state from CGeoSound, CChannel and the map's markers. List rows come from paged server replies
 * or from markers already on the map, and are kept in displayedGeoSounds keyed by doi. Playlist
 * steps arrive as events and go through a coroutine that waits for each marker's sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace IXNOTOR
{
    public class CLayoutFooter : CGuiLayout
    {

        /// <summary>
        /// Set in Start, so Instance is null until this component has started.
        /// </summary>
        private static CLayoutFooter _instance;

        public static CLayoutFooter Instance
        {
            get
            {
                return _instance;
            }
        }

        public dfLabel geoSoundTitle;
        public dfLabel geoSoundAuthor;
        public dfLabel geoSoundDuration;
        public dfLabel geoSoundRemainingTime;
        public dfLabel geoSoundTime;

        public dfLabel countPlaying;

        public dfTextureSprite geoSoundPicture;
        public Texture2D defaultPicture;

        /// <summary>
        /// Panel that slides in and out through its "Show" and "Hide" tween components; the list
        /// rows live in its "SoundScrollPanel" child.
        /// </summary>
        public dfPanel SoundListPanel;
        public dfPanel SoundListElementPrefab;
        /// <summary>
        /// The state the list is heading to. It flips as soon as a tween starts, before the
        /// animation ends.
        /// </summary>
        private bool soundListPanelDisplayed = false;

        /// <summary>
        /// List rows by geosound doi. Writing an existing doi replaces the entry. cleanScrollPanel
        /// empties it together with the scroll panel, so the two stay in step.
        /// </summary>
        private Dictionary<string, dfPanel> displayedGeoSounds;
        private dfScrollPanel scrollPanel { get; set; }

        private UnitySlippyMap.Map _map;
        /// <summary>
        /// Fetched from the map's singleton on first use and cached after that.
        /// </summary>
        protected UnitySlippyMap.Map map
        {
            get
            {
                if (this._map == null)
                {
                    this._map = UnitySlippyMap.Map.Instance;
                }
                return this._map;
            }
        }

        /// <summary>
        /// True while a show or hide animation runs. TogglePlayingGeoSound ignores calls until
        /// endTweening clears it.
        /// </summary>
        private bool _tweening = false;

        private dfPanel geoSoundBlock;

        /// <summary>
        /// Looked up by name in mainPanel on first use. mainPanel is set in Start, so this needs
        /// Start to have run.
        /// </summary>
        public dfPanel GeoSoundBlock
        {
            get
            {
                if (this.geoSoundBlock == null)
                {
                    this.geoSoundBlock = this.mainPanel.Find<dfPanel>("CurrentGeoSoundBlock");
                }

                return this.geoSoundBlock;
            }
        }

        /// <summary>
        /// Paging and sort settings handed by ref to the CGeoSound list calls. The show-list path
        /// and the playlist path each overwrite it before they use it, and the paging callback
        /// raises its page number.
        /// </summary>
        private CNavigControl navigControl;

        /// <summary>
        /// The list from the last successful playlist request. currentPlayListItem indexes into it,
        /// and playPlayListItem compares that index's doi against the sound it is waiting for.
        /// </summary>
        private List<CDataGeoSound> geoSoundPlayList;
        private Int32 currentPlayListItem;

        private dfPanel mapModePad;
        private dfPanel mainPanel;

        /// <summary>
        /// Mutes or unmutes through the marker's Mute status flag. Nothing happens when no marker
        /// is playing.
        /// </summary>
        public void MutePlayingGeoSound()
        {
            UnitySlippyMap.Marker playing = CGeoSound.Instance.CurrentPlayingMarker;
            if (playing != null)
            {
                playing.AddMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
            }
        }

        public void UnMutePlayingGeoSound()
        {
            UnitySlippyMap.Marker playing = CGeoSound.Instance.CurrentPlayingMarker;
            if (playing != null)
            {
                playing.RemoveMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
            }
        }

        /// <summary>
        /// Called from a list row's checkbox binding, or from DispatchEvent with a null mouse
        /// event. A row carries a CDataMonoGeoSound on the checkbox's parent; the footer block does
        /// not, so a null component means "the current sound". The other view of the same sound
        /// gets its checkbox updated, if it has one: the list row when toggled from the footer, or
        /// the footer checkbox when toggled from the current sound's row.
        /// </summary>
        public void ToggleMutePlayingGeoSound(dfControl control, dfMouseEventArgs mouseEvent)
        {
            CDataMonoGeoSound geosound = control.Parent.GetComponent<CDataMonoGeoSound>();
            UnitySlippyMap.Marker marker;
            dfCheckbox checkbox = null;

            if(geosound == null) {
                // If the current sound has no marker on the map, there is nothing to mute.
                if (!map.GeoMarkers.ContainsKey(CGeoSound.Instance.CurrentPlayingGeosound.doi))
                {
                    return;
                }

                marker = map.GeoMarkers[CGeoSound.Instance.CurrentPlayingGeosound.doi];
                if (displayedGeoSounds.ContainsKey(CGeoSound.Instance.CurrentPlayingGeosound.doi))
                {
                    checkbox = displayedGeoSounds[CGeoSound.Instance.CurrentPlayingGeosound.doi].Find<dfCheckbox>("SoundCheckBox");
                }
                    
            }
            else
            {
                marker = map.GeoMarkers[geosound.doi];
                if (geosound.doi == CGeoSound.Instance.CurrentPlayingGeosound.doi)
                {
                    checkbox = GeoSoundBlock.Find<dfCheckbox>("SoundCheckBox");
                }
            }

            // Flips the flag on whichever marker was chosen, so a row for a sound other than the
            // current one mutes that sound.
            if (marker.CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute))
            {
                marker.RemoveMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
            }
            else
            {
                marker.AddMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
            }
            if (checkbox != null)
            {
                // The checkbox always mirrors the playing marker's flag. It is only non-null when
                // the toggled marker is that playing marker.
                checkbox.IsChecked = CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
            }
                
            }

        /// <summary>
        /// Opens or closes the sound list with an animation. Opening closes the header first
        /// through a Close event. It then makes the panel active, resets paging to page 1 with 30
        /// rows, newest first, no search, and clears and reloads the rows. Closing plays "Hide" and
        /// empties the rows one second later.
        /// </summary>
        public void TogglePlayingGeoSound()
        {
            if (_tweening)
            {
                return;
            }
            _tweening = true;

            dfTweenComponentBase tweenToPlay;
            if (soundListPanelDisplayed)
            {
                dfTweenComponentBase[] SoundListComponents = SoundListPanel.GetComponents<dfTweenComponentBase>();
                tweenToPlay = SoundListComponents.FirstOrDefault(i => i.TweenName == "Hide");
                // Delayed so the rows stay visible while the panel slides out. Opening the list
                // again cancels this pending clean.
                Invoke("cleanScrollPanel", 1f);
            }
            else
            {
                EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close, typeof(CLayoutHeader).Name));

                // The panel has to be active before its tween can run. endTweening makes it
                // inactive again after a close.
                SoundListPanel.gameObject.SetActive(true);
                dfTweenComponentBase[] SoundListComponents = SoundListPanel.GetComponents<dfTweenComponentBase>();
                tweenToPlay = SoundListComponents.FirstOrDefault(i => i.TweenName == "Show");

                if (navigControl == null)
                {
                    navigControl = new CNavigControl();
                }

                navigControl.channeldoi = CChannel.Instance.CurrentChannel.doi;
                navigControl.itemperpage = 30;
                navigControl.page = 1;
                navigControl.direction = "DESC";
                navigControl.orderby = "geosound_creationdate";
                navigControl.searchfor = String.Empty;
                cleanScrollPanel();
                loadChannelGeoSound();
            }
            soundListPanelDisplayed = !soundListPanelDisplayed;
            // With no matching tween, nothing would call endTweening, so the guard is released
            // here straight away.
            if (tweenToPlay != null)
            {
                // The extra 0.5 s lets the tween finish before _tweening is cleared.
                Invoke("endTweening", tweenToPlay.Length + 0.5f);
                tweenToPlay.Play();
            }
            else
            {
                _tweening = false;
            }
        }

        /// <summary>
        /// Runs on a Close event aimed at this class, for example when another panel opens. It
        /// hides the list the same way TogglePlayingGeoSound does, but raises no event of its own
        /// and does not check _tweening.
        /// </summary>
        private void closePlayingGeoSound()
        {
            if (soundListPanelDisplayed)
            {
                dfTweenComponentBase[] SoundListComponents = SoundListPanel.GetComponents<dfTweenComponentBase>();
                dfTweenComponentBase tweenToPlay = SoundListComponents.FirstOrDefault(i => i.TweenName == "Hide");
                Invoke("cleanScrollPanel", 1f);

                soundListPanelDisplayed = false;
                if (tweenToPlay != null)
                {
                    Invoke("endTweening", tweenToPlay.Length + 0.5f);
                    tweenToPlay.Play();
                }
                else
                {
                    _tweening = false;
                }
            }
        }

        /// <summary>
        /// Scheduled through Invoke by name. Deactivates the panel only if the list is still meant
        /// to be hidden when the animation ends.
        /// </summary>
        private void endTweening()
        {
            _tweening = false;
            if (!soundListPanelDisplayed)
            {
                SoundListPanel.gameObject.SetActive(false);
            }
        }

        private void cleanScrollPanel()
        {
            // Cancels a clean still pending from an earlier close and a queued next-page
            // loadChannelGeoSound; a pending endTweening is kept.
            CancelInvoke("cleanScrollPanel");
            CancelInvoke("loadChannelGeoSound");
            // The scroll position is reset before the rows are removed, so the next fill starts at
            // the top.
            scrollPanel.Reset();
            CGuiDialog.clearScrollPanel(scrollPanel);
            displayedGeoSounds.Clear();
        }

        /// <summary>
        /// A connected user gets the channel's list from the server, page by page, through
        /// loadChannelGeoSoundDelegate. Otherwise the rows are built from the markers already on
        /// the map.
        /// </summary>
        private void loadChannelGeoSound()
        {
            if (CUser.Instance.IsConnected)
            {
                CGeoSound.Instance.listChannelGeoSound(ref navigControl, null, loadChannelGeoSoundDelegate);
            }
            else
            {
                StartCoroutine(populateDisplayedGeoSound());
            }
        }

        /// <summary>
        /// The loop holds no yield before the yield break. StartCoroutine therefore runs it to the
        /// end at once, so every row exists when loadChannelGeoSound returns.
        /// </summary>
        private IEnumerator populateDisplayedGeoSound()
        {
            foreach (var m in map.Markers)
            {
                if (m.DataMonoGeoSound.showInPlayerList)
                {
                    CDataGeoSound geoSound = new CDataGeoSound();
                    geoSound.Init<CDataMonoGeoSound, CDataGeoSound>(m.DataMonoGeoSound);
                    // The marker's component data is copied into a plain CDataGeoSound, so one
                    // createListItem serves both sources. The rows start at time 0.
                    displayedGeoSounds[geoSound.doi] = createListItem(geoSound, 0);
                }
            }
            yield break;
        }

        /// <summary>
        /// Adds a row for each returned geosound marked showInPlayerList, then asks for the next
        /// page if there is one. For example, with nbpage 3 and currentpage 1, page 2 is requested
        /// 0.1 s later; when currentpage reaches 3, paging stops. An error reply adds nothing and
        /// stops paging.
        /// </summary>
        private void loadChannelGeoSoundDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                foreach (var geo in geoSounds)
                {
                    if (geo.showInPlayerList)
                    {
                        displayedGeoSounds[geo.doi] = createListItem(geo, 0);
                    }
                }
                if (controlInfo.nbpage != 1 && controlInfo.nbpage > controlInfo.currentpage)
                {
                    navigControl.page++;
                    // Scheduled by name so that cleanScrollPanel can cancel it when the list is
                    // closed or reloaded.
                    Invoke("loadChannelGeoSound", 0.1f);
                }
            }
        }

        /// <summary>
        /// Asks for the channel's public geosounds for the playlist, up to 200 on page 1 only. A
        /// sound course plays in ascending rank order; any other channel plays newest first.
        /// Playback begins in startChannelPlayListDelegate.
        /// </summary>
        private void startChannelPlayList()
        {
            if (navigControl == null)
            {
                navigControl = new CNavigControl();
            }

            navigControl.channeldoi = CChannel.Instance.CurrentChannel.doi;
            navigControl.itemperpage = 200;
            navigControl.page = 1;
            if (CChannel.Instance.isSoundCourse)
            {
                navigControl.direction = "ASC";
                navigControl.orderby = "geosound_rank";
            }
            else
            {
                navigControl.direction = "DESC";
                navigControl.orderby = "geosound_creationdate";
            }
            navigControl.searchfor = String.Empty;

            CGeoSound.Instance.listPublicGeoSound(ref navigControl, null, startChannelPlayListDelegate);
            currentPlayListItem = 0;
        }

        private void startChannelPlayListDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            // An error, a null list or an empty list leaves any playlist already stored, and its
            // mode, unchanged.
            if (!guiError.CheckAndDisplayError(action) && geoSounds != null && geoSounds.Count > 0)
            {
                geoSoundPlayList = geoSounds;
                IxnoTor.Instance.PlayListMode = true;
                currentPlayListItem = 0;
                
                // Moving the map to the first item lets its marker load. SearchGeoSoundMarker may
                // still return null here, and playPlayListItem keeps searching each frame until
                // the marker is found.
                CGui.loc.JumpToPosition(geoSoundPlayList[0].longitude, geoSoundPlayList[0].latitude);
                UnitySlippyMap.Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(geoSoundPlayList[0].doi);
                StartCoroutine(playPlayListItem(marker, geoSoundPlayList[0].doi));
            }
        }

        // The playlist's current item plays once its marker is on the map and its sound is loaded; the end of its
        // play (Marker.UpdateAttenuation) moves the playlist on.
        private IEnumerator playPlayListItem(UnitySlippyMap.Marker marker, string doi)
        {
            bool current;
            // The loop waits one frame at a time. It stops when the marker exists and its sound is
            // ready, or when the playlist has ended or moved to another doi. In that second case
            // current is false and the stale item is not played.
            while ((current = IxnoTor.Instance.PlayListMode && geoSoundPlayList[currentPlayListItem].doi == doi) && (marker == null || !marker.MarkerSoundReady))
            {
                yield return null;
                marker = CGeoSoundMarker.SearchGeoSoundMarker(doi);
            }
            if (current && marker.Play(true).AudioManager.Play())
            {
                // Registered as the playing geosound only when the audio's Play call reports
                // success.
                CGeoSound.Instance.SetCurrentPlayingGeoSound(marker.DataMonoGeoSound, marker);
            }
        }

        /// <summary>
        /// Steps to the next item when a PlayListNextGeoSound event arrives in playlist mode. Going
        /// past the end returns the index to 0 and ends playlist mode. With 3 items, index 2
        /// becomes 3, which is at least 3, so the playlist stops.
        /// </summary>
        private void playListNextGeoSound()
        {
            if (geoSoundPlayList != null)
            {
                currentPlayListItem++;
                if (currentPlayListItem >= geoSoundPlayList.Count)
                {
                    currentPlayListItem = 0;
                    IxnoTor.Instance.PlayListMode = false;
                }
                else
                {
                    CGui.loc.JumpToPosition(geoSoundPlayList[currentPlayListItem].longitude, geoSoundPlayList[currentPlayListItem].latitude);
                    UnitySlippyMap.Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(geoSoundPlayList[currentPlayListItem].doi);
                    StartCoroutine(playPlayListItem(marker, geoSoundPlayList[currentPlayListItem].doi));
                }
            }
        }

        /// <summary>
        /// Builds one list row from the prefab and adds it to the scroll panel. The row gets a
        /// CDataMonoGeoSound copy of the data, which ToggleMutePlayingGeoSound and
        /// updatePlayingGeoSoundList later read back. The Author label and the Overlay panel are
        /// used without a null check, so the prefab needs them; the other labels are optional.
        /// </summary>
        private dfPanel createListItem(CDataGeoSound geo, float currentTime)
        {
            dfPanel item = dfControl.Instantiate(SoundListElementPrefab) as dfPanel;
            scrollPanel.AddControl(item);

            CDataMonoGeoSound dataGeoSound = item.gameObject.AddComponent<CDataMonoGeoSound>();
            dataGeoSound.Init<CDataGeoSound, CDataMonoGeoSound>(geo);

            // Fills the visible width. For example, a scroll panel 400 wide with 10 of horizontal
            // padding gives rows 390 wide.
            item.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;

            var title = item.Find<dfLabel>("Title");
            if (title != null)
            {
                title.Text = geo.title;
            }
            var author = item.Find<dfLabel>("Author");
            author.Text = geo.author;

            var duration = item.Find<dfLabel>("Duration");
            var time = item.Find<dfLabel>("Time");
            var remainTime = item.Find<dfLabel>("RemainingTime");
            
            if (duration != null)
            {
                duration.Text = geo.duration + " s";
            }
            if (time != null)
            {
                time.Text = Math.Floor(currentTime).ToString();
            }

            var overlay = item.Find<dfPanel>("Overlay");
            overlay.Opacity = 1f;

            if (remainTime != null)
            {
                var remain = (float)geo.duration - currentTime;
                // Minutes, then seconds with two digits. A duration of 125 at time 0 gives 125,
                // shown as "2:05".
                remainTime.Text = String.Format("{0}:{1:00}", (int)(remain / 60), (int)(remain % 60));
            }

            var checkbox = item.Find<dfCheckbox>("SoundCheckBox");
            if (checkbox != null)
            {
                var binding = checkbox.GetComponent<dfEventBinding>();
                // Points the prefab's checkbox event at this instance's toggle method. The
                // checkbox stays hidden until updatePlayingGeoSoundList finds the sound playing.
                binding.DataTarget.Component = this;
                binding.DataTarget.MemberName = "ToggleMutePlayingGeoSound";

                checkbox.IsVisible = false;
            }

            var picture = item.Find<dfWebSprite>("Picture");
            // Picture choice: the geosound's own picture, then the channel's picture, then the
            // sprite's loading image. Both URLs ask for the sprite's current size.
            if(geo.hasPicture)
            {
                picture.URL = WebController.GetGeoSoundPictureURL(geo.doi, (int)picture.Width, (int)picture.Height);
            }
            else if (CChannel.Instance.CurrentChannel.hasPicture)
            {
                picture.URL = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi, (int)picture.Width, (int)picture.Height);
            }
            else
            {
                picture.Texture = picture.LoadingImage;
            }

            item.IsVisible = true;
            return item;
        }

        /// <summary>
        /// A re-entry guard shared by updatePlayingGeoSoundList and updateGeoSoundInfo. Each sets
        /// it and clears it before returning, so in one Update both still run one after the other.
        /// </summary>
        private static bool updating = false;
        /// <summary>
        /// The picture download now running, so a newer sound can stop it before it overwrites the
        /// picture.
        /// </summary>
        private IEnumerator coroutine = null;

        /// <summary>
        /// Reorders the open list every frame. Rows whose marker is audible (volume not 0) come
        /// first and are highlighted, in the map's marker order. The other rows follow, sorted by
        /// distance from the user's location marker to the edge of their radius. CanFocus works as
        /// a per-frame "is playing" mark: it is cleared on every row first, then set on the playing
        /// ones.
        /// </summary>
        private void updatePlayingGeoSoundList()
        {
            if (updating || displayedGeoSounds == null || !soundListPanelDisplayed)
            {
                return;
            }
            updating = true;

            var soundOnMapAndInList = 0;

            double[] currentPos = { UnitySlippyMap.Map.Instance.GetLocationMarkerLongitude(), UnitySlippyMap.Map.Instance.GetLocationMarkerLatitude() };
            Dictionary<string, double> order = new Dictionary<string, double>();

            // Prepare compute distance between center and geoSoundPlaying
            foreach (var soundKey in displayedGeoSounds.Keys)
            {
                displayedGeoSounds[soundKey].CanFocus = false;
                var rowData = displayedGeoSounds[soundKey].GetComponent<CDataMonoGeoSound>();

                // currentPos holds longitude then latitude, so they are passed swapped, latitude
                // first. Subtracting the radius makes the distance negative when the user is
                // inside the sound's area. For example, 40 m from a 50 m radius gives -10, and
                // that row sorts before one at 5.
                order.Add(soundKey, UnitySlippyMap.GeoHelpers.ComputeDistance(currentPos[1], currentPos[0], rowData.latitude, rowData.longitude) - rowData.radius);
            }

            soundOnMapAndInList = 0;

            foreach (var markerDoi in map.GeoMarkers.Keys)
            {
                if (map.GeoMarkers[markerDoi].PlayingSoundVolume != 0)
                {
                    // Audible markers that have no row, such as sounds hidden from the player
                    // list, are skipped and take no ZOrder slot.
                    if(!displayedGeoSounds.ContainsKey(markerDoi)) {
                        continue;
                    }

                    CGui.SetdfLabelText(displayedGeoSounds[markerDoi], "Time", Math.Floor(map.GeoMarkers[markerDoi].AudioManager.time).ToString() + " / ");
                    displayedGeoSounds[markerDoi].Find<dfLabel>("Title").Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
                    displayedGeoSounds[markerDoi].Find<dfPanel>("Overlay").Opacity = 1f;

                    var checkBox = displayedGeoSounds[markerDoi].Find<dfCheckbox>("SoundCheckBox");
                    if (checkBox != null)
                    {
                        checkBox.IsVisible = true;
                        checkBox.IsChecked = map.GeoMarkers[markerDoi].CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
                    }

                    var remainTime = displayedGeoSounds[markerDoi].Find<dfLabel>("RemainingTime");
                    if (remainTime != null && !map.GeoMarkers[markerDoi].DataMonoGeoSound.streamlive &&
                        map.GeoMarkers[markerDoi].DataMonoGeoSound.duration > 0)
                    {
                        // The time left in the sound is divided by the playback rate. For example,
                        // duration 120, time 30 and rate 1.5 give 60, shown as "1:00". Live
                        // streams and sounds without a duration show no remaining time.
                        var remain = ((float)map.GeoMarkers[markerDoi].DataMonoGeoSound.duration - map.GeoMarkers[markerDoi].AudioManager.time) / map.GeoMarkers[markerDoi].DataMonoGeoSound.playbackrate;
                        remainTime.Text = String.Format("{0}:{1:00}", (int)(remain / 60), (int)(remain % 60));
                    }
                    else if (remainTime != null)
                    {
                        remainTime.Text = String.Empty;
                    }
                    // Playing rows take ZOrder 0, 1, 2 and so on, and the counter carries on for
                    // the rows that are not playing.
                    displayedGeoSounds[markerDoi].ZOrder = soundOnMapAndInList++;
                    displayedGeoSounds[markerDoi].CanFocus = true;
                }
            }

            // Order GeoSound in SoundList
            var orderd = order.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
            foreach (var soundKey in orderd.Keys)
            {
                // Only rows that the loop above did not mark as playing are moved and reset here:
                // no time, white title, hidden overlay and hidden checkbox.
                if (!displayedGeoSounds[soundKey].CanFocus)
                {
                    displayedGeoSounds[soundKey].ZOrder = soundOnMapAndInList++;
                    CGui.SetdfLabelText(displayedGeoSounds[soundKey], "Time", String.Empty);
                    displayedGeoSounds[soundKey].Find<dfLabel>("Title").Color = Color.white;
                    displayedGeoSounds[soundKey].Find<dfPanel>("Overlay").Opacity = 0f;

                    var checkBox = displayedGeoSounds[soundKey].Find<dfCheckbox>("SoundCheckBox");
                    if (checkBox != null)
                    {
                        checkBox.IsVisible = false;
                    }
                }
            }

            updating = false;
        }

        private void hideNavigationPad()
        {
            this.mapModePad.IsVisible = false;
        }

        private void showNavigationPad()
        {
            this.mapModePad.IsVisible = true;
        }

        /// <summary>
        /// Handles only events whose target is this class's name, so events meant for other layouts
        /// on the same bus are ignored.
        /// </summary>
        public void DispatchEvent(EVENTS.GameEvent e)
        {
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.ToggleMute:
                        ToggleMutePlayingGeoSound(e.control, null);
                        break;

                    case EVENTS.GameEventType.StartPlayList:
                        startChannelPlayList();
                        break;

                    case EVENTS.GameEventType.StopPlayList:
                        IxnoTor.Instance.PlayListMode = false;
                        break;

                    case EVENTS.GameEventType.PlayListNextGeoSound:
                        if (IxnoTor.Instance.PlayListMode)
                        {
                            Debug.Log("PlayNextGeoSound");
                            playListNextGeoSound();
                        }
                        break;

                    case EVENTS.GameEventType.showNavigationPad:
                        showNavigationPad();
                        break;

                    case EVENTS.GameEventType.hideNavigationPad:
                        hideNavigationPad();
                        break;

                    case EVENTS.GameEventType.Close:
                        closePlayingGeoSound();
                        break;

                    case EVENTS.GameEventType.OpenGeoSoundPanel:
                        CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(e.control);
                        break;
                }
            }
        }

        // Use this for initialization
        private void Start()
        {
            _instance = this;
            mainPanel = GetComponent<dfPanel>();

            this.geoSoundTitle.Text = this.geoSoundAuthor.Text = string.Empty;
            this.GeoSoundBlock.IsVisible = false;
            // Sets the footer's draw order among the GUI panels.
            mainPanel.ZOrder = 58;

            if (mainPanel != null)
            {
                Vector3 position = new Vector3(
                    (mainPanel.Width - this.GeoSoundBlock.Width) / 2,
                    this.GeoSoundBlock.RelativePosition.y,
                    this.GeoSoundBlock.RelativePosition.z);
                this.GeoSoundBlock.RelativePosition = position;

                scrollPanel = SoundListPanel.Find<dfScrollPanel>("SoundScrollPanel");

                var followUserButton = mainPanel.Find<dfButton>("FollowUserButton");
                // These two controls start disabled. updateGpsMapModeControls later enables the
                // follow button only when manual mode is turned off after having been on.
                followUserButton.enabled = false;

                mapModePad = mainPanel.Find<dfPanel>("MapModePanel");

                var backButton = mainPanel.Find<dfPanel>("BackApplication");
                backButton.enabled = false;
            }

            // Created after the panels. updatePlayingGeoSoundList returns early while it is still
            // null.
            displayedGeoSounds = new Dictionary<string, dfPanel>();

            // From here on, DispatchEvent receives every GameEvent, and it filters them by target.
            EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(DispatchEvent);
        }

        /// <summary>
        /// True when any shown field of the current geosound differs from the values cached at the
        /// last full refresh. This chooses between a full refresh and a time-only update.
        /// </summary>
        private bool isNewGeoSoundPlaying()
        {
            return CGeoSound.Instance.CurrentPlayingGeosound.doi != lastUpdatedGeoSoundDoi
                || CGeoSound.Instance.CurrentPlayingGeosound.title != lastUpdatedGeoSoundTitle
                || CGeoSound.Instance.CurrentPlayingGeosound.author != lastUpdatedGeoSoundAuthor
                || CGeoSound.Instance.CurrentPlayingGeosound.description != lastUpdatedGeoSoundDescription
                || CGeoSound.Instance.CurrentPlayingGeosound.picture != lastUpdatedGeoSoundPicture;
        }

        private string lastUpdatedGeoSoundDoi = String.Empty;
        private string lastUpdatedGeoSoundTitle = String.Empty;
        private string lastUpdatedGeoSoundAuthor = String.Empty;
        private string lastUpdatedGeoSoundDescription = String.Empty;
        private string lastUpdatedGeoSoundPicture = String.Empty;

        /// <summary>
        /// Each frame, does a full refresh of the footer block when the playing sound changed.
        /// Otherwise it only advances the elapsed and remaining time. An empty doi means nothing is
        /// playing and hides the block.
        /// </summary>
        private void updateGeoSoundInfo()
        {
            if (updating)
            {
                return;
            }
            updating = true;

            // Always shows "1 / N", with N at least 1. With 0 sounds playing it reads "1 / 1";
            // with 3 it reads "1 / 3".
            countPlaying.Text = "1 / " + Math.Max(1, CGeoSound.Instance.CountPlayingGeoSound);

            if (isNewGeoSoundPlaying())
            {
                if (CGeoSound.Instance.CurrentPlayingGeosound.doi != String.Empty)
                {
                    // A GeoSound is Playing
                    lastUpdatedGeoSoundDoi = CGeoSound.Instance.CurrentPlayingGeosound.doi;
                    geoSoundTitle.Text = lastUpdatedGeoSoundTitle = CGeoSound.Instance.CurrentPlayingGeosound.title;
                    geoSoundAuthor.Text = lastUpdatedGeoSoundAuthor = CGeoSound.Instance.CurrentPlayingGeosound.author;
                    lastUpdatedGeoSoundDescription = CGeoSound.Instance.CurrentPlayingGeosound.description;
                    lastUpdatedGeoSoundPicture = CGeoSound.Instance.CurrentPlayingGeosound.picture;
                    // Without a positive duration, no time or total is shown.
                    if (CGeoSound.Instance.CurrentPlayingGeosound.duration > 0)
                    {
                        geoSoundDuration.Text = " / " + CGeoSound.Instance.CurrentPlayingGeosound.duration + " s";
                        geoSoundTime.Text = Math.Floor(CGeoSound.Instance.CurrentPlayingMarker.AudioManager.time).ToString();
                    }
                    else
                    {
                        geoSoundDuration.Text = String.Empty;
                        geoSoundTime.Text = String.Empty;
                    }
                    geoSoundTime.Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);

                    if (geoSoundRemainingTime != null && !CGeoSound.Instance.CurrentPlayingGeosound.streamlive)
                    {
                        if (CGeoSound.Instance.CurrentPlayingGeosound.duration > 0)
                        {
                            var remain = ((float)CGeoSound.Instance.CurrentPlayingGeosound.duration - CGeoSound.Instance.CurrentPlayingMarker.AudioManager.time) / CGeoSound.Instance.CurrentPlayingGeosound.playbackrate;
                            geoSoundRemainingTime.Text = String.Format("{0}:{1:00}", (int)(remain / 60), (int)(remain % 60));
                            geoSoundRemainingTime.Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
                        }
                        else
                        {
                            // Reached only for a sound that is not a live stream and has no
                            // positive duration. A live stream takes the branch below and shows
                            // nothing.
                            geoSoundRemainingTime.Text = "LIVE";
                        }
                    }
                    else if (geoSoundRemainingTime != null)
                    {
                        geoSoundRemainingTime.Text = String.Empty;
                    }

                    this.GeoSoundBlock.IsVisible = true;
                    var checkbox = this.GeoSoundBlock.Find<dfCheckbox>("SoundCheckBox");
                    if (checkbox != null)
                    {
                        checkbox.IsChecked = CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Mute);
                    }

                    // Picture
                    if (this.coroutine != null)
                    {
                        // Stops the previous download so a slow picture for an older sound cannot
                        // replace the new one.
                        this.StopCoroutine(this.coroutine);
                    }

                    // Picture choice: an explicit global picture URL, then the geosound's own
                    // picture, then the channel's picture, then the default texture.
                    if (CGeoSound.Instance.CurrentPlayingGeosound.globalpicture.Length > 0)
                    {
                        this.StartCoroutine(this.coroutine = this.LoadPicture(CGeoSound.Instance.CurrentPlayingGeosound.globalpicture));
                    }
                    else if (CGeoSound.Instance.CurrentPlayingGeosound.hasPicture)
                    {
                        var picture = WebController.GetGeoSoundPictureURL(lastUpdatedGeoSoundDoi, (int)this.geoSoundPicture.Width, (int)this.geoSoundPicture.Height);
                        this.StartCoroutine(this.coroutine = this.LoadPicture(picture));
                    }
                    else if (CChannel.Instance.CurrentChannel.hasPicture)
                    {
                        var picture = WebController.GetChannelPictureURL(CChannel.Instance.CurrentChannel.doi, (int)this.geoSoundPicture.Width, (int)this.geoSoundPicture.Height);
                        this.StartCoroutine(this.coroutine = this.LoadPicture(picture));
                    }
                    else
                    {
                        geoSoundPicture.Texture = defaultPicture;
                    }

                    // Info minipanel 
                    if (CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Information))
                    {
                        if (IxnoTor.Instance.AlwaysShowMinipanel || CGeoSound.Instance.CurrentPlayingMarker.CheckMarkerStatus(UnitySlippyMap.MarkerStatusFlag.Information_minipanel))
                        {
                            CGuiGeoSoundInfoMarker.Instance.LinkMarker(CGeoSound.Instance.CurrentPlayingMarker);
                        }
                        else
                        {
                            CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(CGeoSound.Instance.CurrentPlayingMarker.DataMonoGeoSound);
                        }
                    }
                    else
                    {
                        CGuiGeoSoundInfoMarker.Instance.UnlinkMarker();
                    }
                }
                else
				{
					clearPlayingGeoSound();
				}
			}
            else
            {
                // Same sound as before: only the elapsed time and remaining time are refreshed.
                if (CGeoSound.Instance.CurrentPlayingMarker != null)
                {
                    geoSoundTime.Text = Math.Floor(CGeoSound.Instance.CurrentPlayingMarker.AudioManager.time).ToString();
                    // As on the first display, the time left in the sound is divided by the rate.
                    // Example: duration 120, time 20 and rate 2 give 50.
                    var playDuration = CGeoSound.Instance.CurrentPlayingGeosound.duration / CGeoSound.Instance.CurrentPlayingGeosound.playbackrate;
                    if (geoSoundRemainingTime != null && !CGeoSound.Instance.CurrentPlayingGeosound.streamlive && playDuration > 0)
					{						
						float d = (float)((CGeoSound.Instance.CurrentPlayingGeosound.duration - CGeoSound.Instance.CurrentPlayingMarker.AudioManager.time) / CGeoSound.Instance.CurrentPlayingGeosound.playbackrate);
                        geoSoundRemainingTime.Text = String.Format("{0}:{1:00}", (int)(d / 60), (int)(d % 60));
                    }
                    else if (geoSoundRemainingTime != null)
                    {
                        geoSoundRemainingTime.Text = String.Empty;
                    }
                }
            }

            updating = false;
        }

        /// <summary>
        /// Only the cached doi is reset. The next sound with a doi, even the same one again, then
        /// counts as new and gets a full refresh.
        /// </summary>
        public void clearPlayingGeoSound()
        {
			lastUpdatedGeoSoundDoi = String.Empty;
			GeoSoundBlock.IsVisible = false;
		}

        /// <summary>
        /// Starts false, so nothing changes here until manual mode is first turned on.
        /// </summary>
        private bool lastManualMode = false;

        /// <summary>
        /// Runs only when the manual flag changes. It switches the components' enabled state, while
        /// the navigation pad events switch visibility.
        /// </summary>
        private void updateGpsMapModeControls()
        {
            if (lastManualMode != CGui.loc.Manual)
            {
                lastManualMode = CGui.loc.Manual;
                dfButton followUserButton = mainPanel.Find<dfButton>("FollowUserButton");
                dfPanel mapModePanel = mainPanel.Find<dfPanel>("MapModePanel");
                if (CGui.loc.Manual)
                {
                    followUserButton.enabled = false;
                    mapModePanel.enabled = true;
                }
                else
                {
                    followUserButton.enabled = true;
                    mapModePanel.enabled = false;
                }
            }
        }

        // Update is called once per frame
        public void Update()
        {
            this.updateGeoSoundInfo();
            this.updatePlayingGeoSoundList();
            this.updateGpsMapModeControls();
        }

        /// <summary>
        /// Downloads a picture and shows it in the footer. On a download error, the picture already
        /// shown is kept.
        /// </summary>
        private IEnumerator LoadPicture(string url)
        {
            var www = new WWW(url);
            yield return www;
            // The yield on www already waits for the download to finish. This loop only covers the
            // case where it is not done yet.
            while (!www.isDone)
            {
                yield return null;
            }

            // test if picture is corrupt.
            if (www.error == null)
            {
                // The picture shown before is freed, unless it is the default one.
                if (this.geoSoundPicture.Texture != defaultPicture)
                    Destroy(this.geoSoundPicture.Texture);
                this.geoSoundPicture.Texture = www.texture;
            }
            www.Dispose();
            // Cleared so updateGeoSoundInfo does not try to stop a coroutine that has already
            // finished.
            coroutine = null;
        }
    }
}
