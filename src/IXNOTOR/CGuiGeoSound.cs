using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CGuiGeoSound : CGui
	{
		public static float MarkerRefreshPeriod = SettingsManager.GetValueFloat(Settings.MAP_MARKER_REFRESHPERIOD);
		private static float soundLoadingDistance = SettingsManager.GetValueFloat(Settings.MAP_MARKER_SOUNDLOADINGDISTANCE);
		// Metres around the listener whose geosounds get a marker.
		private const float areaRadius = 1000f;
		private const double newGeoSoundRadius = 20;

		public bool MarkerDirty = false;
		// t = 1 at the centre, 0 at the edge, below 0 outside -> volume factor.
		public AnimationCurve attenuationCurve;
		public int nbSynchroGeoSound = 0;

		// The geosound shown in the geosound panel (CGuiFlatGeoSound).
		private CDataMonoGeoSound currentMonoGeoSound;
		public CDataMonoGeoSound CurrentMonoGeoSound { get { return currentMonoGeoSound; } set { currentMonoGeoSound = value; } }

		// The first listing waits for MarkerDirty (the channel is in), then one every MarkerRefreshPeriod.
		private float nextRefreshTime = float.MaxValue;
		// Channel of the listing waiting for its reply (one at a time: the reply slot is shared).
		private string listingChannelDoi = null;
		// Traces: markers whose sound is loaded, markers playing.
		private HashSet<string> loadedSounds = new HashSet<string>();
		private HashSet<string> playingSounds = new HashSet<string>();
		// Markers made from the listings (an imported SD scene's markers are not the listing's to remove).
		private HashSet<string> listedMarkers = new HashSet<string>();

		void Awake() {
			if (attenuationCurve == null)
				attenuationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		}

		void Update() {
			if ((MarkerDirty || Time.time >= nextRefreshTime) && listingChannelDoi == null && !ixnoTor.SelectChannelMode && !ixnoTor.SelectApplicationMode)
				RefreshMarkers();
			UpdateSoundLoading();
		}

		private void RefreshMarkers() {
			MarkerDirty = false;
			nextRefreshTime = Time.time + MarkerRefreshPeriod;
			listingChannelDoi = CChannel.Instance.CurrentChannel.doi;
			CDataGeoLocation around = new CDataGeoLocation();
			around.latitude = (float)Map.Instance.GetLocationMarkerLatitude();
			around.longitude = (float)Map.Instance.GetLocationMarkerLongitude();
			around.radius = areaRadius;
			CGeoSound.Instance.ListGeoSoundInArea(null, ListGeoSoundDelegate, listingChannelDoi, around);
		}

		private void ListGeoSoundDelegate(string action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo) {
			string channelDoi = listingChannelDoi;
			listingChannelDoi = null;
			if (guiError.CheckAndDisplayError(action))
				return;
			// The channel changed while listing: list again for the new one.
			if (channelDoi != CChannel.Instance.CurrentChannel.doi) {
				MarkerDirty = true;
				return;
			}
			Dictionary<string, CDataGeoSound> listed = new Dictionary<string, CDataGeoSound>();
			foreach (CDataGeoSound geo in geoSounds)
				listed[geo.doi] = geo;
			int created = 0, updated = 0, removed = 0;
			foreach (string doi in new List<string>(listedMarkers)) {
				if (!listed.ContainsKey(doi)) {
					RemoveMarker(doi);
					removed++;
				}
			}
			foreach (CDataGeoSound geo in listed.Values) {
				Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(geo.doi);
				if (marker == null) {
					CGeoSoundMarker.Instance.CreateGeoSoundMarker(geo);
					listedMarkers.Add(geo.doi);
					created++;
				} else if (Changed(marker.DataMonoGeoSound, geo)) {
					CGeoSoundMarker.Instance.UpdateMarkerData(marker, geo);
					updated++;
				}
			}
			Debug.Log("CGuiGeoSound: channel " + channelDoi + ", " + geoSounds.Count + " geosounds around the listener: " + created + " markers created, " + updated + " updated, " + removed + " removed");
			if (created + updated > 0)
				CGroup.Instance.loadGroup(channelDoi, LoadGroupDelegate);
			if (created > 0 && CChannel.Instance.isSoundCourse)
				StartCoroutine(DisplaySoundCoursePath());
			if (Marker.WaitSynchro && CChannel.Instance.isSynchro) {
				int waiting = nbSynchroGeoSound;
				foreach (Marker marker in Map.Instance.GeoMarkers.Values) {
					if (marker.isSynchro && !marker.SynchroCountDone) {
						marker.SynchroCountDone = true;
						nbSynchroGeoSound++;
						marker.GetComponent<CMarkerSoundLoader>().LoadSound();
					}
				}
				if (waiting == 0 && nbSynchroGeoSound > 0)
					Globals.waiting.SetWaitingMessage("Chargement en cours...").OpenWaitingPanel(false);
			}
		}

		private void LoadGroupDelegate(string action, Dictionary<string, CDataGroup> groups) {
			Debug.Log("CGuiGeoSound: " + groups.Count + " groups in channel");
		}

		// Fields that change with views and plays, not with the geosound.
		private static readonly string[] counters = { "nbviews", "historyDoi", "history_creationdate" };

		// Any other public field of the listed data that differs from the marker's.
		private static bool Changed(CDataMonoGeoSound mono, CDataGeoSound geo) {
			foreach (FieldInfo field in typeof(CDataGeoSound).GetFields()) {
				FieldInfo monoField = typeof(CDataMonoGeoSound).GetField(field.Name);
				if (monoField != null && Array.IndexOf(counters, field.Name) < 0 && !object.Equals(monoField.GetValue(mono), field.GetValue(geo)))
					return true;
			}
			return false;
		}

		// Loads the sounds of markers within the loading distance of the listener, unloads the others (synchro sounds stay).
		private void UpdateSoundLoading() {
			if (Map.Instance.GeoMarkers.Count == 0)
				return;
			double latitude = Map.Instance.GetLocationMarkerLatitude();
			double longitude = Map.Instance.GetLocationMarkerLongitude();
			foreach (Marker marker in Map.Instance.GeoMarkers.Values) {
				CMarkerSoundLoader loader = marker.GetComponent<CMarkerSoundLoader>();
				CDataMonoGeoSound geo = marker.DataMonoGeoSound;
				marker.markerDistance = GeoHelpers.ComputeDistance(latitude, longitude, geo.latitude, geo.longitude) - geo.radius;
				if (marker.markerDistance <= soundLoadingDistance)
					loader.LoadSound();
				else if (!marker.isSynchro && (marker.MarkerSoundReady || loader.IsDownloading))
					loader.UnLoadSound();
				Trace(loadedSounds, marker.MarkerDoi, marker.MarkerSoundReady, "sound loaded", "sound unloaded");
				Trace(playingSounds, marker.MarkerDoi, marker.IsPlaying(), "playing", "stopped");
			}
		}

		private static void Trace(HashSet<string> set, string doi, bool state, string on, string off) {
			if (state == set.Contains(doi))
				return;
			if (state)
				set.Add(doi);
			else
				set.Remove(doi);
			Debug.Log("CGuiGeoSound: " + doi + " " + (state ? on : off));
		}

		private void RemoveMarker(string doi) {
			listedMarkers.Remove(doi);
			Marker marker;
			if (!Map.Instance.GeoMarkers.TryGetValue(doi, out marker))
				return;
			Map.Instance.GeoMarkers.Remove(doi);
			Map.Instance.Markers.Remove(marker);
			loadedSounds.Remove(doi);
			playingSounds.Remove(doi);
			Destroy(marker.gameObject);
		}

		public void FreeMarkers() {
			foreach (string doi in new List<string>(Map.Instance.GeoMarkers.Keys))
				RemoveMarker(doi);
			CDisplaySoundCourseMarker.ClearGeoMarkers();
			nbSynchroGeoSound = 0;
			Debug.Log("CGuiGeoSound: markers freed");
		}

		private IEnumerator DisplaySoundCoursePath() {
			// The path waits for markers that have started: they start on the next frame.
			yield return null;
			yield return CDisplaySoundCourseMarker.DisplaySoundCoursePath(Map.Instance.GeoMarkers.Count);
		}

		public void ResetSoundCoursePath() {
			CDisplaySoundCourseMarker.SoundCourseDisplayed = false;
			StartCoroutine(DisplaySoundCoursePath());
		}

		// A new geosound for the signed-in user where the listener stands.
		public void CreateGeoSound() {
			CDataGeoSound geo = CGeoSound.Instance.CreateDefaultGeoSoundData(Map.Instance.GetLocationMarkerLatitude(), Map.Instance.GetLocationMarkerLongitude(), newGeoSoundRadius);
			CGeoSound.Instance.createGeoSound(geo, CreateGeoSoundDelegate);
		}

		private void CreateGeoSoundDelegate(string action, Dictionary<string, object> j) {
			if (guiError.CheckAndDisplayError(action))
				return;
			Debug.Log("CGuiGeoSound: geosound created");
			MarkerDirty = true;
		}

		public void OpenGeoSoundPanel(dfControl control, GeoSoundPanelDelegate callBack) {
			CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(control.Parent.GetComponent<CDataMonoGeoSound>());
			StartCoroutine(CallBackOnClose(callBack));
		}

		// The caller gets the geosound's data when the geosound panel closes.
		private IEnumerator CallBackOnClose(GeoSoundPanelDelegate callBack) {
			while (CGuiFlatGeoSound.Instance.goPanel.activeSelf)
				yield return null;
			callBack(new CDataGeoSound().Init<CDataMonoGeoSound, CDataGeoSound>(currentMonoGeoSound));
		}
	}
}
