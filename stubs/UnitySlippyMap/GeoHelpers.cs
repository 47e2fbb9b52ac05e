// Stand-in of the UnitySlippyMap library: GeoHelpers (spherical mercator EPSG:900913 and distances in metres on the same sphere).
using System;

namespace UnitySlippyMap.Helpers {
}

namespace UnitySlippyMap {
	public static class GeoHelpers {
		private const double EarthRadius = 6378137.0;
		public const double EarthCircumference = 2.0 * Math.PI * EarthRadius;
		public const double HalfEarthCircumference = Math.PI * EarthRadius;

		public static double[] WGS84ToMeters(double lon, double lat) {
			double x = lon * HalfEarthCircumference / 180.0;
			double y = Math.Log(Math.Tan((90.0 + lat) * Math.PI / 360.0)) * EarthRadius;
			return new double[] { x, y };
		}

		// Great-circle distance in metres (haversine).
		public static double ComputeDistance(double lat1, double lon1, double lat2, double lon2) {
			double dLat = (lat2 - lat1) * Math.PI / 180.0;
			double dLon = (lon2 - lon1) * Math.PI / 180.0;
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 2.0 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}

		// { metres east, metres north } from point 1 to point 2.
		public static double[] ComputeDeltaDistance(double lat1, double lon1, double lat2, double lon2) {
			double meanLat = (lat1 + lat2) / 2.0 * Math.PI / 180.0;
			return new double[] {
				(lon2 - lon1) * Math.PI / 180.0 * EarthRadius * Math.Cos(meanLat),
				(lat2 - lat1) * Math.PI / 180.0 * EarthRadius
			};
		}
	}
}
