/*
 * Plain data holders for geolocated sounds and the map and paging details around them.
 * CDataMonoGeoSound carries one sound's metadata, placement, playback flags and owner, sharing,
 * favorite and history details as public fields. It derives display values from those fields in
 * computed properties whose setters discard anything assigned to them. CGeoRect stores four
 * corners as longitude/latitude pairs and converts to and from an eight-element array in one fixed
 * corner order. The enums supply the class, type and shape values held by the sound fields.
 */
using System;

namespace IXNOTOR
{
public enum GeoSoundClass {
	fixe = 0,
	mobile,
	pro,
	amateur
};
public enum GeoSoundType {
	balise = 0,
	transitif,
	stereo,
	binaural,
	ambient,
	zone,
	message,
	soundsinitial,
	None
};

public enum GeoSoundShapeType {
	circle = 0,
	rectangle
};
}

/// <summary>
/// Declared outside the IXNOTOR namespace, so this enum lives in the global namespace; the usertype
/// field below refers to it from there.
/// </summary>
public enum UserType {
	free = 0,
	premium,
	power
};

namespace IXNOTOR
{

		public class CDataMonoGeoSound : CDataMono
		{
				/// <summary>
				/// Starts empty rather than null, so hasPicture is false until a value containing
				/// "http" is assigned.
				/// </summary>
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
				/// <summary>
				/// Defaults to 1, while duration and volume start at 0.
				/// </summary>
				public float playbackrate = 1f;
				public bool streamlive;
				/// <summary>
				/// Starts empty so hasSound can call Contains on it without a null check, as long
				/// as nobody assigns null.
				/// </summary>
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


                //user info
				public string firstname;
				public string lastname;
				public string email;
				public string userdoi;
                public UserType usertype;

                //favorite info
                public string favoriteDoi;

                //history info
                public string historyDoi;
                public string history_creationdate;

                public bool geosound_mute;

                //shared with me
                public bool sharedwithme;
                public int geosoundrank;

                //rank in the geosoundway
                public int rank;
 



                //shared with me info
                public bool sharedfromme;
                public string sharedwith_firstname;
                public string sharedwith_lastname;
                public string sharedwith_email;
                public string sharedwith_userdoi;
				public bool pending;
                public double distance;
                /// <summary>
                /// Backing field for DirtyCoordinates; it starts false, and only the shown property
                /// reads or writes it.
                /// </summary>
                private bool dirtyCoordinates = false;
				private bool displayInfoBox = false;
				
                /// <summary>
                /// Joins first and last name with one space; C# concatenation turns null parts into
                /// empty text, so two null names give " ".
                /// </summary>
                public string sharedwith {
                        get{ return (this.sharedwith_firstname + " " + this.sharedwith_lastname);}
			set{}
                }

		public string owner {
			get{ return (this.firstname + " " + this.lastname); }
			set{}
		}

		/// <summary>
		/// Falls back to owner when author is empty; author must not be null, because its Length is
		/// read directly.
		/// </summary>
		public string Author {
			get{
				return (this.author.Length == 0 ? this.owner : this.author);
			}
		}

