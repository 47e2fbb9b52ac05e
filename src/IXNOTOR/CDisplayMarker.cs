/*
 * Draws one geo-sound marker on the map: a circle or rectangle zone made from RageSpline meshes
 * under the marker's GameObject, plus a sound-source point, a rank cube, and borne and radius
 * sprites. Child transforms and components are found by name on first use and cached, and tile
 * widths are cached per zoom in a static table that all instances share. InitPlayingColorAndShape
 * must run first, because it picks the spline that the colour, outline and animation code all draw
 * through. ShowMarker starts a grow-in coroutine that sets markerDisplayed, and only after that
 * does UpdateDisplayedMarker rescale the zone and colliders as camera height, radius or zoom
 * change. The other Update methods compare the marker's state with the last value they saw and act
 * only on changes, while Invalidate forces a rescale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR {
    public class CDisplayMarker {
		private bool markerDisplayed; // adds a control over short time when coming back from game
		private GameObject mainObj;
        private Marker marker;
		private Map map;

		// soundSource
		private Transform geoSoundTransform; // GEOSOUND
		private Transform soundSourceTransform; // soundSource
		private Transform cubeTransform; // Cube
		private Transform sphereTransform; // Sphere
		private Transform clonerTransform; // Cloner
		private Transform voidTransform;
		private Transform circleTransform;
		private RageSpline splineCircle;
		private MeshRenderer splineCircleMeshRenderer;
		private Transform rectangleTransform;
		private RageSpline splineRectangle;
		private MeshRenderer splineRectangleMeshRenderer;

		/// <summary>
		/// These defaults are overwritten by InitPlayingColorAndShape from the marker or channel
		/// colour.
		/// </summary>
		private Color colorPlayingMarker = new Color(0,0,1,0.2f);
		private Color colorNotPlayingMarker = new Color(0, 1, 1, 0.2f);
		private Color outlineColor = new Color(0,0,1,1f);

		private Transform discTransform;
		private Transform borneTransform;
		private Transform radiusTransform;

		/// <summary>
		/// Holds 100 × camera height ÷ radius, used both for change detection in
		/// UpdateDisplayedMarker and as the outline width in updateSpline.
		/// </summary>
		private float lastRender;
		private bool invalidate;

		/// <summary>
		/// Running blend of the loading sprite's alpha, updated in UpdateLoadingScale.
		/// </summary>
		float loadingAlpha = 0.1f;
		private bool LoadingScaleUpdated = false;

		private bool updatingPlayingColor = false;
		private bool lastPlayingStatus =false;

		private RageSpline shapeSpline;
		private MeshRenderer shapeRenderer;

		/// <summary>
		/// Starts false, so a marker whose borne flag is false gets no sprite change until
		/// UpdateBorneDisplayed is forced.
		/// </summary>
		private bool previousBorneStatus;
		private bool markerRankDisplayed = false;
		private bool previousLinkedToSoundCourseStatus = false;
		private bool lastSelectFromMapMode;

		/// <summary>
		/// Compared with the marker's current radius; Invalidate sets it to -1 to force a rescale.
		/// </summary>
		private double lastRadius = 0;
		private float apparitionStartTime;
		/// <summary>
		/// True while the grow-in coroutine runs; UpdateDisplayedMarker skips while it is set, so
		/// the two never write the scale in the same period.
		/// </summary>
		private bool showing;
		private float apparitionDuration = 0.5f; //seconds

		//latitude, longitude
		private double[] last_coordinatesWGS84 = new double[2];

		public CDisplayMarker(GameObject obj, Marker m) {
			mainObj = obj;
			marker = m;
			map = Map.Instance;
		}

		//--------------------
		// getters and setter
		//--------------------

		private static GameObject locationMarker = null;
		/// <summary>
		/// Found by name once and kept in a static shared by all instances; Unity's overloaded null
		/// check makes a destroyed object get looked up again.
		/// </summary>
		public static GameObject LocationMarker {
			get {
				if (locationMarker == null) {
					locationMarker = GameObject.Find ("[location marker]");
				}
				return locationMarker;
			}
		}

		public bool MarkerDisplayed {
			get{ return markerDisplayed; }
		}

		public Transform GeoSoundTransform {
			get {
				if (geoSoundTransform == null) {
					try {
						// An exception from the lookup is swallowed and the field stays null, so
						// the next access searches again.
						geoSoundTransform = mainObj.transform.FindChild ("GEOSOUND(Clone)");
					} catch {
					}
				}
				return geoSoundTransform;
			}
		}

		public Transform SoundSourceTransform {
			get {
				if (soundSourceTransform == null) {
					try {
						soundSourceTransform = mainObj.transform.FindChild ("soundSource");
					} catch {
					}
				}
				return soundSourceTransform;
			}
		}

		public Transform CubeTransform {
			get {
				if (cubeTransform == null) {
					// These getters resolve their parent through another getter first: CubeRank
					// and Sphere sit under GEOSOUND(Clone), and Cloner, VoidSprite, Disc and
					// BorneSprite sit under Sphere.
					cubeTransform = GeoSoundTransform.FindChild ("CubeRank");
				}
				return cubeTransform;
			}
		}

		public Transform SphereTransform {
			get {
				if (sphereTransform == null) {
					sphereTransform = GeoSoundTransform.FindChild ("Sphere");
				}
				return sphereTransform;
			}
		}

		public Transform ClonerTransform {
			get {
				if (clonerTransform == null) {
					clonerTransform = SphereTransform.FindChild ("Cloner");
				}
				return clonerTransform;
			}
		}

		public Transform VoidTransform {
			get {
				if (voidTransform == null) {
					voidTransform = SphereTransform.FindChild ("VoidSprite");
				}
				return voidTransform;
			}
		}

		// CIRCLE
		public Transform CircleTransform {
			get {
				if (circleTransform == null) {
					// Circle and Rectangle both sit under VoidSprite/Group/Layer;
					// InitPlayingColorAndShape deactivates whichever one is not used.
					circleTransform = VoidTransform.FindChild ("Group").FindChild ("Layer").FindChild("Circle");
				}
				return circleTransform;
			}
		}

		public RageSpline SplineCircle {
			get {
				// The transform is checked first, so a missing child gives null here rather than
				// an exception.
				if (splineCircle == null && CircleTransform!=null) {
					splineCircle = CircleTransform.GetComponent<RageSpline>();
				}
				return splineCircle;
			}
		}

		public MeshRenderer SplineCircleMeshRenderer {
			get {
				if (splineCircleMeshRenderer == null && CircleTransform!=null) {
					splineCircleMeshRenderer = CircleTransform.GetComponent<MeshRenderer>();
				}
				return splineCircleMeshRenderer;
			}
		}

		// RECTANGLE
		public Transform RectangleTransform {
			get {
				if (rectangleTransform == null) {
					rectangleTransform = VoidTransform.FindChild ("Group").FindChild ("Layer").FindChild("Rectangle");
				}
				return rectangleTransform;
			}
		}

		public RageSpline SplineRectangle {
			get {
				if (splineRectangle == null && RectangleTransform!=null) {
					splineRectangle = RectangleTransform.GetComponent<RageSpline> ();
				}
				return splineRectangle;
			}
		}

		public MeshRenderer SplineRectangleMeshRenderer {
			get {
				if (splineRectangleMeshRenderer == null && RectangleTransform!=null) {
					splineRectangleMeshRenderer = RectangleTransform.GetComponent<MeshRenderer>();
				}
				return splineRectangleMeshRenderer;
			}
		}


		public Transform DiscTransform{
			get {
				if (discTransform == null) {
					discTransform = SphereTransform.FindChild ("Disc");
				}
				return discTransform;
			}
		}

		public Transform BorneTransform {
			get {
				if (borneTransform == null) {
					borneTransform = SphereTransform.FindChild ("BorneSprite");
				}
				return borneTransform;
			}
		}

		public Transform RadiusTransform {
			get {
				if (radiusTransform == null) {
					radiusTransform = ClonerTransform.FindChild ("Radius");
				}
				return radiusTransform;
			}
		}

		//-----------------------
		// Get OSM pixel scaling
		//-----------------------

		private static Transform _osm = null;
		/// <summary>
		/// Root of the map tiles, found by name once and shared by all instances.
		/// </summary>
		protected static Transform OSM {
			get {
				if (_osm == null) {
					_osm = GameObject.Find ("OSM").transform;
				}
				return _osm;
			}
		}

		private static Dictionary<int, float> widthForZoom = new Dictionary<int, float> ();
		/// <summary>
		/// Returns the world width of one tile at this zoom, taken as twice the x extent of the
		/// first OSM child whose name starts with "tile_" plus the zoom; bounds extending 5 units
		/// each side give 10. Widths that are found are cached, but when nothing matches, 0 is
		/// returned uncached, so the search repeats on the next call.
		/// </summary>
		public static float WidthForZoom(int zoom) {
			if (widthForZoom.ContainsKey(zoom)) {
				return widthForZoom[zoom];
			}
			
			float Width = 0f;
			foreach (Transform obj in OSM) {
				if (obj.name.StartsWith("tile_" + zoom)) {
					Width = 2f * obj.GetComponent<Renderer>().bounds.extents.x;
					widthForZoom.Add(zoom, Width);
					return Width;
				}
			}

			return 0f;
		}

		/// <summary>
		/// Only ever deactivates the Disc child; nothing here shows it again.
		/// </summary>
		public void UpdateOwnerMark() {
			if (DiscTransform.gameObject.activeInHierarchy)
				DiscTransform.gameObject.SetActive (false);
		}

		/// <summary>
		/// Forces a rescale and runs it at once, though it only takes effect while the marker is
		/// displayed, not animating, and the map is not dirty.
		/// </summary>
		public void Invalidate() {
			invalidate = true;
            UpdateDisplayedMarker();
		}

		//-------------
		// update step
		//-------------

		public void UpdateLoadingScale() {
			// The radius sprite is hidden on every call, before the once-only guard below.
			if (RadiusTransform.gameObject.activeInHierarchy)
				RadiusTransform.gameObject.SetActive (false);

			// The flag is never reset in this class, so the scaling and alpha below run at most
			// once per instance.
			if(LoadingScaleUpdated)
				return;

			LoadingScaleUpdated = true;

			float scale = 1f;
			// A finished download leaves the sprite hidden.
			if (marker.DownloadProgress >= 1) {
				return;
				
			} else {
				// For example, progress 0.04 gives 0.5, which shows the sprite; the remap below
				// turns it into 0.3 and, from the starting alpha 0.1, gives a new alpha of 0.03 +
				// 0.09 = 0.12.
				scale = marker.DownloadProgress / 0.08f;
			}

			if (RadiusTransform.gameObject.activeInHierarchy && scale <= 0.01f)
				RadiusTransform.gameObject.SetActive (false);
			else if (!RadiusTransform.gameObject.activeInHierarchy && scale >= 0.01f)
				RadiusTransform.gameObject.SetActive (true);

			scale = scale*0.4f + 0.1f;
			loadingAlpha = scale*0.1f + loadingAlpha*0.9f;
			if(RadiusTransform.gameObject.activeInHierarchy)
				RadiusTransform.GetComponent<Renderer>().material.color =  new Color(1f,1f,1f, loadingAlpha);
		}

		/// <summary>
		/// Must run before UpdatePlayingColor, ShowMarker or a rescale, because it sets shapeSpline
		/// and shapeRenderer, which they all draw through.
		/// </summary>
		public void InitPlayingColorAndShape() {
			string sColor;
			// An unset or empty marker colour falls back to the current channel's colour.
			if (marker.DataMonoGeoSound.color == null || marker.DataMonoGeoSound.color == string.Empty) {
				sColor = CChannel.Instance.CurrentChannel.color;
			} else {
				sColor = marker.DataMonoGeoSound.color;
			}
			// One colour string yields three variants, called with 64, 128 and 255: the idle fill,
			// the playing fill and the outline.
			colorNotPlayingMarker = CGraphic.CreateRGBAColor (sColor, 64);
			colorPlayingMarker = CGraphic.CreateRGBAColor (sColor, 128);
			outlineColor = CGraphic.CreateRGBAColor (sColor, 255);

			// Any shape type other than circle is treated as a rectangle here.
			if (marker.ShapeType == GeoSoundShapeType.circle) {
				RectangleTransform.gameObject.SetActive(false);
				shapeSpline = SplineCircle;
				shapeRenderer = SplineCircleMeshRenderer;
			} else {
				CircleTransform.gameObject.SetActive(false);
				shapeSpline = SplineRectangle;
				shapeRenderer = SplineRectangleMeshRenderer;
			}

			shapeSpline.fillColor1 = colorNotPlayingMarker;
			shapeSpline.outlineColor1 = outlineColor;
			shapeSpline.RefreshMesh ();

			shapeRenderer.receiveShadows = false;
			shapeRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			shapeRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;	
		}

		/// <summary>
		/// Does nothing until InitPlayingColorAndShape has set shapeSpline; the fill changes only
		/// when PlayingSoundVolume crosses zero, so RefreshMesh runs on those transitions rather
		/// than every call.
		/// </summary>
		public void UpdatePlayingColor() {
			if ( mainObj!=null && shapeSpline != null && !updatingPlayingColor) {
				updatingPlayingColor = true;
				bool playingStatus = marker.PlayingSoundVolume > 0;
				if (lastPlayingStatus != playingStatus) {
					shapeSpline.fillColor1 = (playingStatus ? colorPlayingMarker : colorNotPlayingMarker);
					shapeSpline.RefreshMesh ();
					lastPlayingStatus = playingStatus;
				}
				updatingPlayingColor = false;
			}
		}

		/// <summary>
		/// Shows exactly one of the borne sprite and the void sprite, which holds the zone shape;
		/// forceUpdate reapplies the choice even when the flag has not changed.
		/// </summary>
		public void UpdateBorneDisplayed(bool forceUpdate = false) {
			if (previousBorneStatus != marker.DataMonoGeoSound.borne || forceUpdate) {
				previousBorneStatus = marker.DataMonoGeoSound.borne;
				if (marker.DataMonoGeoSound.borne) {
					BorneTransform.gameObject.SetActive (true);
					VoidTransform.gameObject.SetActive (false);
				} else {
					BorneTransform.gameObject.SetActive (false);
					VoidTransform.gameObject.SetActive (true);
				}
			}
		}

		public void UpdateMarkerRank() {
			// Needs a nonzero rank and the RankInfo flag, and runs once: markerRankDisplayed then
			// stays true, so later rank changes are not shown by this method.
			if (marker.MarkerRank != 0 && marker.CheckMarkerStatus(MarkerStatusFlag.RankInfo) && !markerRankDisplayed && CubeTransform!=null) {
				CubeTransform.gameObject.SetActive(true);
				Transform infoChild = CubeTransform.FindChild ("Info");
				infoChild.GetComponent<TextMesh>().text = marker.MarkerRank.ToString();
				CubeTransform.localPosition = new Vector3(0f, 0.02f, 0f);
				CubeTransform.localScale = new Vector3(0.04f, 0.04f, 0.01f);
				CubeTransform.GetComponent<MeshRenderer>().materials[0].mainTexture = Resources.Load("blue-transparent") as Texture;
				markerRankDisplayed = true;
			}
		}

		public void UpdateLinkedToSoundCourseStatus() {
			if (marker.MarkerLinkedToSoundCourse != previousLinkedToSoundCourseStatus) {
				previousLinkedToSoundCourseStatus = marker.MarkerLinkedToSoundCourse;
				
				if (marker.MarkerLinkedToSoundCourse) {
					// The altitude is the current collider radius or box height, so the cube's
					// height depends on the colliders having been sized first; a sphere radius of
					// 0.5 lifts the cube to 0.8.
					float localAltitude = getLocalAltitude();

					Transform cubeRankTransform = GeoSoundTransform.FindChild("CubeRank");
					if (cubeRankTransform != null) {
						Transform infoChild = cubeRankTransform.FindChild ("Info");
						infoChild.GetComponent<TextMesh>().text = marker.MarkerRank.ToString();
						cubeRankTransform.transform.localPosition = new Vector3(0f, localAltitude*1.6f,0f);
						if (marker.DataMonoGeoSound.borne) {
							// Borne markers tint the cube half-transparent red.
							cubeRankTransform.transform.GetComponent<Renderer>().material.color =  new Color(1f, 0, 0, 0.5f);
						}
					}
				}
			}
		}

		// check if SelectGeoSoundFromMapMode is true
		public void UpdateSelectFromMapMode() {
			// Acts only when the global select mode flips.
			if (lastSelectFromMapMode != IxnoTor.Instance.SelectGeoSoundFromMapMode) {
				lastSelectFromMapMode = IxnoTor.Instance.SelectGeoSoundFromMapMode;
				// In select mode, markers on the sound course show only their rank cube, lowered
				// to the same height UpdateMarkerRank uses.
				if (marker.MarkerLinkedToSoundCourse && IxnoTor.Instance.SelectGeoSoundFromMapMode) {
					// hide
					BorneTransform.gameObject.SetActive(false);
					VoidTransform.gameObject.SetActive(false);
					RadiusTransform.gameObject.SetActive(false);

					Transform cubeRankTransform = GeoSoundTransform.FindChild("CubeRank");
					if (cubeRankTransform != null) {
						cubeRankTransform.transform.localPosition = new Vector3(0f, 0.02f, 0f);
					}
				} else {
					// Leaving select mode shows the radius sprite again and forces the borne or
					// void sprite back in line with the marker data.
					RadiusTransform.gameObject.SetActive(true);
					UpdateBorneDisplayed(true);
				}
			}
		}

		public void UpdateDisplayedMarker() {
			if (invalidate) {
				invalidate = false;
				// No radius is negative, so the change check below recomputes the scale.
				lastRadius = -1;
			}

			if (markerDisplayed && !showing) {
				// With the camera at height 50 and a 200 m radius this gives 25, which
				// updateSpline uses as the outline width, with 26 as the anti-aliasing width.
				float render = 100f * (Camera.main.transform.position.y / (float)marker.RadiusInMeters);
				if (Map.Instance.IsDirty == false) {
					// Recompute only when camera height or radius changed, or after Invalidate, so
					// RefreshMesh is not called every frame.
					if (lastRender != render || lastRadius != marker.RadiusInMeters) {
						// Both values are stored before the scale is checked, so a zero scale
						// below is not retried until the camera height or radius changes or
						// Invalidate is called.
						lastRender = render;
						lastRadius = marker.RadiusInMeters;

						double[] delta = GeoHelpers.ComputeDeltaDistance(marker.DataMonoGeoSound.latitude, marker.DataMonoGeoSound.longitude, marker.DataMonoGeoSound.source_latitude, marker.DataMonoGeoSound.source_longitude);
						float width = WidthForZoom(Map.Instance.RoundedZoom);
						float tileSize = Map.Instance.TileResolution * Map.Instance.RoundedMetersPerPixel;

						// radiusScale uses 200 where width and height use 100, so a circle of
						// radius r gets the same scale as a rectangle of width 2r.
						float widthScale = 100f * width * (float)marker.WidthInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
						float heightScale = 100f * width * (float)marker.HeightInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
						float radiusScale = 200f * width * (float)marker.RadiusInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;

						// Map units per metre at this zoom; the offset from GeoHelpers is
						// multiplied by it, with its first component placed on x and its second on
						// z.
						float unitsPerMeter = (float)(radiusScale / marker.RadiusInMeters);
						SoundSourceTransform.localPosition = new Vector3((float)(delta[0] * unitsPerMeter), 0f, (float)(delta[1] * unitsPerMeter));

						if (radiusScale > 0) {
							if (marker.ShapeType == GeoSoundShapeType.circle) {
								SphereTransform.localScale = new Vector3(radiusScale, radiusScale, radiusScale);
								SphereCollider sphereCollider = mainObj.GetComponent<SphereCollider>();
								// avoid mouse retriction 2.3f is arbitrary
								sphereCollider.radius = radiusScale * 2.3f;
							} else {
								// Rectangles turn about the vertical axis by their orientation;
								// circles are not rotated.
								marker.transform.rotation = Quaternion.Euler(0, (float)marker.OrientationInDegree, 0.0f);
								SphereTransform.localScale = new Vector3(widthScale, heightScale, heightScale);
								BoxCollider boxCollider = mainObj.GetComponent<BoxCollider>();
								// The same collider factors appear in playShowMarker, so both
								// places must change together.
								boxCollider.size = new Vector3(widthScale * 4.42f, heightScale, heightScale * 4.51f);
							}

							updateSpline ();
						} else {
							// A non-positive scale, such as when WidthForZoom found no tile and
							// returned 0, leaves the zone as it was and only logs.
							Debug.Log("width: "+width+" / Map.Instance.RoundedZoom: "+Map.Instance.RoundedZoom);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the collider measure that sets the rank cube's height: the sphere radius for
		/// circles and the box height for rectangles.
		/// </summary>
		private float getLocalAltitude() {
			if (marker.ShapeType == GeoSoundShapeType.circle) {
				SphereCollider sphereCollider = mainObj.GetComponent<SphereCollider>();
				return sphereCollider.radius;
			} else {
				BoxCollider boxCollider = mainObj.GetComponent<BoxCollider>();
				return boxCollider.size.y;
			}
		}

		/// <summary>
		/// The outline width follows lastRender, so it widens as the camera rises relative to the
		/// radius.
		/// </summary>
		private void updateSpline() {
			shapeSpline.OutlineWidth = lastRender;
			shapeSpline.antiAliasingWidth = 1f+lastRender;
			shapeSpline.RefreshMesh ();
		}

		/// <summary>
		/// The parameter hides the field of the same name, and this method uses the argument. It
		/// needs a loaded group, a map that is not dirty, and a live object.
		/// </summary>
		public void ShowMarker(Marker marker) {
			if (!CGroup.Instance.GroupLoaded)
				return;
			if (!Map.Instance.IsDirty && mainObj!=null) {
				if (markerDisplayed==false) {
					if(!showing) {
						apparitionStartTime = Time.time;
						showing = true;

						// will start animation
						lastRender = 100f * (Camera.main.transform.position.y / (float)marker.RadiusInMeters);
						updateSpline();
						// Runs on the IxnoTor instance, as the blink does: a marker hidden by its
						// group meanwhile is deactivated, which would leave showing set for good.
						IxnoTor.Instance.StartCoroutine(playShowMarker(marker));
					}
					// Coordinates are recorded on each call until the marker is displayed, so
					// later calls compare against the position at display time.
					last_coordinatesWGS84 = marker.CoordinatesWGS84;
				} else {
					// Once displayed, a position change only refreshes the outline; rescaling is
					// left to UpdateDisplayedMarker.
					if (last_coordinatesWGS84[0] != marker.CoordinatesWGS84[0] || last_coordinatesWGS84[1] != marker.CoordinatesWGS84[1]) {
						last_coordinatesWGS84 = marker.CoordinatesWGS84;
						updateSpline();
					}
				}
			}
		}

		/// <summary>
		/// The scale is computed once at start, so a zoom change during the half-second animation
		/// is not reflected until the next display update. With a zero scale the zone is not
		/// marked displayed and showing is cleared, so ShowMarker tries again on its next call.
		/// </summary>
		IEnumerator playShowMarker(Marker marker) {
			// The first pass runs inside StartCoroutine, in the same frame in which ShowMarker set
			// apparitionStartTime, so delta starts near 0.
			float delta = Time.time - apparitionStartTime;

			float width = WidthForZoom(Map.Instance.RoundedZoom);
			float tileSize = Map.Instance.TileResolution * Map.Instance.RoundedMetersPerPixel;

			float widthScale = 100f * width * (float)marker.WidthInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
			float heightScale = 100f * width * (float)marker.HeightInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;
			float radiusScale = 200f * width * (float)marker.RadiusInMeters / (SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;

			if (radiusScale > 0 ) {
				if (marker.ShapeType == GeoSoundShapeType.rectangle) {
					marker.transform.rotation = Quaternion.Euler(0, (float)marker.OrientationInDegree, 0.0f);
				}
				// The grow-in is linear: 0.25 s into the 0.5 s duration a circle is at half of
				// radiusScale, while a rectangle grows only in x and z and keeps its y at
				// heightScale.
				while(delta < apparitionDuration) {
					if (marker.ShapeType == GeoSoundShapeType.circle) {
						float localScale = radiusScale * (delta/apparitionDuration);
						SphereTransform.localScale = new Vector3(localScale, localScale, localScale);
					} else {
						SphereTransform.localScale = new Vector3(widthScale * (delta/apparitionDuration), heightScale, heightScale * (delta/apparitionDuration));
					}
					shapeSpline.RefreshMesh ();
					delta = Time.time - apparitionStartTime;
					yield return null;
				}
				// The last loop frame stops short of full size, so the exact final scale is set
				// here.
				if (marker.ShapeType == GeoSoundShapeType.circle) {
					SphereTransform.localScale = new Vector3(radiusScale, radiusScale, radiusScale);
				} else {
					SphereTransform.localScale = new Vector3(widthScale, heightScale, heightScale);
				}

				shapeSpline.RefreshMesh ();

				if (marker.ShapeType == GeoSoundShapeType.circle) {
					// sphereCollider
					SphereCollider sphereCollider = mainObj.GetComponent<SphereCollider>();
					sphereCollider.radius = radiusScale * 2.3f;
				} else {
					BoxCollider boxCollider = mainObj.GetComponent<BoxCollider>();
					boxCollider.size = new Vector3(widthScale * 4.42f, heightScale, heightScale * 4.51f); 
				}

				// Only from now on does UpdateDisplayedMarker act on this marker.
				markerDisplayed = true;
				showing = false;
			} else {
				showing = false;
				yield return null;
			}
		}

		/// <summary>
		/// waitTime is the total blink time and delay is the length of each off or on half.
		/// </summary>
		public void PlayBlinkEffect(float waitTime, float delay) {
			// Runs on the IxnoTor instance so the blink goes on whatever the marker object does.
			IxnoTor.Instance.StartCoroutine(doBlinkEffect(waitTime, delay));
		}

		public void PlayBlinkEffect() {
			IxnoTor.Instance.StartCoroutine(doBlinkEffect(2f, 0.2f));
		}

		IEnumerator doBlinkEffect(float waitTime, float delay) {
			// With the defaults of 2 s and 0.2 s, cycles start at about 0, 0.4, 0.8, 1.2 and 1.6
			// s, giving five blinks.
			float endTime = Time.time + waitTime;

			while (Time.time < endTime) {
				SphereTransform.gameObject.SetActive(false);
				yield return new WaitForSeconds(delay);
				SphereTransform.gameObject.SetActive (true);
				yield return new WaitForSeconds (delay);
			}

			// The sphere is left active at the end, whatever its state was before.
			SphereTransform.gameObject.SetActive (true);
		}

	}
}
