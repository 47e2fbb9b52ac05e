/*
 * Compares the screen size each frame with the last size seen, starting from the size read in
 * Awake. Any change in width or height stores the new size, logs it and fires OnOrientationChanged
 * once.
 */
using UnityEngine;

namespace IXNOTOR
{
	// Tells the GUI when the screen size changes (the phone was turned).
	public class CGuiCameraHelper : CMonoSingleton<CGuiCameraHelper>
	{
		public event OnOrientationChangedEvent OnOrientationChanged;

		private int screenWidth;
		private int screenHeight;

		void Awake()
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
		}

		void Update()
		{
			if (Screen.width != screenWidth || Screen.height != screenHeight) {
				screenWidth = Screen.width;
				screenHeight = Screen.height;
				Debug.Log("CGuiCameraHelper: screen " + screenWidth + "x" + screenHeight);
				if (OnOrientationChanged != null)
					OnOrientationChanged();
			}
		}
	}
}
