/*
 * Places a map marker from geographic coordinates relative to the map center, and drives its
 * display through a CDisplayMarker and its sound through a lazily built CAudioManager. Physics
 * trigger events with the object named "[location marker]" start, fade or stop playback according
 * to the geosound type, and can show or hide the other markers of the same group. Update replays
 * trigger entries that arrived before the sound was downloaded, refreshes the display when the map
 * scale changes, and repositions the marker every frame. Status is kept as MarkerStatusFlag bits,
 * and two statics are shared by all markers: the message that is currently ducking other sounds
 * and the synchronization wait flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnitySlippyMap.Helpers;
using EVENTS;
using IXNOTOR;

namespace UnitySlippyMap
{
    //
    // Basic marker.
    //
    // Contains geographical location embedded in the gameObject.transform.position.
    //
    // Position is recomputed when the Map center move.
    //
    public class Marker : MonoBehaviour
    {
        /// <summary>
        /// Used as the mute level and as the starting volume before fades or attenuation raise it.
        /// </summary>
        public const float MIN_VOLUME = 0.0001f;

        // Map to estimate object position from its geographical location.
        public Map Map;

        private string markerDoi = string.Empty;

        /// <summary>
        /// Both arrays are kept in step by the coordinate setters; Reposition uses only the metric
        /// EPSG900913 pair.
        /// </summary>
        private double[] coordinatesWGS84 = new double[2] { 0, 0 };
        private double[] coordinatesEPSG900913 = new double[2] { 0, 0 };

        private static GameObject _mapGo;
        /// <summary>
        /// The lookup result is cached in a static field shared by all markers; while "[Map]" is
        /// not found, every access searches again.
        /// </summary>
        protected static GameObject mapGo {
            get {
                if (_mapGo == null) {
                    _mapGo = GameObject.Find("[Map]");
                }
                return _mapGo;
            }
        }

        public string MarkerDoi {
            get {return markerDoi;}
            set {markerDoi = value;}
        }

        public double markerDistance = 0;

        private bool markerLinkedToSoundCourse = false;
        public bool MarkerLinkedToSoundCourse {
            get { return markerLinkedToSoundCourse; }
            set { markerLinkedToSoundCourse = value; }
        }

        private int markerRank = -1;
        public int MarkerRank {
            get { return markerRank;  }
            set { markerRank = value; }
        }

        /// <summary>
        /// Holds a trigger entry that came in before the sound was downloaded or displayed, so that
        /// Update can replay it later.
        /// </summary>
        private bool triggerEnter = false;
        private Collider triggerCollider;

        private bool markerReady = false;
        public bool MarkerReady {
            get { return markerReady; }
            set { markerReady = value; }
        }

        private bool markerSoundReady = false;
        public bool MarkerSoundReady {
            get { return markerSoundReady; }
            set { markerSoundReady = value; }
        }

        private bool inSituOnly = false;
        public bool PlayedOnce = false;

        private float downloadProgress = 0f;
        public float DownloadProgress {
            get { return downloadProgress; }
            set { downloadProgress = value; }
        }

        private bool markerSoundPlaying = false;
        public bool MarkerSoundPlaying {
            get { return markerSoundPlaying; }
            set { markerSoundPlaying = value; }
        }

        private bool toBeDeleted = false;
        public bool ToBeDeleted {
            get { return toBeDeleted; }
            set { toBeDeleted = value; }
        }

        private bool movingMode = false;
        public bool MovingMode {
            get { return movingMode; }
            set { movingMode = value; }
        }

        /// <summary>
        /// Static, so the value is shared by every marker; Play sets the synchronized start
        /// position only when it is false.
        /// </summary>
        static bool waitSynchro = true;
        public static bool WaitSynchro {
            get { return waitSynchro;  }
            set { waitSynchro = value; }
        }
        
        /// <summary>
        /// Bit set of MarkerStatusFlag values, changed through the four methods below.
        /// </summary>
        private uint markerStatus = 0;
        public uint MarkerStatus {
            get { return markerStatus; }
            set { markerStatus = value; }
        }
        public void ResetMarkerStatus() { markerStatus = 0; }
        public void AddMarkerStatus(MarkerStatusFlag flag) { markerStatus |= (uint)flag; }
        public void RemoveMarkerStatus(MarkerStatusFlag flag) { markerStatus &= ~(uint)flag; }
        /// <summary>
        /// True only when every bit of the flag is set: with status 0b0101, flag 0b0001 gives true
        /// and flag 0b0011 gives false.
        /// </summary>
        public bool CheckMarkerStatus (MarkerStatusFlag flag) { return (markerStatus & (uint)flag) == (uint)flag; }
                

        //
        // Marker coordinates.
        // For simplicity, it's better to assign EPSG900913 coordinates except if you have WGS84
        // coordinates at hand.
        //
        public double[] CoordinatesWGS84 {
            get { return coordinatesWGS84; }
            set {
                // Null input, or a pair equal to the current one, is ignored, so no reposition
                // happens. The caller's array is stored as given, so writing to it later bypasses
                // the conversion.
                if (value == null || (coordinatesWGS84[0] == value[0] && coordinatesWGS84[1] == value[1])) {
                    return;
                }
                coordinatesWGS84 = value;
                // convert coordinates to metric
                coordinatesEPSG900913 = GeoHelpers.WGS84ToMeters(coordinatesWGS84[0], coordinatesWGS84[1]);
                // reposition marker
                Reposition();
            }
        }
        public double[] CoordinatesEPSG900913 {
            get { return coordinatesEPSG900913; }
            set {
                // Unlike the WGS84 setter there is no equality check, so every assignment converts
                // and repositions.
                if (value == null) {
                    return;
                }
                coordinatesEPSG900913 = value;
                // convert coordinates to degree
                coordinatesWGS84 = Map.EPSG900913ToWGS84Transform.Transform(coordinatesEPSG900913);
                // reposition marker
                Reposition();
            }
        }

        private bool synchroCountDone = false;
        public bool SynchroCountDone {
            get { return synchroCountDone; }
            set { synchroCountDone = value; }
        }

        public bool isSynchro {
            // Synchronized only when the channel, this marker's Synchro flag and the geosound's
            // sound are all present together.
            get { return CChannel.Instance.isSynchro && CheckMarkerStatus(MarkerStatusFlag.Synchro) && DataMonoGeoSound.hasSound; }
        }

        public bool isStreamLive {
            get { return CheckMarkerStatus(MarkerStatusFlag.StreamLive); }
        }

        //
        // Marker size to be computed from XML description data
        //
        private double radiusInMeters = 0;
        public double RadiusInMeters {
            get { return radiusInMeters; }
            set { radiusInMeters = value; }
        }
        private double widthInMeters = 0;
        public double WidthInMeters {
            get { return widthInMeters; }
            set { widthInMeters = value; }
        }
        private double heightInMeters = 0;
        public double HeightInMeters {
            get { return heightInMeters; }
            set { heightInMeters = value; }
        }
        private double orientationInDegree = 90;
        public double OrientationInDegree {
            get { return orientationInDegree; }
            set { orientationInDegree = value; }
        }
        private IXNOTOR.GeoSoundShapeType shapeType = IXNOTOR.GeoSoundShapeType.circle;
        public IXNOTOR.GeoSoundShapeType ShapeType {
            get { return shapeType; }
            set { shapeType = value; }
        }
        private IXNOTOR.GeoSoundType geoSoundType = IXNOTOR.GeoSoundType.None;
        public IXNOTOR.GeoSoundType GeoSoundType {
            get { return geoSoundType; }
            set {  geoSoundType = value; }
        }

        private Transform _geoSoundTransform = null;
        public Transform GeoSoundTransform {
            get {
                if (_geoSoundTransform == null) {
                    // Cached only once the child is found; while it is missing, every access
                    // searches again.
                    _geoSoundTransform = this.transform.FindChild("GEOSOUND(Clone)");
                }
                return _geoSoundTransform;
            }
        }


        private Transform soundSourceTransform = null;
        public Transform SoundSourceTransform {
            get {
                if (soundSourceTransform == null) {
                    soundSourceTransform = this.transform.FindChild("soundSource");
                }
                return soundSourceTransform;
            }
        }

        private static float crossFadeDuration = 3.0f;
        private static float geosoundFadeDuration = 3.0f;
        /// <summary>
        /// Beacons ("balise") use the cross-fade duration and all other types use the geosound
        /// duration; both default to 3 seconds.
        /// </summary>
        private float FadeDuration {
            get {
                if (geoSoundType == IXNOTOR.GeoSoundType.balise) {
                    return crossFadeDuration;
                } else {
                    return geosoundFadeDuration;
                }
            }
        }
        /// <summary>
        /// Values outside 1 to 5 seconds are ignored without notice, for example 0.5 leaves the
        /// previous duration unchanged.
        /// </summary>
        public static float CrossFadeDuration { set { if (value >= 1.0f && value <= 5.0f) crossFadeDuration = value; } }
        public static float GeoSoundFadeDuration { set { if (value >= 1.0f && value <= 5.0f) geosoundFadeDuration = value; } }

        private CDataMonoGeoSound dataMonoGeoSound = null;

        public CDataMonoGeoSound DataMonoGeoSound {
            get {
                if (dataMonoGeoSound == null && gameObject != null && gameObject.GetComponent<CDataMonoGeoSound>() != null) {
                    dataMonoGeoSound = gameObject.GetComponent<CDataMonoGeoSound>();
                }
                return dataMonoGeoSound;
            }
        }

        
        private CDataGroup group = null;
        public CDataGroup Group {
            get {
                return group;
            }
            set {
                group = value;
            }
        }

        public bool IsPlaying() { return AudioManager != null && AudioManager.IsPlaying(); }
        public float PlayingSoundVolume { get { return (AudioManager != null ? AudioManager.GetPlayingSoundVolume() : 0f); } }

        // marker display
        bool markerDisplayed = false;

        private CDisplayMarker displayMarker = null;
        public void PlayBlinkEffect() {
            // This uses the field directly, which Start sets and OnDestroy clears, not the lazily
            // creating property.
            displayMarker.PlayBlinkEffect();
        }
        protected CDisplayMarker DisplayMarker {
            get {
                if (displayMarker == null && !flagDestroying) {
                    displayMarker = new CDisplayMarker(gameObject, this);
                }
                return displayMarker;
            }
        }
        
        // marker music
        AudioSource markerAudioSource = null;

        private CAudioManager audioManager = null;
        /// <summary>
        /// Built only once the marker is ready: a live stream uses the geosound's stream URL,
        /// otherwise the AudioSource on the "soundSource" child is used. If neither is available
        /// the result stays null and is retried on each access, which is why callers check for
        /// null.
        /// </summary>
        public CAudioManager AudioManager {
            get {
                if (MarkerReady && audioManager == null && !flagDestroying) {
                    if (isStreamLive) {
                        audioManager = new CAudioManager(gameObject, this, DataMonoGeoSound.streamurl);
                    } else if ((markerAudioSource = SoundSourceTransform.GetComponent<AudioSource>()) != null) {
                        audioManager = new CAudioManager(gameObject, this, markerAudioSource);
                    }
                }
                return audioManager;
            }
        }

        private static GameObject _locationMarker = null;
        private GameObject locationMarker {
            get {
                if (_locationMarker == null) {
                    // Cached in a static field, so all markers share one lookup of the player's
                    // location marker.
                    _locationMarker = GameObject.Find("[location marker]");
                }
                return _locationMarker;
            }
        }

        bool flagDestroying = false;
        public void OnDestroy() {
            // The flag is set first so that the AudioManager getter below cannot build a new
            // manager just to stop it.
            flagDestroying = true;
            displayMarker = null;
            if (AudioManager != null)
                AudioManager.StopAudioManager();
        }

        void OnApplicationFocus(bool hasFocus) {
            if (!flagDestroying) {
                // Resumes a stream that was still flagged as playing when the application regains
                // focus.
                if (hasFocus && AudioManager != null && AudioManager.IsStreamPlaying) {
                    AudioManager.Play();
                }
            }
        }

        void Start () {
            // Update reads this field directly, so it relies on Start running before the first
            // Update.
            displayMarker = new CDisplayMarker(gameObject, this);
        }

        protected void Update() {
            // Waits only while the marker is both not ready and not fully downloaded; a completed
            // download lets the rest run even if the marker is not yet ready.
            if (!markerReady && downloadProgress < 1f) {
                return;
            }

            if (markerReady && !markerDisplayed) {
                markerDisplayed = true;
                // Runs once, on the first frame after the marker becomes ready.
                displayMarker.InitPlayingColorAndShape();
            }

            if (CheckMarkerStatus(MarkerStatusFlag.Hidden)) {
                // An inactive GameObject gets no Update calls, so a hidden marker can only be
                // shown again from outside, for example by a trigger_show group in another
                // marker's OnTriggerEnter.
                gameObject.SetActive(false);
                GeoSoundTransform.gameObject.SetActive(false);
                return;
            }

            if (triggerEnter && downloadProgress == 1f && displayMarker.MarkerDisplayed) {
                // Replays the deferred entry once the sound is downloaded and the marker is
                // displayed.
                OnTriggerEnter(triggerCollider);
                triggerEnter = false;
            }
            if (gameObject.transform.localScale.x != Map.HalfMapScale) { // update only when necessary (zoom actions)
                // Only for non-owners does the InSitu flag restrict triggering; owners always get
                // inSituOnly set to false.
                if (!CUserRights.IsOwner(DataMonoGeoSound)) {
                    displayMarker.UpdateOwnerMark(); // No owner mark in my  geosoundDisplay
                    inSituOnly = CheckMarkerStatus(MarkerStatusFlag.InSitu);
                } else { // is Owner of the GeoSound
                    inSituOnly = false;
                }
                displayMarker.UpdateBorneDisplayed(false);
                displayMarker.UpdatePlayingColor();
                displayMarker.ShowMarker(this);
                displayMarker.UpdateDisplayedMarker();
                displayMarker.UpdateLinkedToSoundCourseStatus();

                if (displayMarker.GeoSoundTransform != null && markerDisplayed) {
                    if (!CChannel.Instance.isSoundCourse) {
                        displayMarker.UpdateMarkerRank();
                    }
                    // Fading and attenuation advance only on frames where the scale check above
                    // passes.
                    UpdateFade();
                    UpdateAttenuation();
                }
            }
            // The map center can move at any time, so the position is recomputed every frame.
            Reposition();
            displayMarker.UpdateLoadingScale();
            displayMarker.UpdateSelectFromMapMode();
        }

        bool fading = false;
        float fadeCpt;
        float fadeInitVol;
        float fadeFinalVol;
        

        void UpdateFade() {
            if (AudioManager != null && fading) {
                if (fadeCpt >= FadeDuration) {
                    AudioManager.SetVolume(fadeFinalVol);
                    fading = false;
                } else {
                    // Linear fade, for example from 0 to 1 over 3 seconds: at fadeCpt 1.5 the
                    // volume is 0.5. The last step sets the exact final volume.
                    AudioManager.SetVolume(Mathf.Lerp(fadeInitVol, fadeFinalVol, fadeCpt / FadeDuration));
                    fadeCpt += Time.deltaTime;
                }
            }
        }

        // Update volume attenuation for surrounding sound.
        public AnimationCurve attenuationCurve;

        void onEndAudioTriggered() {
            // Marking the end as handled keeps UpdateAttenuation from scheduling it again until
            // playlist mode is turned off.
            endAudioTriggeredOnce = true;
            endAudioTriggered = false;
            Play(false);
            CEvents.instance.Raise(new GameEvent(GameEventType.PlayListNextGeoSound, "CLayoutFooter"));
        }

        void onWormHoleTriggered() {
            Play(false);
            // Stops this sound and requests the wormhole's target channel; switchChannelDelegate
            // receives the result.
            IXNOTOR.CChannel.Instance.getChannel(DataMonoGeoSound.wormhole_channeldoi, switchChannelDelegate);
        }

        void switchChannelDelegate(List<CDataChannel> channels) {
            // Does nothing on a getChannel error or an empty list; otherwise only the first
            // channel is used.
            if ((!CError.Instance.IsError("getChannel")) && (channels.Count > 0)) {
                foreach (CDataChannel channel in channels) {
                    CChannel.Instance.CurrentChannel = channel;
                    break;
                }
                CChannel.Instance.SetCurrentChannel(CChannel.Instance.CurrentChannel, false);
            }
        }

        private float getWorldDistanceFromSoundSource() {
            return Vector3.Distance(locationMarker.transform.position, this.transform.position);
        }

        private float getWorldMarkerRadius() {
            SphereCollider sphere;
            BoxCollider box;
            // Circles use the sphere radius. Other shapes use half the x-z diagonal of the box: a
            // 6 by 8 box gives 10 / 2 = 5. Collider radius and size are local values, so they are
            // multiplied by the marker's world scale to compare with world distances.
            if (ShapeType == GeoSoundShapeType.circle) {
                sphere = GetComponent<SphereCollider>();
                // Assumes a SphereCollider for circles and a BoxCollider for the other shapes.
                return sphere.radius * transform.lossyScale.x;
            } else {
                box = GetComponent<BoxCollider>();
                Vector3 boundsSize = Vector3.Scale(box.size, transform.lossyScale);
                return (float)Math.Sqrt(Math.Pow(boundsSize.x, 2) + Math.Pow(boundsSize.z, 2)) / 2;

            }
        }

        private bool endAudioTriggered = false; // allow to make trivial launch just once
        private bool endAudioTriggeredOnce = false; // transtype from preceding to indicate that the end of the playing has been launched

        /// <summary>
        /// Limits OnTriggerStay to a single replay of OnTriggerEnter; it is set for beacons on play
        /// and cleared on exit for continuous types.
        /// </summary>
        private bool flagOnce = false;
        void UpdateAttenuation() {
            if (!IXNOTOR.IxnoTor.Instance.PlayListMode) {
                endAudioTriggeredOnce = false; // reset endAudioTriggered status when turning to false playListmode
            }
            if (AudioManager != null && AudioManager.IsPlaying()) {
                if (IXNOTOR.IxnoTor.Instance.PlayListMode && !endAudioTriggeredOnce && !endAudioTriggered) {
                    endAudioTriggered = true;
                    // In playlist mode the end is scheduled for the remaining play time: a
                    // duration of 120 s with time at 30 s gives 90 s.
                    Invoke("onEndAudioTriggered", (float)(DataMonoGeoSound.duration - AudioManager.time));
                }

                if(geoSoundType == GeoSoundType.message) {
                    // While a message plays, it is recorded in the shared static so that other
                    // markers lower their volume.
                    messagePlaying = this;
                }

                if (CheckMarkerStatus(MarkerStatusFlag.Mute)) {
                    AudioManager.SetVolume(MIN_VOLUME);
                    // A muted sound is kept at MIN_VOLUME, and it is also paused when the
                    // application stops sound globally.
                    if (CApplication.isStopSound) AudioManager.Pause();
                } else {
                    float radius = 0f;
                    float distance = 0f;
                    // Stereo, None and binaural sounds fade with distance: volume =
                    // attenuationCurve(t) times the geosound volume.
                    if(geoSoundType == IXNOTOR.GeoSoundType.stereo || geoSoundType == GeoSoundType.None || geoSoundType == IXNOTOR.GeoSoundType.binaural) {
                        float t = 0f;
                        radius = getWorldMarkerRadius();
                        distance = getWorldDistanceFromSoundSource();
                        t = 1 - (distance / radius);
                        float volume = attenuationCurve.Evaluate(t) * (float)DataMonoGeoSound.volume;
                        AudioManager.SetVolume(volume);
                    } else {
                        if (AudioManager != null && !fading) {
                            // Synchronized ambient or zone sounds are gated, at full volume inside
                            // the radius and silent outside; other types get their set volume.
                            // Nothing changes while a fade is running.
                            if (isSynchro && (geoSoundType == IXNOTOR.GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone)) { 
                                radius = getWorldMarkerRadius();
                                distance = getWorldDistanceFromSoundSource();
                                if (distance > radius) {
                                    AudioManager.SetVolume(0);
                                } else {
                                    AudioManager.SetVolume((float)DataMonoGeoSound.volume);
                                }
                            } else {
                                AudioManager.SetVolume((float)DataMonoGeoSound.volume);
                            }
                        }
                    }

                    if (geoSoundType != IXNOTOR.GeoSoundType.message) {
                        if (messagePlaying != null) {
                            // Ducks other sounds to 20 percent of their computed volume while a
                            // message is playing, so 0.8 becomes 0.16.
                            AudioManager.SetVolume(AudioManager.GetVolume() * 0.2f);
                        }
                    }
                }
            } else {
                // When the message marker is no longer playing, it releases the duck.
                if (geoSoundType == IXNOTOR.GeoSoundType.message && messagePlaying == this) {
                    messagePlaying = null;
                }
            }
        }

        static Marker messagePlaying = null;

        void OnTriggerStay(Collider collider) {
            // Covers the player already standing inside the trigger when the marker is displayed
            // or stopped; flagOnce allows just one replay.
            if (!flagOnce && collider.gameObject.name == "[location marker]" && displayMarker.MarkerDisplayed) {
                if (!this.IsPlaying()) {
                    flagOnce = true;
                    OnTriggerEnter(collider);
                }
            }
        }

        private int compt = 0;

        void OnTriggerEnter (Collider collider) {
            if (collider.gameObject.name == "[location marker]" && displayMarker.MarkerDisplayed) {
                // InSitu-only or hidden markers ignore entries only when the location is set
                // manually.
                if (inSituOnly || CheckMarkerStatus(MarkerStatusFlag.Hidden)) {
                    if (IxnoTor.Instance.GetComponent<CLocation>().Manual) {
                        return;
                    }
                }

                if (downloadProgress < 1f || !displayMarker.MarkerDisplayed) {
                    // Defers the entry: Update replays it with the stored collider, and loading
                    // starts here if the download is incomplete.
                    triggerEnter = true;
                    triggerCollider = collider;
                    if (downloadProgress < 1f) {
                        GetComponent<CMarkerSoundLoader>().LoadSound();
                    }
                    return;
                } else {

                    // With the Trigger flag, every other item of the group is shown or hidden
                    // according to the group type; other group types change nothing.
                    if (CheckMarkerStatus (MarkerStatusFlag.Trigger)) {
                        foreach (KeyValuePair<string, CDataGroupItem> item in group.items) {
                            if (DataMonoGeoSound.doi != item.Key) {
                                Marker marker = CGeoSoundMarker.SearchGeoSoundMarker (item.Key);
                                if (marker != null) {
                                    switch (group.type) {
                                    case GroupType.trigger_show:
                                        marker.RemoveMarkerStatus (MarkerStatusFlag.Hidden);
                                        marker.gameObject.SetActive (true);
                                        marker.GeoSoundTransform.gameObject.SetActive (true);
                                        break;
                                    case GroupType.trigger_hide:
                                        marker.AddMarkerStatus (MarkerStatusFlag.Hidden);
                                        marker.Play (false);
                                        marker.gameObject.SetActive (false);
                                        marker.GeoSoundTransform.gameObject.SetActive (false);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Continuous types always (re)start; messages and beacons start only when
                    // idle, and a beacon that is fading out is started again.
                    if (geoSoundType == IXNOTOR.GeoSoundType.stereo || geoSoundType == GeoSoundType.None || geoSoundType == IXNOTOR.GeoSoundType.binaural ||
                        geoSoundType == IXNOTOR.GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone ||
                        (geoSoundType == IXNOTOR.GeoSoundType.message && (!IsPlaying())) ||
                        (geoSoundType == IXNOTOR.GeoSoundType.balise && (!IsPlaying())) ||
                        (geoSoundType == IXNOTOR.GeoSoundType.balise && IsPlaying() && fading)) {
                        // Only unsynchronized ambient and zone sounds fade in.
                        bool fade = ((!isSynchro && (geoSoundType == GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone)) ? true : false);
                        Play(true, fade);
                        CGeoSound.Instance.SetCurrentPlayingGeoSound(DataMonoGeoSound, this);
                        if(geoSoundType == IXNOTOR.GeoSoundType.balise) {
                            flagOnce = true;
                        }
                        if (CheckMarkerStatus(MarkerStatusFlag.WormHole) && DataMonoGeoSound.wormhole_channeldoi != string.Empty) { // launch geosound navigation mode, triggered by wormhole
                            // The channel switch is scheduled to run after the geosound's full
                            // duration.
                            Invoke("onWormHoleTriggered", (float)DataMonoGeoSound.duration);
                        }
                    }
                    
                    if (geoSoundType == IXNOTOR.GeoSoundType.balise) {
                        // A beacon flagged Once returns here while it is not playing, so it does
                        // not silence the others.
                        if (CheckMarkerStatus(MarkerStatusFlag.Once) && !IsPlaying()) {
                            return;
                        }
                        if (mapGo != null) {
                            foreach (Transform obj in mapGo.transform) {
                                // Matching by name also skips any other child named like this
                                // marker.
                                if (obj.name != "[location marker]" && obj.name != "OSM" && obj.name != transform.name) { // ignores my location marker, osm service, and me
                                    Marker otherMarker = obj.GetComponent<Marker>();
                                    CDataMonoGeoSound otherDataMonoGeoSound = obj.GetComponent<CDataMonoGeoSound>();
                                    if (otherMarker != null && otherDataMonoGeoSound != null) {
                                        if (otherMarker.IsPlaying() && otherDataMonoGeoSound.geoSoundType == IXNOTOR.GeoSoundType.balise) {
                                            // Fades out every other beacon that is currently
                                            // playing, so only one beacon is heard at a time.
                                            otherMarker.Play(false, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        void OnTriggerExit(Collider collider) {
            if (collider.gameObject.name == "[location marker]" && displayMarker.MarkerDisplayed) {
                // Clears any deferred entry. Beacons and messages keep playing after exit;
                // continuous types stop unless playlist mode is on.
                triggerEnter = false;
                if (geoSoundType == IXNOTOR.GeoSoundType.stereo || geoSoundType == GeoSoundType.None || geoSoundType == IXNOTOR.GeoSoundType.binaural ||
                    geoSoundType == IXNOTOR.GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone) {
                    flagOnce = false;
                    bool fade = ((geoSoundType == GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone) ? true : false);
                    if(!IXNOTOR.IxnoTor.Instance.PlayListMode) Play(false, fade);
                }
            }
        }

        void historyActionDelegate(Dictionary<string, object> j) {
            CError.Instance.ResetError("createUserHistory");
        }

        void geosoundActionDelegate(string action, Dictionary<string, object> j) {
            CError.Instance.ResetError(action);
        }

        /// <summary>
        /// Returns this so calls can be chained; with no audio manager it does nothing.
        /// </summary>
        public Marker SetVolume(float volume) {
            if (AudioManager != null) {
                AudioManager.SetVolume(volume);
            }
            return this;
        }

        /// <summary>
        /// Does nothing without an audio manager that has a source. Starting sets volume and
        /// spatial blend per type, then either fades toward 1 from the current volume or, without a
        /// fade, zeroes some types so that UpdateAttenuation sets their level. Stopping with a fade
        /// lowers the volume to 0 and calls Stop after FadeDuration.
        /// </summary>
        public Marker Play(bool play, bool fade = false) {
            if (AudioManager != null && AudioManager.HasAudioSource()) {
                if (play) {

                    // A marker flagged Once never starts again after its first play.
                    if (CheckMarkerStatus(MarkerStatusFlag.Once) && PlayedOnce) {
                        return this;
                    }

                    if (geoSoundType == GeoSoundType.stereo) {
                        AudioManager.SetVolume(MIN_VOLUME);
                        AudioManager.SetSpatialBlend(1f);
                    } else if (geoSoundType == GeoSoundType.binaural) {
                        AudioManager.SetSpatialBlend(1f);
                    } else if (geoSoundType == GeoSoundType.None || geoSoundType == GeoSoundType.ambient || geoSoundType == GeoSoundType.zone) {

                        AudioManager.SetVolume(MIN_VOLUME);
                        AudioManager.SetSpatialBlend(0f);
                    } else if (geoSoundType == IXNOTOR.GeoSoundType.balise || geoSoundType == GeoSoundType.message) {
                        AudioManager.SetVolume(1.0f);
                        AudioManager.SetSpatialBlend(0.0f);
                    }
                    

                    if (fade) {
                        fading = true;
                        fadeCpt = 0;
                        fadeInitVol = AudioManager.GetVolume();
                        fadeFinalVol = 1f;
                    } else {
                        fading = false;
                            
                            if(geoSoundType == GeoSoundType.stereo || geoSoundType == GeoSoundType.None || geoSoundType == IXNOTOR.GeoSoundType.ambient || geoSoundType == IXNOTOR.GeoSoundType.zone || geoSoundType == IXNOTOR.GeoSoundType.message) {
                                AudioManager.SetVolume(0);
                            }
                    }

                    // Cancels a pending delayed Stop from an earlier fade-out, so a marker entered
                    // again is not cut off while fading in.
                    CancelInvoke("Stop");
                    // Playback really starts only when idle and outside playlist mode.
                    // Synchronized sounds set their position from Time.time, the seconds since
                    // startup.
                    if ((!AudioManager.IsPlaying()) && !IxnoTor.Instance.PlayListMode) {
                        if (isSynchro && !waitSynchro) {
                            AudioManager.time = Time.time;
                        }
                        if(AudioManager.Play()) {
                            markerSoundPlaying = true;
                            if (CUser.Instance.IsConnected) { // update only if a user is connected : otherwise there is no auth token and the request fails
                                CUserHistory.Instance.createUserHistoryPlayed(markerDoi, historyActionDelegate);
                            }
                            // The play count is updated only when playback actually started.
                            CGeoSound.Instance.incGeoSoundPlay(markerDoi, geosoundActionDelegate);
                        }
                    }
                    // Set even when nothing new was started, for example when the sound was
                    // already playing.
                    PlayedOnce = true;
                } else {
                    if (fade) {
                        fading = true;
                        fadeCpt = 0;
                        fadeInitVol = AudioManager.GetVolume();
                        fadeFinalVol = 0f;
                        Invoke("Stop", FadeDuration);
                    } else {
                        markerSoundPlaying = false;
                        AudioManager.Stop();
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Also called by name from Invoke after a fade-out, so renaming it breaks delayed stops.
        /// </summary>
        public void Stop() {
            markerSoundPlaying = false;
            AudioManager.Stop();
        }
        public void Pause() {
            AudioManager.Pause();
        }


        //
        // Compute the new x/y coordinate of the marker.
        //
        void Reposition () {
            // Metric offset from the map center; world x comes from EPSG x and world z from EPSG
            // y, with y fixed just above the map plane. An offset of (2000, -500) m with a
            // multiplier of 0.001 gives (2, 0.001, -0.5).
            double[] xy = new double[2] {
                coordinatesEPSG900913[0] - Map.CenterEPSG900913[0],
                coordinatesEPSG900913[1] - Map.CenterEPSG900913[1],
            };
            // detect Prime meridian
            double absCenterX = xy[0];
            if (absCenterX < 0) {
                absCenterX = -absCenterX;
            }
            // An offset larger than half the Earth's circumference C is shifted by one C towards
            // zero. For example, -0.75C becomes 0.25C and 0.75C becomes -0.25C.
            if (absCenterX > GeoHelpers.HalfEarthCircumference) {
                xy[0] += xy[0] < 0 ? GeoHelpers.EarthCircumference : -GeoHelpers.EarthCircumference;
            }

            gameObject.transform.position = new Vector3(
                xy[0] != 0 ? (float)xy[0] * Map.ScaleMultiplier : 0,
                0.001f,
                xy[1] != 0 ? (float)xy[1] * Map.ScaleMultiplier : 0
            );
        }

        /// <summary>
        /// Adds the map's world position to the current position, so each call shifts the marker
        /// again; the next Reposition in Update overwrites the position.
        /// </summary>
        public virtual void UpdateMarker () {
            Vector3 mapPos = Map.gameObject.transform.position;
            if (mapPos != Vector3.zero) {
                gameObject.transform.position += mapPos;
                
            }
        }
    }
}
