// Stand-in of the UnitySlippyMap library: the Map (centre, zoom, markers, location marker, "OSM" tile layer; no tile is fetched or drawn).
using System;
using System.Collections.Generic;
using UnityEngine;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace UnitySlippyMap {
	// World units are ground metres at the latitude of the map centre: a marker sits at its EPSG:900913 offset from
	// the centre (x east, z north) times ScaleMultiplier = cos(centre latitude). A tile's world width is
	// TileResolution * RoundedMetersPerPixel * Map_TileScale, so the app's zone scale (CDisplayMarker) comes out in metres.
	public class Map : MonoBehaviour {
		private static Map instance;
		public static Map Instance {
			get {
				if (instance == null) {
					new GameObject("[Map]").AddComponent<Map>();
				}
				return instance;
			}
		}

		private static readonly MathTransform WGS84ToEPSG900913Transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WebMercator).MathTransform;
		public static readonly MathTransform EPSG900913ToWGS84Transform = WGS84ToEPSG900913Transform.Inverse();

		private const float MinZoom = 3f;

		public List<Marker> Markers = new List<Marker>();
		public Dictionary<string, Marker> GeoMarkers = new Dictionary<string, Marker>();
		public GameObject MapLight;
		public bool IsDirty = true;

		private LocationMarker locationMarker;
		private List<Marker> pausedMarkers = new List<Marker>();
		private GameObject osm;
		private GameObject tile;
		private double[] centerWGS84 = new double[] { 0, 0 };
		private double[] centerEPSG900913 = new double[] { 0, 0 };
		private float scaleMultiplier = 1f;
		private float currentZoom = 16f;

		public double[] CenterEPSG900913 { get { return centerEPSG900913; } }
		public float ScaleMultiplier { get { return scaleMultiplier; } }
		public int RoundedZoom { get { return (int)Math.Floor(currentZoom + 0.5f); } }
		public float TileResolution { get { return 256f; } }
		public float RoundedMetersPerPixel { get { return (float)(GeoHelpers.EarthCircumference / (TileResolution * Math.Pow(2, RoundedZoom))); } }
		public float HalfMapScale { get { return (float)(GeoHelpers.EarthCircumference / Math.Pow(2, currentZoom) * scaleMultiplier / 2); } }

		public double[] CenterWGS84 {
			get { return centerWGS84; }
			set {
				if (value[0] == centerWGS84[0] && value[1] == centerWGS84[1]) {
					return;
				}
				centerWGS84 = new double[] { value[0], value[1] };
				centerEPSG900913 = WGS84ToEPSG900913Transform.Transform(centerWGS84);
				scaleMultiplier = (float)Math.Cos(value[1] * Math.PI / 180.0);
				RepositionMarkers();
				UpdateTiles();
				IsDirty = true;
			}
		}

		private void Awake() {
			instance = this;
			gameObject.name = "[Map]";
			osm = new GameObject("OSM");
			osm.transform.parent = transform;
			MapLight = new GameObject("[Map Light]");
			MapLight.transform.parent = transform;
			MapLight.AddComponent<Light>();
			UpdateTiles();
		}

		private void Update() {
			IsDirty = false;
		}

		// Positive steps zoom out (CLayoutZoom).
		public void Zoom(float delta) {
			ZoomTo(currentZoom - delta);
		}

		public void ZoomTo(float zoom) {
			currentZoom = Mathf.Clamp(zoom, MinZoom, IXNOTOR.SettingsManager.GetValueFloat(IXNOTOR.Settings.MAP_MAXZOOM));
			UpdateTiles();
			IsDirty = true;
		}

		public T CreateMarker<T>(string name, double[] coordinatesWGS84, GameObject go) where T : Marker {
			GameObject markerObject = new GameObject(name);
			markerObject.transform.parent = transform;
			go.transform.parent = markerObject.transform;
			go.transform.localPosition = Vector3.zero;
			T marker = markerObject.AddComponent<T>();
			marker.Map = this;
			marker.CoordinatesWGS84 = coordinatesWGS84;
			Markers.Add(marker);
			GeoMarkers[name] = marker;
			return marker;
		}

		// The scene's location marker: go is named "[location marker]" and put under the map, at the map centre.
		public T SetLocationMarker<T>(GameObject go) where T : LocationMarker {
			go.name = "[location marker]";
			go.transform.parent = transform;
			T marker = go.GetComponent<T>();
			if (marker == null) {
				marker = go.AddComponent<T>();
			}
			marker.Map = this;
			marker.CoordinatesWGS84 = new double[] { centerWGS84[0], centerWGS84[1] };
			locationMarker = marker;
			return marker;
		}

		public double GetLocationMarkerLatitude() {
			return locationMarker.CoordinatesWGS84[1];
		}

		public double GetLocationMarkerLongitude() {
			return locationMarker.CoordinatesWGS84[0];
		}

		public void CenterOnLocation() {
			CenterWGS84 = locationMarker.CoordinatesWGS84;
		}

		// Pauses the markers that are playing; UnPauseAllMarker resumes exactly those.
		public void PauseAllMarker() {
			foreach (Marker marker in Markers) {
				if (marker != null && marker.IsPlaying() && !pausedMarkers.Contains(marker)) {
					marker.Pause();
					pausedMarkers.Add(marker);
				}
			}
		}

		public void UnPauseAllMarker() {
			foreach (Marker marker in pausedMarkers) {
				if (marker != null) {
					marker.AudioManager.Play();
				}
			}
			pausedMarkers.Clear();
		}

		private void RepositionMarkers() {
			foreach (Marker marker in Markers) {
				Reposition(marker);
			}
			Reposition(locationMarker);
		}

		// Setting the metric coordinates repositions the marker; its WGS84 pair is then put back unrounded.
		private static void Reposition(Marker marker) {
			if (marker != null) {
				double[] wgs84 = marker.CoordinatesWGS84;
				marker.CoordinatesEPSG900913 = marker.CoordinatesEPSG900913;
				marker.CoordinatesWGS84 = wgs84;
			}
		}

		// The layer holds the tile under the map centre at the rounded zoom.
		private void UpdateTiles() {
			if (osm == null) {
				return;
			}
			int zoom = RoundedZoom;
			int n = 1 << zoom;
			double span = GeoHelpers.EarthCircumference / n;
			int x = Math.Min(n - 1, Math.Max(0, (int)Math.Floor((centerEPSG900913[0] + GeoHelpers.HalfEarthCircumference) / span)));
			int y = Math.Min(n - 1, Math.Max(0, (int)Math.Floor((GeoHelpers.HalfEarthCircumference - centerEPSG900913[1]) / span)));
			string name = "tile_" + zoom + "_" + x + "_" + y;
			if (tile == null || tile.name != name) {
				if (tile != null) {
					Destroy(tile);
				}
				tile = new GameObject(name);
				tile.transform.parent = osm.transform;
				tile.AddComponent<MeshRenderer>();
				float size = TileResolution * RoundedMetersPerPixel * IXNOTOR.SettingsManager.GetValueFloat(IXNOTOR.Settings.MAP_TILE_SCALE);
				tile.transform.localScale = new Vector3(size, 1f, size);
			}
			tile.transform.localPosition = new Vector3(
				(float)((x + 0.5) * span - GeoHelpers.HalfEarthCircumference - centerEPSG900913[0]) * scaleMultiplier,
				0f,
				(float)(GeoHelpers.HalfEarthCircumference - (y + 0.5) * span - centerEPSG900913[1]) * scaleMultiplier);
		}
	}
}
