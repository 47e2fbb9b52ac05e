/*
 * Holds one channel's descriptive, display, map and tile settings as public fields with defaults,
 * in a CDataMono-derived form. CChannel.SetCurrentChannel converts it into a CDataChannel before
 * applying it. The two properties compute their value on each read and ignore assignment.
 */
namespace IXNOTOR
{
  using System;
  using UnityEngine;
	
	
	
	public class CDataMonoChannel : CDataMono
	{
		public CDataMonoChannel () {
		}

		/// <summary>
		/// Computed on each read; assignments are discarded. An empty subtitle gives just the
		/// title, and title "Tour" with subtitle "Night" gives "Tour (Night)".
		/// </summary>
		public string fullTitle {
			get {
				return (subtitle == string.Empty) ? title : title + " (" + subtitle + ")" ;
			}
			set { }
		}

		/// <summary>
		/// True only for a non-null thumbpicture that contains "http", so the empty default gives
		/// false. Assignments are discarded.
		/// </summary>
		public bool hasPicture {
			get {
				return ((thumbpicture != null) && (thumbpicture.Contains("http")));
			}
			set { }
		}

		public string doi;
		
		public string wlDoi					= string.Empty;
		public string title					= string.Empty;
		public string maintitle				= string.Empty;
		public string subtitle				= string.Empty;
		public int duration					= 0;
		public string location				= string.Empty;
		public string description			= string.Empty;
		/// <summary>
		/// Colours are kept as comma-separated strings of four numbers and are not parsed here.
		/// </summary>
		public string color					= "0,255,255,80";
		
		public string panelcontentcolor_title			= "0,255,255,80";
		public string panelcontentcolor_subtitle			= "0,255,255,80";
		public string panelcontentcolor_author			= "0,255,255,80";
		public string panelcontentcolor_description			= "0,255,255,80";
		
		public string picture				= string.Empty;
		public string iconbackground		= string.Empty;
		public double iconbackground_opacity		= 0.7;
		public string thumbpicture			= string.Empty;
		public string userdoi				= string.Empty;
		
		public bool published				= false;
		public bool soundcourse				= false;
		public bool timeline				= false;
		public bool synchro					= false;
		
		public bool channel_event			= false;
		public string start_date			= "0000-00-00 00:00:00";
		public string end_date				= "0000-00-00 00:00:00";

		public double latitude				= 0;
		public double longitude				= 0;

		//Visualisation
		public double balisecrossfade		= 5f;
		public double geosoundfading		= 2f;
		public double lightintensity		= 0;
		
		//Map Window
		public double zoomlevel				= 16f;

		public string osmbaseurl			= string.Empty;
		public string osmbasetoken			= string.Empty;
		public string tileImageExtension	= "@2x.png";

	}

}
