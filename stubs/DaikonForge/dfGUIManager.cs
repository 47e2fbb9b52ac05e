// Stand-in of the Daikon Forge GUI library: dfGUIManager, the GUI root ("UI Root") that prefabs are added under.
using UnityEngine;

public class dfGUIManager : MonoBehaviour {
	public dfControl AddPrefab(GameObject prefab) {
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.name = prefab.name;
		go.transform.parent = transform;
		return go.GetComponent<dfControl>();
	}

	public Vector2 GetScreenSize() {
		return new Vector2(Screen.width, Screen.height);
	}
}
