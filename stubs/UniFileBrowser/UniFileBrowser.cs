// Stand-in of UniFileBrowser (file dialog): OpenFileWindow keeps the callback; the host "chooses" a file with ChooseFile(path).
using System;
using UnityEngine;

public class UniFileBrowser : MonoBehaviour {
	private static UniFileBrowser instance;
	public static UniFileBrowser use {
		get {
			if (instance == null) {
				instance = new GameObject("[UniFileBrowser]").AddComponent<UniFileBrowser>();
			}
			return instance;
		}
	}

	private Action<string> fileCallback;

	public void OpenFileWindow(Action<string> callback) {
		fileCallback = callback;
	}

	// Host entry: hands path to the open window's callback and closes the window; false when no window is open.
	public bool ChooseFile(string path) {
		Action<string> callback = fileCallback;
		fileCallback = null;
		if (callback == null) {
			return false;
		}
		callback(path);
		return true;
	}
}