               /// <summary>
               /// Turns the enum into a label through CLabel; soundsinitial, None and any unlisted
               /// value fall to the default and give an empty string. Assignments are ignored.
               /// </summary>
               public string geosoundtype {
                        get {
                                switch(geoSoundType) {
                                        case GeoSoundType.balise:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_BALISE);
                                        case GeoSoundType.transitif:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_STEREO);
                                        case GeoSoundType.stereo:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_DIRECTIONNEL);
                                        case GeoSoundType.binaural:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_BINAURAL);
                                        case GeoSoundType.ambient:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_AMBIENT);
                                        case GeoSoundType.zone:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_ZONE);
                                        case GeoSoundType.message:
                                                return CLabel.getLabel(LabelID.SOUNDTYPE_MESSAGE);
                                        default:
                                                return string.Empty;
                                }

                        }
                        set {}
                }

                /// <summary>
                /// Rounds each coordinate to five decimals before joining them, e.g. 48.8566123 and
                /// 2.3522219 give "48.85661, 2.35222". The number format follows the current
                /// culture, so the decimal separator can differ.
                /// </summary>
                public string geocoord
                {
                        get {
                               
                                return ""+Math.Round(latitude,5) + ", "+ Math.Round(longitude,5) ;
                        }
                        set {}
                }

                public bool DirtyCoordinates
                {
                        get { return dirtyCoordinates; }
                        set { dirtyCoordinates = value; }
                }

                public bool DisplayInfoBox {
                        set { displayInfoBox = value; }
                }

		/// <summary>
		/// True only when the sound is neither ambient nor borne; either flag removes it from the
		/// player list.
		/// </summary>
		public bool showInPlayerList {
			get{ return !(ambient || borne); } 
			set{}
		}

		/// <summary>
		/// A URL check that tests only for the substring "http", so "https" links also pass.
		/// </summary>
		public bool hasPicture {
			get { return (thumbpicture != null && thumbpicture.Contains("http")); }
			set {}
		}
		public bool hasSound {
			// The && terms bind before the ||, so this is true either for a non-null soundFile
			// containing "http" or for a live stream whose streamurl contains "http".
			get { return (soundFile != null && soundFile.Contains("http") || (streamlive && streamurl.Contains("http"))); }
			set {}
		}

		/// <summary>
		/// Same substring test as hasPicture, applied to urlprovider; null gives false.
		/// </summary>
		public bool hasUrlProvider {
			get { return (urlprovider != null && urlprovider.Contains("http")); }
			set {}
		}
		}

		/// <summary>
		/// Paging state whose current page starts at 1, while the item and page counts start at 0.
		/// </summary>
		public class CNavigControlInfo {
			public int nbitem;
			public int nbpage;
			public int currentpage = 1;
		};

                /// <summary>
                /// Holds single-precision coordinates and a radius, unlike the double fields in
                /// CDataMonoGeoSound.
                /// </summary>
                public class CDataGeoLocation
                {
                        public float latitude;
                        public float longitude;
                        public float radius;
                }

                /// <summary>
                /// Four corners, each stored as a latitude and a longitude; there is no check that
                /// they form a true rectangle.
                /// </summary>
                public class CGeoRect {

                        double _latitude_topleft;
                        double _longitude_topleft;
                        double _latitude_topright;
                        double _longitude_topright;
                        double _latitude_bottomright;
                        double _longitude_bottomright;
                        double _latitude_bottomleft;
                        double _longitude_bottomleft;

                        public CGeoRect() { }

                        /// <summary>
                        /// Reads the corners in order top-left, top-right, bottom-right,
                        /// bottom-left, with longitude before latitude for each. The array needs at
                        /// least eight elements; a shorter array throws IndexOutOfRangeException,
                        /// and extra elements are ignored.
                        /// </summary>
                        public CGeoRect(double[] coord) {
                                _longitude_topleft    = coord[0];
                                _latitude_topleft     = coord[1];
                                _longitude_topright   = coord[2];
                                _latitude_topright    = coord[3];
                                _longitude_bottomright = coord[4];
                                _latitude_bottomright = coord[5];
                                _longitude_bottomleft  = coord[6];
                                _latitude_bottomleft  = coord[7];
                        }

                        public double latitude_topleft { get { return _latitude_topleft; } set { _latitude_topleft = value; } }
                        public double longitude_topleft { get { return _longitude_topleft ; } set { _longitude_topleft = value; } }

                        public double latitude_topright { get { return _latitude_topright; } set { _latitude_topright = value; } }
                        public double longitude_topright { get { return _longitude_topright ; } set { _longitude_topright = value; } }

                        public double latitude_bottomright { get { return _latitude_bottomright; } set { _latitude_bottomright = value; } }
                        public double longitude_bottomright { get { return _longitude_bottomright ; } set { _longitude_bottomright = value; } }

                        public double latitude_bottomleft { get { return _latitude_bottomleft; } set { _latitude_bottomleft = value; } }
                        public double longitude_bottomleft { get { return _longitude_bottomleft ; } set { _longitude_bottomleft = value; } }

                        /// <summary>
                        /// Writes the same order the array constructor reads, so new
                        /// CGeoRect(r.toArray()) rebuilds an equal rectangle.
                        /// </summary>
                        public double[] toArray() { return new double[] { _longitude_topleft, _latitude_topleft, _longitude_topright, _latitude_topright, _longitude_bottomright, _latitude_bottomright, _longitude_bottomleft, _latitude_bottomleft }; }
                        /// <summary>
                        /// Lowercase name, so this is a separate method and does not override
                        /// object.ToString; it lists the eight values in the toArray order.
                        /// </summary>
                        public string toString() { return string.Format("CGeoRect: ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",  _longitude_topleft,
                                                                                                                              _latitude_topleft,
                                                                                                                              _longitude_topright,
                                                                                                                              _latitude_topright,
                                                                                                                              _longitude_bottomright,
                                                                                                                              _latitude_bottomright,
                                                                                                                              _longitude_bottomleft,
                                                                                                                              _latitude_bottomleft); }
                }

}
