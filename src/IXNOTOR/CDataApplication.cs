/*
 * Holds one application's settings as plain fields with defaults, in two classes with the same
 * field set. CDataApplication is filled by CApplication.PopulateApplication from one JSON entry of
 * a response. CDataMonoApplication carries the same fields and defaults on a CDataMono base. The
 * boolean defaults here match the default constants in CApplication.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IXNOTOR {
/// <summary>
/// CDataApplication class
/// </summary>
public class CDataApplication : CData {
	
	public string doi;
	public string wlDoi;
	public string title = string.Empty;
	public string subtitle = string.Empty;
	public string location = string.Empty;
	public string author = string.Empty;
	public string description = string.Empty;
	/// <summary>
	/// Copied into CGuiGeoSound.MarkerRefreshPeriod when this application becomes the current one.
	/// </summary>
	public uint refreshrate = 10;
	public string codecategory = string.Empty;
	public string category = string.Empty;
	public uint categoryId;
	public string icon = string.Empty;
	public string iconbackground = string.Empty;
	public double iconbackground_opacity = 0.7;
	public string iconmenu = string.Empty;
	public bool displaypad = true;
	public bool displaygeosoundlist = true;
	public bool stopsound = false;
	public bool autoopenchannelpanel = false;
	public bool autoopenleftmenu = true;
	public bool flagnew = false;
	/// <summary>
	/// Colours are stored as text of four comma-separated numbers; title and description share one
	/// default, subtitle and author another.
	/// </summary>
	public string panelcontentcolor_title = "255,255,255,255";
	public string panelcontentcolor_subtitle = "106,106,106,255";
	public string panelcontentcolor_author = "106,106,106,255";
	public string panelcontentcolor_description = "255,255,255,255";
	
	/// <summary>
	/// Null until PopulateApplication builds it; it then holds six fixed entries plus up to three
	/// optional ones.
	/// </summary>
	public List<string> menu_items;

}


/// <summary>
/// CDataMonoApplication class
/// </summary>
public class CDataMonoApplication : CDataMono {
	
	/// <summary>
	/// Same fields and defaults as CDataApplication, so a field added to one class needs the
	/// matching field in the other to keep them aligned.
	/// </summary>
	public string doi;
	public string wlDoi;
	public string title = string.Empty;
	public string subtitle = string.Empty;
	public string location = string.Empty;
	public string author = string.Empty;
	public string description = string.Empty;
	public uint refreshrate = 10;
	public string codecategory = string.Empty;
	public string category = string.Empty;
	public uint categoryId;
	public string icon = string.Empty;
	public string iconbackground = string.Empty;
	public double iconbackground_opacity = 0.7;
	public string iconmenu = string.Empty;
	public bool displaypad = true;
	public bool displaygeosoundlist = true;
	public bool stopsound = false;
	public bool autoopenchannelpanel = false;
	public bool autoopenleftmenu = true;
	public bool flagnew = false;
	public string panelcontentcolor_title = "255,255,255,255";
	public string panelcontentcolor_subtitle = "106,106,106,255";
	public string panelcontentcolor_author = "106,106,106,255";
	public string panelcontentcolor_description = "255,255,255,255";
	
	public List<string> menu_items;
}

}
