/*
 * Singleton that turns geosound data into map markers and keeps them in step with later data.
 * CreateGeoSoundMarker clones a throwaway template into a Map marker and attaches the data
 * component, status flags, an AudioSource set up by geosound type with a CMarkerSoundLoader, a
 * CDisplaySoundCourseMarker, a trigger collider sized from circle or rectangle dimensions, and
 * hidden rank children. UpdateMarkerData finds an existing marker by doi and reruns the data,
 * status and loader setup on it. InitMarkerStatus, shared by both paths, maps the geosound's
 * booleans to marker flags, and a doi-keyed pool holds geosounds for one channel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using UnitySlippyMap;

namespace IXNOTOR
{
	public class CGeoSoundMarker : MonoBehaviour
	{
		/// <summary>
		/// Shared by all markers; filled from CGuiGeoSound when the first marker is created and
		/// reused afterwards.
		/// </summary>
		public static AnimationCurve attenuationCurve;

		/// <summary>
		/// Channel doi the pool belongs to; an empty value means it has not been read yet, and the
		/// getter then takes the current channel's doi.
		/// </summary>
		private string channelPoolDoi = string.Empty;

		private Dictionary<string,CDataGeoSound> geoPool;
		
		protected string ChannelPoolDoi
		{
			get
			{
				if(channelPoolDoi == string.Empty)
				{
					channelPoolDoi = CChannel.Instance.CurrentChannel.doi;
				}
				return channelPoolDoi;
			}
			set { channelPoolDoi = value; }
		}

		protected Dictionary<string,CDataGeoSound> GeoPool
		{
			get 
			{
				if(geoPool == null)
				{
					geoPool = new Dictionary<string,CDataGeoSound>();
				}
				return geoPool; 
			}
		}

		/// <summary>
		/// Clears the pool whenever the current channel differs from the one it was filled for, so
		/// entries from different channels never mix.
		/// </summary>
		private void EnsurePool()
		{
			if (ChannelPoolDoi != CChannel.Instance.CurrentChannel.doi)
			{
				GeoPool.Clear();
				ChannelPoolDoi = CChannel.Instance.CurrentChannel.doi;
			}
		}

		/// <summary>
		/// Keyed by doi; a second geosound with the same doi is ignored and the first is kept.
		/// </summary>
		public void Add(CDataGeoSound geo)
		{
			if (!GeoPool.ContainsKey(geo.doi))
			{
				GeoPool.Add(geo.doi, geo);
			}
		}
		#region lock with monitor implementation
		
		private static volatile CGeoSoundMarker _instance;
		private static object _lock = new object();

		/// <summary>
		/// A MonoBehaviour is created through AddComponent, never with new, so instances come only
		/// from Instance or the scene.
		/// </summary>
		private CGeoSoundMarker()
		{
		}

		public static CGeoSoundMarker Instance
		{
			get
			{
				//this check is for speedup to avoid unnecessary locks
				if (_instance == null)
				{
					//some other thread can reach this point at the same time
					//in this case statement above won't help to prevent second instance
					lock(_lock)
					{
						//that's why we need to check again if instance is null
						//if it still is then we can create an instance
						_instance = FindObjectOfType(typeof(CGeoSoundMarker)) as CGeoSoundMarker;
						// Reached only when the scene holds no CGeoSoundMarker.
						if (_instance == null)
						{
							//create a new game object holding the singleton instance
							GameObject singleton = new GameObject("[GeoSoundMarker]");
							_instance = singleton.AddComponent<CGeoSoundMarker>();
						}
					}
				}
				return _instance;
			}
		}
		
		#endregion
		
		void OnDestroy() 
		{
			// Clears the singleton so a later Instance access finds or creates a fresh object
			// instead of returning a destroyed one.
			_instance = null; 
		}		
		
		void OnApplicationQuit()
		{
			DestroyImmediate(gameObject);
		}

		/// <summary>
		/// Looks the marker up by doi in the map's registry and returns null when the map has none.
		/// </summary>
		public static Marker SearchGeoSoundMarker(string doi)
		{
			return Map.Instance.GeoMarkers.ContainsKey(doi)? Map.Instance.GeoMarkers[doi]: null;
		}

		/// <summary>
		/// Rebuilds all status flags from the geosound data; resetting first drops flags set by
		/// earlier data, which matters when UpdateMarkerData refreshes a changed geosound.
		/// </summary>
		public void InitMarkerStatus(ref Marker marker, ref CDataGeoSound geoSound)
		{
			marker.ResetMarkerStatus();

			if(CUserRights.IsOwner(ref geoSound))
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Private);
			}

			if(geoSound.published)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Published);
			}

			if(geoSound.borne)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Borne);
			}

			// Pro user types mark the marker as Public.
			if(geoSound.usertype == UserType.Pro)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Public);
			}

			if(geoSound.geosound_mute)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Mute);
			}
			
			if(geoSound.sharedwithme)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Shared);
			}
			if(geoSound.insitu)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.InSitu);
			}
			if(geoSound.ambient)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Ambient);
			}
			if(geoSound.once)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Once);
			}
			if(geoSound.information)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Information);
			}
			if(geoSound.information_minipanel)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Information_minipanel);
			}
			if(geoSound.synchro)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.Synchro);
			}
			if(geoSound.streamlive)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.StreamLive);
			}
			if(geoSound.rankinfo)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.RankInfo);
			}
			if(geoSound.wormhole)
			{
				marker.AddMarkerStatus(MarkerStatusFlag.WormHole);
			}

			// Rank, type and shape are copied onto the marker so later code can read them there,
			// as the loop rules in CreateGeoSoundMarker do.
			marker.MarkerRank    = geoSound.rank;
			marker.GeoSoundType  = geoSound.geoSoundType;
			marker.ShapeType     = geoSound.geoSoundShapeType;
		}
		public void UpdateMarkerData(CDataGeoSound geoSound)
		{
			// When the map has no marker for this doi, the overload below receives null and does
			// nothing.
			UpdateMarkerData(SearchGeoSoundMarker(geoSound.doi), geoSound);
		}

		public void UpdateMarkerData(Marker marker, CDataGeoSound geoSound)
		{			
			if(marker != null)
			{
				// update marker status
				marker.MarkerSoundReady = marker.MarkerReady = false;
				CDataMonoGeoSound dataGeoSound = marker.GetComponent<CDataMonoGeoSound>();
				dataGeoSound.Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
				// Coordinates are stored in longitude, latitude order, as in CreateGeoSoundMarker.
				marker.CoordinatesWGS84 = new double[] { geoSound.longitude, geoSound.latitude };

				InitMarkerStatus(ref marker, ref geoSound);

				//init marker
				marker.GetComponent<CMarkerSoundLoader>().Init();

				marker.MarkerReady = true;
			}
		}

		/// <summary>
		/// MarkerReady stays false until every component and child of the new marker is in place.
		/// </summary>
		public Marker CreateGeoSoundMarker(GameObject template, CDataGeoSound geoSound)
		{
			GameObject newMarker = (GameObject)UnityEngine.Object.Instantiate(template);

			Marker marker = Map.Instance.CreateMarker<Marker>(geoSound.doi, new double[] { geoSound.longitude, geoSound.latitude }, newMarker);

			marker.MarkerReady = false;
			
			CDataMonoGeoSound data = marker.gameObject.AddComponent<CDataMonoGeoSound>();
			data.Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);

			// Must run before the audio setup below, which reads the Once flag and the
			// GeoSoundType that this call sets on the marker.
			InitMarkerStatus(ref marker, ref geoSound);

			// create a audio source gameobject on the gui
			GameObject soundSource = new GameObject();

			soundSource.name = "soundSource";
			
			soundSource.transform.parent = marker.transform;
			soundSource.transform.localPosition = Vector3.zero;
			AudioSource source;
			// Binaural sounds use the spatializer with full 3D blend and parameter 0 set to the
			// HRTF index; they loop unless marked Once.
			if(geoSound.geoSoundType == GeoSoundType.binaural)
			{
				source =  soundSource.gameObject.AddComponent<AudioSource>();
				source.spatialize = true;
				source.spatialBlend = 1f;
				source.playOnAwake = false;
				source.SetSpatializerFloat(0, IxnoTor.Instance.hrtfIndex);
				
				marker.gameObject.AddComponent<CMarkerSoundLoader>().Init(source);

				if(marker.CheckMarkerStatus(MarkerStatusFlag.Once))
				{
					source.loop = false;
				}
				else 
				{
					source.loop = true;
				}				
			}
			else
			{
				source =  soundSource.gameObject.AddComponent<AudioSource>();
				source.playOnAwake = false;
				source.bypassEffects = true;
				source.bypassListenerEffects = true;
				source.bypassReverbZones = true;
				// Other types bypass all effects; Once markers and balise, message and zone types
				// play once, and the rest loop.
				if(marker.CheckMarkerStatus(MarkerStatusFlag.Once) || marker.GeoSoundType == GeoSoundType.balise || marker.GeoSoundType == GeoSoundType.message ||   marker.GeoSoundType == GeoSoundType.zone)
				{
					source.loop = false;
				}
				else 
				{
					source.loop = true;
				}
				// soundsinitial plays fully 3D without the spatializer; every other non-binaural
				// type plays as 2D with blend 0.
				if(geoSound.geoSoundType == GeoSoundType.soundsinitial) 
				{
					source.spatialize = false;
					source.spatialBlend = 1f;
				}
				else 
				{
					source.spatialize = false;
					source.spatialBlend = 0f;
				}

				marker.gameObject.AddComponent<CMarkerSoundLoader>().Init(source);
			}

			// add GEOSound course sign if gesound is Sound Course
			marker.gameObject.AddComponent<CDisplaySoundCourseMarker>();

			// Without a Sphere child, no size, collider or rigidbody is set.
			Transform sphere = newMarker.transform.FindChild("Sphere");

			if(sphere)
			{
				// Zero scale hides the sphere.
				sphere.localScale = Vector3.zero;

				if(geoSound.geoSoundShapeType == GeoSoundShapeType.circle)
				{
					// A circle of radius 15 gives a width and height of 30 and no rotation.
					marker.RadiusInMeters = geoSound.radius;	
					marker.HeightInMeters = marker.WidthInMeters = 2.0 * geoSound.radius;
					marker.OrientationInDegree = 0;
					SphereCollider sc = newMarker.transform.parent.gameObject.AddComponent<SphereCollider>();
					sc.center = Vector3.zero;
					sc.isTrigger = true;
				}
				else
				{
					marker.WidthInMeters = geoSound.rectwidth;
					marker.HeightInMeters = geoSound.rectheight;
					marker.OrientationInDegree = geoSound.rectorientation;
					// Rectangles use half the diagonal as radius: 30 by 40 gives a diagonal of 50
					// and a radius of 25.
					marker.RadiusInMeters = Math.Sqrt( Math.Pow( marker.WidthInMeters , 2) + Math.Pow(marker.HeightInMeters , 2))/2;
					BoxCollider sc = newMarker.transform.parent.gameObject.AddComponent<BoxCollider>();
					sc.center = Vector3.zero;
					sc.isTrigger = true;
				}
				// Unity reports trigger contacts only when one side has a rigidbody; this one is
				// kinematic and gravity-free so it stays where the map places the marker.
				Rigidbody rb = newMarker.transform.parent.gameObject.AddComponent<Rigidbody>();
				rb.useGravity = false;
				rb.isKinematic = true;
			}

			if(attenuationCurve == null)
			{
				attenuationCurve = IxnoTor.Instance.GetComponent<CGuiGeoSound>().attenuationCurve;
			}

			marker.attenuationCurve = attenuationCurve;
			marker.GeoSoundType = geoSound.geoSoundType;
			marker.MarkerDoi = geoSound.doi;

			// create container / target for rank
			GameObject goCubeRank = (GameObject)UnityEngine.Object.Instantiate(IxnoTor.Instance.goCubeRenderer);
			goCubeRank.transform.parent = newMarker.transform;
			goCubeRank.transform.localPosition = Vector3.zero;
			// The cube child stays inactive at a small fixed scale.
			goCubeRank.transform.localScale = new Vector3(0.02f, 0.02f, 0.01f);
			goCubeRank.name = "CubeRank";
			goCubeRank.SetActive(false);
			
			GameObject goCylinderRank = (GameObject)UnityEngine.Object.Instantiate(IxnoTor.Instance.goCylinderRenderer);
			goCylinderRank.transform.parent = newMarker.transform;
			// The zero y scale gives the cylinder no length while it stays inactive.
			goCylinderRank.transform.localScale = new Vector3(0.01f, 0f, 0.01f);
			goCylinderRank.transform.localPosition = Vector3.zero;
			goCylinderRank.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -90));
			goCylinderRank.SetActive(false);
			marker.MarkerReady = true;
			return marker;
		}

		/// <summary>
		/// The template serves only as the Instantiate source, so destroying it right after cloning
		/// leaves the marker intact.
		/// </summary>
		public Marker CreateGeoSoundMarker(CDataGeoSound geoSound)
		{
			//prefab creation
			GameObject markerTemplate = CreateMarkerTemplate();
			Marker marker= CreateGeoSoundMarker(markerTemplate, geoSound);
		
			//template destruction
			deleteMarkerTemplate(markerTemplate);
			
			return marker;
		}
		
		/// <summary>
		/// Builds an empty GEOSOUND object holding a zero-scaled Sphere; clones of it are named
		/// GEOSOUND(Clone), the name DisplaySoundCoursePath looks up.
		/// </summary>
		public static GameObject CreateMarkerTemplate()
		{
			GameObject premod = new GameObject();
			premod.name = "GEOSOUND";
			
			Transform sphere = UnityEngine.Object.Instantiate(IxnoTor.Instance.spherePrefab) as Transform;
			sphere.name = "Sphere";
			sphere.parent = premod.transform;
			sphere.localScale = Vector3.zero;

			return premod;
		}
		
		/// <summary>
		/// DestroyImmediate removes the template at once instead of at the end of the frame.
		/// </summary>
		public static void deleteMarkerTemplate(GameObject template)
		{
			DestroyImmediate(template);
		}
	}
}
