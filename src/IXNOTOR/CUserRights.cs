/*
 * Tells whether the signed-in user owns a channel or geosound by comparing its userdoi with the
 * current user's.
 */
namespace IXNOTOR
{
	public static class CUserRights
	{
		public static bool IsOwner(CDataChannel channel)
		{
			return IsOwner(channel.userdoi);
		}

		public static bool IsOwner(CDataGeoSound geoSound)
		{
			return IsOwner(geoSound.userdoi);
		}

		public static bool IsOwner(ref CDataGeoSound geoSound)
		{
			return IsOwner(geoSound.userdoi);
		}

		public static bool IsOwner(CDataMonoGeoSound geoSound)
		{
			return IsOwner(geoSound.userdoi);
		}

		// The owner is the signed-in user whose doi is the data's owner doi.
		private static bool IsOwner(string ownerdoi)
		{
			CUser user = CUser.Instance;
			// Having no signed-in user, or an empty owner doi, both count as not owner.
			return user != null && user.IsConnected && user.CurrentUser != null
				&& !string.IsNullOrEmpty(ownerdoi) && ownerdoi == user.CurrentUser.userdoi;
		}
	}
}
