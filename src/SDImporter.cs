using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;
using IXNOTOR;

/// <summary>
/// Imports an "SD scene": a file from the device's storage holding geosounds in the web service's
/// list form ({"geosounds":[{"geosound_doi":...}, ...]}); each one is placed on the map as a marker.
/// </summary>
public class SDImporter : MonoBehaviour
{
	public void Import(string path)
	{
		Debug.Log("SDImporter: import " + path);
		Dictionary<string, object> j = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
		foreach (object item in (List<object>)j["geosounds"]) {
			CDataGeoSound geoSound = new CDataGeoSound();
			CGeoSoundMarker.Instance.CreateGeoSoundMarker(CGeoSound.Instance.PopulateGeoSound(ref geoSound, (Dictionary<string, object>)item));
		}
		Destroy(gameObject);
	}
}
