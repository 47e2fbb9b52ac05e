using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
	public class CLocation : MonoBehaviour
	{
		// false: the listener follows the device (GPS, in situ); true: it is moved on the map (from home).
		public bool Manual = false;

		// When the device's position last followed was reported: a jump stays until the device reports a new one.
		private double followedTimestamp = -1;

		private LocationMarker _locationMarker;
		private LocationMarker locationMarker {
			get {
				if (_locationMarker == null)
					_locationMarker = GameObject.Find("[location marker]").GetComponent<LocationMarker>();
				return _locationMarker;
			}
		}

		void Update() {
			if (!Manual) {
				LocationInfo device = Input.location.lastData;
				if ((device.latitude != 0 || device.longitude != 0) && device.timestamp != followedTimestamp) {
					followedTimestamp = device.timestamp;
					MoveTo(device.longitude, device.latitude);
				}
			}
		}

		public void JumpToPosition(double longitude, double latitude) {
			MoveTo(longitude, latitude);
		}

		public void MoveUserManually() {
			Manual = true;
		}

		public void ToggleGPS() {
			Manual = !Manual;
			// Back in GPS mode, the listener goes to where the device is.
			followedTimestamp = -1;
			Debug.Log("CLocation: " + (Manual ? "map mode" : "GPS mode"));
		}

		private void MoveTo(double longitude, double latitude) {
			double[] position = locationMarker.CoordinatesWGS84;
			if (position[0] == longitude && position[1] == latitude)
				return;
			Map.Instance.CenterWGS84 = new double[] { longitude, latitude };
			locationMarker.CoordinatesWGS84 = new double[] { longitude, latitude };
		}
	}
}
