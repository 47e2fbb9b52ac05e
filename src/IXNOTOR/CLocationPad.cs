/*
 * A drag pad that steers the user's location on the map. Start records where the pad and its inner
 * knob are. While a drag is active, Update calls updateDraggingPosition every frame, so holding
 * still away from the drag's starting point keeps moving the location. Each move shifts the
 * location marker's coordinates along the drag direction, recenters the map there and has
 * CLocation jump to the new position. Ending a drag or clicking the knob raises the pad's root
 * container.
 */
using UnityEngine;

namespace IXNOTOR
{
	public class CLocationPad : MonoBehaviour
	{
		private Vector2 orig;
		private bool _dragging = false;
		private dfSlicedSprite mainControl;
		private Vector2 mainControlPosition;
		private dfSlicedSprite innerControl;
		private Vector2 innerControlPosition;
		private CLocation _loc;
		protected CLocation loc {
			get {
				if (_loc == null)
				{
					_loc = IxnoTor.Instance.GetComponent<CLocation>();
				}
				return _loc;
			}
		}
		private Transform _locationMarker;
		protected Transform locationMarker {
			get {
				if (_locationMarker == null)
				{
					// Looked up once by the GameObject name "[location marker]" and then cached.
					_locationMarker = GameObject.Find("[location marker]").transform;
				}
				return _locationMarker;
			}
		}
		private void Start()
		{
			this.mainControl = this.gameObject.GetComponent<dfSlicedSprite>();
			this.innerControl = mainControl.Find<dfSlicedSprite>("InnerControl");
			this.mainControlPosition = new Vector2(this.mainControl.Position.x, this.mainControl.Position.y);
			this.innerControlPosition = new Vector2(this.innerControl.Position.x, this.innerControl.Position.y);
		}
		private void Update()
		{
			if (_dragging) {
				this.updateDraggingPosition();
			}
		}
		public void updateDraggingPosition()
		{
			Vector2 currPos = new Vector2(
				Input.mousePosition.x,
				Input.mousePosition.y);

			// Calculate the angle based on their position
			float angle = Mathf.Atan2(currPos.x - this.orig.x, currPos.y - this.orig.y) * Mathf.Rad2Deg;
			float distance = Vector2.Distance(this.orig, currPos);
			// Movements closer than 10 px to the start point are ignored.
			if (distance < 10f)
				return;

			float k = 0.00001f;
			/*  polylat = polylat + k*l*cos(theta)
				polylong = polylon + k*l*sin(theta) */
            
			float stepDegrees = distance * (k / (float)UnitySlippyMap.Map.Instance.RoundedZoom);
			
			// The marker is turned to face the drag, and its angle is then read back: sine gives
			// the longitude part and cosine gives the latitude part.
			this.locationMarker.transform.localEulerAngles = new Vector3(0, angle, 0);
			double longit = UnitySlippyMap.Map.Instance.GetLocationMarkerLongitude() + stepDegrees*Mathf.Sin(this.locationMarker.transform.localEulerAngles.y*Mathf.Deg2Rad);
			double latit = UnitySlippyMap.Map.Instance.GetLocationMarkerLatitude() + stepDegrees*Mathf.Cos(this.locationMarker.transform.localEulerAngles.y*Mathf.Deg2Rad);
			UnitySlippyMap.Map.Instance.CenterWGS84 = new double[] { longit, latit };
			this.loc.JumpToPosition(longit, latit);
		}
		public void OnDragStart(dfControl control, dfDragEventArgs dragEvent)
		{
			this._dragging = true;
			this.innerControl.Position = this.innerControlPosition;
			// The drag's starting point, which is the origin for the angle and distance measured
			// each frame.
			this.orig = dragEvent.Position;
			dragEvent.Data = this;
			dragEvent.State = dfDragDropState.Dragging;
			dragEvent.Use();
			this.updateDraggingPosition();
		}
		public void OnDragEnd(dfControl control, dfDragEventArgs dragEvent)
		{
			this.innerControl.Position = this.innerControlPosition;
			this._dragging = false;
			this.updateZOrder();
		}
		public void OnClickInnerControl(dfControl control, dfMouseEventArgs mouseEvent)
		{
			this.updateZOrder();
		}
		private void updateZOrder()
		{
			var controlRoot = this.mainControl.GetRootContainer();
			// Gives the pad's root container ZOrder 35.
			controlRoot.ZOrder = 35;
		}
	}
}
