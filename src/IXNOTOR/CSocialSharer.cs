/*
 * Shares a channel or a geosound by opening, in the device's browser, a sharer address that
 * carries the item's public player link with the item's DOI appended.
 */
using UnityEngine;

namespace IXNOTOR {
	public static class CSocialSharer {
        // Facebook SDK is not used

	    // Prototype URL Web access
	    private const string URL_GeoIxnoTor = "http://webplayer.example/webplayer/IxnoTor.php?geosounddoi=";
	    private const string URL_ChannelIxnoTor = "http://webplayer.example/webplayer/IxnoTorPlayer.php?channeldoi=";

        private const string FB_AppId = "YOUR_FACEBOOK_APP_ID";
        private const string FB_ShareUrl = "http://www.facebook.com/dialog/feed";
        private const string FB_Sharer = "https://www.facebook.com/sharer/sharer.php?u=";
        private const string GOOGLE_Sharer = "https://plus.google.com/share?url=";

        private static bool fbInit = false;
        private static string geoSoundDoi;
	    private static string channelDoi;

		public static void ShareChannelOnFacebook(CDataChannel channel) {
		    channelDoi = channel.doi;
            // The player link is URL-escaped before it is appended as the sharer's u parameter, so
            // the DOI and its query string stay inside that one parameter.
            Application.OpenURL(FB_Sharer + WWW.EscapeURL(URL_ChannelIxnoTor + channelDoi));
		}

        public static void ShareGeoSoundOnFacebook(CDataGeoSound geoSound)
        {
            geoSoundDoi = geoSound.doi;
            Application.OpenURL(FB_Sharer + WWW.EscapeURL(URL_GeoIxnoTor+geoSoundDoi));
        }
    }
}
