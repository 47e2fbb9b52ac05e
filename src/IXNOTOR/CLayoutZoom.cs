/*
 * Buttons for zooming the singleton slippy map. The Clic methods zoom one step per call, while the
 * touch methods zoom one step for each touch currently beginning or held. The Out methods pass +1
 * and the In methods pass -1.
 */
using UnityEngine;

namespace IXNOTOR
{
	public class CLayoutZoom : MonoBehaviour
	{
		private UnitySlippyMap.Map map;

		private void Start()
		{
			var panel = this.gameObject.GetComponent<dfPanel>();
			panel.enabled = false;
			this.map = UnitySlippyMap.Map.Instance;
		}

		public void MapZoomOutClic()
		{
			map.Zoom(1f);
		}

		public void MapZoomOut()
		{
			// With two touches held, each call zooms two steps.
			foreach (var t in CInputs.GetTouchEvents()) {
				if (t.state == CInputs.TouchState.BEGAN || t.state == CInputs.TouchState.HOLD) {
					map.Zoom(1f);
				}
			}
		}

		public void MapZoomInClic()
		{
			map.Zoom(-1f);
		}

		public void MapZoomIn()
		{
			foreach (var t in CInputs.GetTouchEvents()) {
				if (t.state == CInputs.TouchState.BEGAN || t.state == CInputs.TouchState.HOLD) {
					map.Zoom(-1f);
				}
			}
		}
	}
}
