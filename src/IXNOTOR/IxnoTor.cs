using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	// The app's start: the MonoBehaviour on the GameObject "IxnoTor".
	public class IxnoTor : CMonoSingleton<IxnoTor>
	{
		// Count of open overlays over the map.
		public static int MapInputLevel = 0;

		public string application_doi = SettingsManager.GetValue(Settings.DOI);
		public Language currentLanguage = Language.en;
		// Bumped when the texts change, so the panels refresh their labels.
		public int reloadTextRessource = 0;
		public int hrtfIndex = 0;
		public bool useHTTPS = false;
		public bool layoutHeaderExtraInfo = false;
		public bool AlwaysShowMinipanel = false;

		public bool EditMode = false;
		public bool PlayListMode = false;
		public bool SelectApplicationMode = false;
		public bool SelectChannelMode = false;
		public bool SelectGeoSoundFromMapMode = false;

		// Prefabs from the resources "IxnoTor.<field>"; GlobalMask is the scene's (Resources/Scene).
		public Transform spherePrefab;
		public GameObject goCubeRenderer;
		public GameObject goCylinderRenderer;
		public dfPanel MarkerRank;
		public dfControl GlobalMask;
		public float sphereCenterSize = 1f;

		void Awake() {
			// The components the code fetches from IxnoTor.
			Component[] components = {
				gameObject.AddComponent<CGuiError>(),
				gameObject.AddComponent<CLocation>(),
				gameObject.AddComponent<CGuiGeoSound>(),
				gameObject.AddComponent<CGuiChannelSelector>(),
				gameObject.AddComponent<CGuiUserContact>(),
				gameObject.AddComponent<CGuiUserContactSelector>(),
				gameObject.AddComponent<CGuiLegalInfo>(),
				gameObject.AddComponent<CGuiAgreement>(),
				gameObject.AddComponent<CGuiUser>(),
				gameObject.AddComponent<CGuiUserAccount>(),
				gameObject.AddComponent<CGuiUserParameters>(),
				gameObject.AddComponent<CGuiSoundCourse>(),
				gameObject.AddComponent<CGuiInformationMessage>(),
				gameObject.AddComponent<CGuiGeoSoundInfoMarker>(),
				this
			};

			// The map, its camera, and the listener on the location marker.
			Map map = Map.Instance;
			map.CenterWGS84 = new double[] { SettingsManager.GetValueFloat(Settings.MAP_STARTLONG), SettingsManager.GetValueFloat(Settings.MAP_STARTLAT) };
			map.ZoomTo(SettingsManager.GetValueFloat(Settings.MAP_CURRENTZOOM));
			GameObject goCamera = new GameObject("Main Camera");
			goCamera.tag = "MainCamera";
			goCamera.AddComponent<Camera>();
			goCamera.transform.position = new Vector3(0f, 100f, 0f);
			GameObject goLocation = new GameObject();
			goLocation.AddComponent<SphereCollider>().radius = 0.1f;
			map.SetLocationMarker<LocationMarker>(goLocation);
			CAudio.SetMainAudioListener(goLocation);

			// The scene's layouts, under UI Root.
			string scene = Path.Combine(Resources.Root, "Scene");
			if (Directory.Exists(scene)) {
				Transform uiRoot = GameObject.Find("UI Root").transform;
				string[] files = Directory.GetFiles(scene, "*.txt");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files) {
					GameObject template = Resources.Load("Scene/" + Path.GetFileNameWithoutExtension(file)) as GameObject;
					GameObject go = uiRoot.GetComponent<dfGUIManager>().AddPrefab(template).gameObject;
					foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>())
						FillFields(behaviour);
				}
				GlobalMask = uiRoot.FindChild("GlobalMask").GetComponent<dfControl>();
			}
			// After the scene, which their controls may name.
			foreach (Component component in components)
				FillFields(component);
		}

		void Start() {
			GetComponent<CGuiChannelSelector>().EndInit();
			StartCoroutine(StartApplication());
		}

		// Texts, application, channel; the location follows the device (CLocation).
		private IEnumerator StartApplication() {
			CTextResources.Instance.LoadLocal(currentLanguage);
			CApplication.Instance.loadCurrentApplication();
			while (CApplication.CurrentApplication == null && !CError.Instance.IsError("getApplication"))
				yield return null;
			if (CApplication.CurrentApplication == null)
				yield break;
			Debug.Log("IxnoTor: application " + application_doi + " \"" + CApplication.CurrentApplication.title + "\" loaded");
			CGuiChannelSelector channelSelector = GetComponent<CGuiChannelSelector>();
			string channelDoi = PlayerPrefs.GetString("Channel", string.Empty);
			if (channelDoi == string.Empty) {
				channelSelector.GoToHighlightChannel();
			} else {
				channelSelector.SetCurrentChanel(channelDoi);
				GetComponent<CGuiGeoSound>().MarkerDirty = true;
			}
			// The first screen, once its texts are in: the welcome page of a new application, else the application chooser.
			while (!CTextResources.IsLocalReady)
				yield return null;
			EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Open, CApplication.isNew ? "CGuiWelcome" : "CGuiApplication"));
		}

		// Null prefab fields (GameObject, Transform, components, art) come from the resource "<Class>.<field>" when there is one.
		private static void FillFields(Component component) {
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
				if (!typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || (field.GetValue(component) as UnityEngine.Object) != null)
					continue;
				UnityEngine.Object loaded = Resources.Load(component.GetType().Name + "." + field.Name);
				GameObject go = loaded as GameObject;
				if (go != null && field.FieldType == typeof(Transform))
					field.SetValue(component, go.transform);
				else if (go != null && typeof(Component).IsAssignableFrom(field.FieldType))
					field.SetValue(component, go.GetComponent(field.FieldType));
				else if (field.FieldType.IsInstanceOfType(loaded))
					field.SetValue(component, loaded);
			}
		}

		public void StopMovingMarkerMode() {
			foreach (Marker marker in Map.Instance.GeoMarkers.Values)
				marker.MovingMode = false;
		}

		// Called for each channel put in place (CChannel.InitCurrentChannelContext); tiles are not fetched.
		public void setCurrentMapTileProvider(string baseUrl, string token, string imageExtension) {
			if (string.IsNullOrEmpty(baseUrl)) {
				baseUrl = SettingsManager.GetValue(Settings.MAP_OSM_BASEURL);
				imageExtension = SettingsManager.GetValue(Settings.MAP_TILEIMAGEEXTENSION);
			}
			Debug.Log("IxnoTor: channel " + CChannel.Instance.CurrentChannel.doi + " \"" + CChannel.Instance.CurrentChannel.title + "\" in place, map tiles " + baseUrl + "{z}/{x}/{y}" + imageExtension);
		}
	}
}
