/*
 * Shows per-marker pins and draws the sound-course path that links ranked geosound markers. Each
 * instance runs Start on its marker and bumps a shared started-marker count. On sound-course
 * channels it also registers the marker by rank in the static GeoMarkers with a numbered pin,
 * while information and rank-info markers get a standalone pin and the rest disable themselves.
 * Update keeps each pin over its marker or hides it. DisplaySoundCoursePath waits for enough
 * markers to start, then walks the ranks in order, renumbering pins and stretching a cylinder
 * between consecutive markers; ClearGeoMarkers resets the shared state before the next course.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CDisplaySoundCourseMarker : MonoBehaviour 
	{
		public static LineRenderer lineRenderer;
		private static GameObject goLineRenderer;
		/// <summary>
		/// True once the path has been drawn for the current set of markers; ClearGeoMarkers resets
		/// it so the next course is drawn again.
		/// </summary>
		private static bool soundCourseDisplayed = false;
		/// <summary>
		/// Counts every instance whose Start has run, registered or not; DisplaySoundCoursePath
		/// waits on it, and only ClearGeoMarkers sets it back to zero.
		/// </summary>
		private static int nbDisplayedMarkers = 0;
		/// <summary>
		/// Sound-course markers keyed by rank; a later marker with the same rank replaces the
		/// earlier entry, and walking the sorted keys gives the path order.
		/// </summary>
		private static Dictionary<int,MarkerInfo> geoMarkers;

		private Marker currentMarker;

		private Transform target;
		private static Camera _targetCamera;
		public static Camera _labelCamera;
		private static dfGUIManager _gui;
		private static dfPanel prefab;
		private dfPanel rankPanel;
		private dfLabel rankLabel;
		private bool displayInfo = false;

		public static bool SoundCourseDisplayed
		{
			get { return soundCourseDisplayed; }
			set { soundCourseDisplayed = value; }
		}

		public static Dictionary<int,MarkerInfo> GeoMarkers
		{
			get 
			{
				if(geoMarkers == null)
				{
					geoMarkers = new Dictionary<int,MarkerInfo>();
				}
				return geoMarkers; 
			}
		}

		/// <summary>
		/// Resets all shared course state so the next set of markers counts and registers from
		/// scratch; pins already created are left to each marker's OnDestroy.
		/// </summary>
		public static void ClearGeoMarkers()
		{
			GeoMarkers.Clear();
			soundCourseDisplayed = false;
			nbDisplayedMarkers = 0;
			lineRenderer = null;
		}
		
		/// <summary>
		/// Returns at once unless the channel is a sound course, the path is not yet drawn,
		/// nbMarkers is positive and at least one marker has started; otherwise it polls every 0.2
		/// s until at least two markers and at least nbMarkers markers have started.
		/// </summary>
		public static IEnumerator DisplaySoundCoursePath(int nbMarkers)
		{
			if(CChannel.Instance.isSoundCourse && !soundCourseDisplayed && nbMarkers > 0 && nbDisplayedMarkers > 0) 
			{
				while(nbDisplayedMarkers < 2 || nbMarkers > nbDisplayedMarkers)
				{
					Debug.Log("WAIT DisplaySoundCoursePath: "+nbMarkers+"/"+nbDisplayedMarkers);
					yield return new WaitForSeconds(0.2f);
				}

				// Set before drawing so a second coroutine started meanwhile skips the whole path;
				// cleared again if drawing fails, so a later call draws it.
				soundCourseDisplayed = true;
				
				Marker	m1 = null;
				Marker	m2 = null;
				
				// Sorting ranks makes pins and segments follow course order whatever order the
				// markers started in; keys 7, 2, 5 are walked as 2, 5, 7.
				var tempList = GeoMarkers.Keys.ToList();
				tempList.Sort();
				int rank = 1;

				List<Vector3> markerPoint = new List<Vector3>();
				Vector3 v1 = Vector3.zero;
				Vector3 v2 = Vector3.zero;
				
				float width = CDisplayMarker.WidthForZoom(Map.Instance.RoundedZoom);
				float tileSize = Map.Instance.TileResolution * Map.Instance.RoundedMetersPerPixel;
				
				try
				{
					// parcours des GeoMarkers
					foreach(int key in tempList)
					{
						MarkerInfo minfo = geoMarkers[key];
						Marker m = minfo.marker;

						// Borne markers stay in the path but get no number, and the other markers
						// are renumbered from 1 in rank order; ranks 2 (borne), 5 and 7 show pins
						// 1 and 2.
						if(!m.CheckMarkerStatus(MarkerStatusFlag.Borne))
						{
							if(geoMarkers[key].rankLabel != null)
							{
								geoMarkers[key].rankLabel.Text = rank.ToString();
								rank++;
							}
						}

						// The first marker only opens the first segment; each later marker closes
						// a segment that starts at the previous one.
						if(m1 == null)
						{
							m1 = m;
						}
						else
						{
							// récupération des markers sur la map
							m2 = m;
						
							// The lookup relies on the clone names Instantiate produces in
							// CreateGeoSoundMarker; a missing child throws and lands in the catch
							// below.
							Transform geo1 = m1.transform.FindChild("GEOSOUND(Clone)");
							Transform trans1 = geo1.FindChild("Cylinder(Clone)");
							trans1.gameObject.SetActive(true);

							MeshRenderer mr =  trans1.GetComponent<MeshRenderer>();

							// Each segment gets its own transparent material tinted with the
							// channel colour at alpha argument 80, where pins use 255.
							Material mat = new Material(Shader.Find("Transparent/Diffuse"));
							Color col = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 80);
							if(mat != null)
							{
								mat.color = col;
								mr.material = mat;
							}

							v1 = m1.transform.position;
							v2 = m2.transform.position;
							
							markerPoint.Add(v1);
							//  cylinder;
							Vector3 orientation = v2 - v1;
							// The segment is centred halfway between the two markers and shifted
							// 0.004 down on y.
							trans1.position = v1+orientation/2 - new Vector3(0,0.004f,0);

							Vector3 newScale = trans1.transform.localScale;

							float pixelRatio = Camera.main.orthographicSize * 2 / Camera.main.pixelHeight;
							Plane plane = new Plane(Camera.main.transform.forward, Camera.main.transform.position);
							float dist = plane.GetDistanceToPoint(trans1.position); 
							float width2 = 200 * width * (float)m1.RadiusInMeters/(SettingsManager.GetValueFloat(Settings.MAP_TILE_SCALE) * tileSize) * 0.002139069f;

							// The y scale is half the distance and the thickness is fixed; markers
							// 0.2 apart give a y scale of 0.1, and the up axis is then pointed at
							// the next marker so the cylinder spans the gap.
							newScale.y = orientation.magnitude/2;
							newScale.x = newScale.z = 0.007415346f;
							trans1.transform.localScale = newScale;
							trans1.transform.up = m2.transform.position - m1.transform.position;

							// The current marker becomes the start of the next segment.
							m1 = m2;
						}
					}
					
					// dernier marker
					if(v2 != Vector3.zero)
					{
						markerPoint.Add(v2);
					}
				}
				catch
				{
					soundCourseDisplayed = false;
				}
			}
		}		

		// get the main camera
		protected static Camera targetCamera 
		{
			get
			{
				if( _targetCamera == null )
				{
					_targetCamera = Camera.main;
				}
				
				return _targetCamera;
			}
		}

		// get the gui camera
		protected static Camera labelCamera 
		{
			get
			{
				if( _labelCamera == null )
				{
					_labelCamera =  GameObject.FindWithTag( "UICamera" ).GetComponent<Camera>();
				}
				return _labelCamera;
			}
		}

		// get the static gui manager
		protected static dfGUIManager gui 
		{
			get
			{
				if( _gui == null ) _gui = GameObject.Find("UI Root").GetComponent<dfGUIManager>();
				return _gui;
			}
		}

		/// <summary>
		/// Instantiates the shared pin prefab through the GUI manager and keeps it in rankPanel so
		/// Update moves it and OnDestroy removes it. It routes the pin's click binding to this
		/// marker's OpenGeoSoundPanel and returns the Rank label so the path can renumber it.
		/// </summary>
		private dfLabel addMarkerPin(string label)
		{
			rankPanel = gui.AddPrefab(prefab.gameObject) as dfPanel;
			rankLabel = rankPanel.Find<dfLabel>("Rank");
			rankPanel.ZOrder = 0;
			rankLabel.Text = label;
		
			displayInfo = true;
			dfEventBinding binder = rankPanel.GetComponent(typeof(dfEventBinding)) as dfEventBinding;
			if(binder != null)
			{
				binder.DataTarget.Component = target.GetComponent<CDisplaySoundCourseMarker>();
				binder.DataTarget.MemberName = "OpenGeoSoundPanel";
			}
			dfTextureSprite pin = rankPanel.Find<dfTextureSprite>("Pin");
			if(pin != null)
			{
				pin.Color = CGraphic.CreateRGBAColor(CChannel.Instance.CurrentChannel.color, 255);
			}			
			
			return rankLabel;
		}

		/// <summary>
		/// Click handler reached through the binding set in addMarkerPin; it opens the panel for
		/// this marker's geosound data.
		/// </summary>
		public void OpenGeoSoundPanel(dfControl control, dfMouseEventArgs mouseEvent)
		{
			CGuiFlatGeoSound.Instance.OpenGeoSoundPanel(currentMarker.DataMonoGeoSound);
		}
		
		void Start () 
		{
			target = transform;
			// The prefab field is static, so each Start overwrites it and every instance uses the
			// latest value.
			prefab = IxnoTor.Instance.MarkerRank;
			currentMarker = this.GetComponent<Marker>();
			// Counted before any filtering, so the path coroutine also counts markers that disable
			// themselves below.
			nbDisplayedMarkers++;
			displayInfo = false;

			// A marker joins the path only when it has a nonzero rank and is neither a rank-info
			// nor an information marker.
			if(CChannel.Instance.isSoundCourse && currentMarker.MarkerRank != 0 && !currentMarker.CheckMarkerStatus(MarkerStatusFlag.RankInfo) && !currentMarker.DataMonoGeoSound.information)
			{
				MarkerInfo m;

				m.marker = currentMarker;

				// Borne markers join the path without a pin, so their entry has no label to
				// renumber.
				if(currentMarker.CheckMarkerStatus(MarkerStatusFlag.Borne))
				{
					m.rankLabel = null;
					if (GeoMarkers.ContainsKey(currentMarker.MarkerRank))
					{
						GeoMarkers[currentMarker.MarkerRank] = m;
					}
					else
					{
						GeoMarkers.Add(currentMarker.MarkerRank, m);
					}
				}
				else
				{
					m.rankLabel = addMarkerPin(currentMarker.MarkerRank.ToString());
					if (GeoMarkers.ContainsKey(currentMarker.MarkerRank))
					{
						GeoMarkers[currentMarker.MarkerRank] = m;
					}
					else
					{
						GeoMarkers.Add(currentMarker.MarkerRank, m);
					}
				}
			}
			else if(currentMarker.DataMonoGeoSound.information)
			{
				addMarkerPin("I");
			}
			else if(currentMarker.MarkerRank != 0 && currentMarker.CheckMarkerStatus(MarkerStatusFlag.RankInfo))
			{
				// Rank-info markers show their rank but are not part of the path.
				addMarkerPin(currentMarker.MarkerRank.ToString());			
			}
			else
			{
				displayInfo = false;
				// Markers that get no pin disable the component so Update stops running for them.
				this.enabled = false;
			}
		}

		void OnDestroy() 
		{
			// The pin is created through the GUI manager, not under this object, so it has to be
			// destroyed here along with the marker.
			if(rankPanel != null)
			{
				DestroyImmediate(rankPanel.gameObject);
			}
		}

		void Update()
		{
			if(rankPanel != null)
			{
				if(currentMarker.CheckMarkerStatus(MarkerStatusFlag.Hidden))
				{
					rankPanel.Hide();
				}
				else
				{
					rankPanel.Show();

					if(target != null && displayInfo)
					{
						// Projects the marker through the main camera to screen space, then back
						// through the UI camera, so the pin stays over the marker as the map
						// moves.
						Vector3 coord = targetCamera.WorldToScreenPoint(target.position);
						rankPanel.transform.position = labelCamera.ScreenToWorldPoint(coord);
					}
				}
			}
		}
	}
}
