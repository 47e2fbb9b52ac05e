/*
 * Holds one geosound's data as a plain object: its text, sound, place, shape and flag fields, its
 * owner's and sharing details, and a few values computed from those fields on each read.
 */
namespace IXNOTOR
{
	// Plain twin of CDataMonoGeoSound: CData.Init/CDataMono.Init copy same-named members between them by reflection,
	// so the field names and types are the mono's, and the computed properties have (empty) setters.
	public class CDataGeoSound : CData
	{
		public string thumbpicture = string.Empty;
		public string doi;
		public string creationdate;
		public string title;
		public string date;
		public string author;
		public string curator;
		public string description;
		public string url;
		public string urlprovider;
		public string picture;
		public string globalpicture = string.Empty;
		public string color = string.Empty;
		public GeoSoundClass geoSoundClass;
		public GeoSoundType geoSoundType;
		public GeoSoundShapeType geoSoundShapeType;
		public string soundFile;
		public string soundFileName;
		public bool externalsound;
		public string soundfilesource;
		public double duration;
		public double volume;
		public float playbackrate = 1f;
		public bool streamlive;
		public string streamurl = string.Empty;
		public bool wormhole;
		public string wormhole_channeldoi = string.Empty;
		public double latitude;
		public double longitude;
		public double source_latitude;
		public double source_longitude;
		public double radius;
		public double rectwidth;
		public double rectheight;
		public double rectorientation;
		public int nbviews;
		public bool published;
		public bool borne;
		public bool insitu;
		public bool ambient;
		public bool once;
		public bool information;
		public bool information_minipanel;
		public bool playercontrol;
		public bool synchro;
		public bool rankinfo;

		public string firstname;
		public string lastname;
		public string email;
		public string userdoi;
		public UserType usertype;

		public string favoriteDoi;
		public string historyDoi;
		public string history_creationdate;
		public bool geosound_mute;
		public bool sharedwithme;
		public int geosoundrank;
		public int rank;

		public bool sharedfromme;
		public string sharedwith_firstname;
		public string sharedwith_lastname;
		public string sharedwith_email;
		public string sharedwith_userdoi;
		public bool pending;
		public double distance;

		/// <summary>
		/// Joins first and last name with one space, so "Ann" and "Lee" give "Ann Lee"; with both
		/// names null the result is a lone space, not empty.
		/// </summary>
		public string sharedwith {
			get { return (this.sharedwith_firstname + " " + this.sharedwith_lastname); }
			set {}
		}

		public string owner {
			get { return (this.firstname + " " + this.lastname); }
			set {}
		}

		/// <summary>
		/// False for ambient or borne geosounds, true for all others.
		/// </summary>
		public bool showInPlayerList {
			get { return !(ambient || borne); }
			set {}
		}

		/// <summary>
		/// True only when thumbpicture contains "http"; the empty default gives false.
		/// </summary>
		public bool hasPicture {
			get { return (thumbpicture != null && thumbpicture.Contains("http")); }
			set {}
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as (soundFile set and contains "http")
		/// or (streamlive and streamurl contains "http"); for example, soundFile null with
		/// streamlive true and an "http" streamurl gives true.
		/// </summary>
		public bool hasSound {
			get { return (soundFile != null && soundFile.Contains("http") || (streamlive && streamurl.Contains("http"))); }
			set {}
		}
	}
}
