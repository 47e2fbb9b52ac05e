using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	// Mini panel with the title of the information sound that is playing, shown next to its marker.
	public class CGuiGeoSoundInfoMarker : CMonoSingleton<CGuiGeoSoundInfoMarker>
	{
		public dfPanel miniPanel;

		private dfPanel panel;
		private Marker linkedMarker;

		public void LinkMarker(Marker marker)
		{
			linkedMarker = marker;
			if (panel == null && miniPanel != null)
				panel = GameObject.Find("UI Root").GetComponent<dfGUIManager>().AddPrefab(miniPanel.gameObject) as dfPanel;
			if (panel == null) {
				Debug.Log("CGuiGeoSoundInfoMarker: no mini panel");
				return;
			}
			dfLabel title = panel.Find<dfLabel>("Title");
			if (title != null)
				title.Text = marker.DataMonoGeoSound.title;
			placePanel();
			panel.IsVisible = true;
		}

		public void UnlinkMarker()
		{
			linkedMarker = null;
			if (panel != null)
				panel.IsVisible = false;
		}

		void Update()
		{
			if (linkedMarker != null && panel != null)
				placePanel();
		}

		// Puts the panel's top-left corner at the marker's point on the screen.
		private void placePanel()
		{
			if (Camera.main == null)
				return;
			Vector3 p = Camera.main.WorldToScreenPoint(linkedMarker.transform.position);
			panel.RelativePosition = new Vector3(p.x, Screen.height - p.y);
		}
	}
}
