/*
 * Keeps the app's current channel and handles channel requests to the server. A single CChannel
 * instance builds WebRequest objects, hands them to WebController, and stores each caller's
 * callback in one of two dictionaries keyed by action name. The reply handlers look up the
 * callback by the request's actionName, remove it, and call it with either the parsed JSON
 * dictionary or a list of CDataChannel records filled by PopulateChannel. SetCurrentChannel swaps
 * the active channel and pushes its map, marker and tile settings into the scene. CDataChannel is
 * the plain data record that these calls fill and read.
 */
namespace IXNOTOR
{
  using System;
  using System.Collections.Generic;
  using UnityEngine;
	
	public class CChannel : CWebInterface
	{
		/// <summary>
		/// Sentinel doi values for the two built-in channels. GetCurrentChannelTitle and
		/// isPublic/isPrivate compare doi against these rather than against a server value.
		/// </summary>
		public const string PUBLIC = "Public";
		public const string PRIVATE = "Private";

		private string wlDoi			= SettingsManager.GetValue (Settings.WL_DOI);
		/// <summary>
		/// Sent as control[dataversion] on the list and get requests.
		/// </summary>
		private int dataversion = 4;

		private CDataChannel currentChannel;

		/// <summary>
		/// Creates a channel on first read and fills it with the public defaults. The field is
		/// assigned before SetCurrentChannelToPublic runs, so that method's reads of this property
		/// find it non-null and do not recurse. The setter only replaces the reference; applying
		/// the map context is done by SetCurrentChannel.
		/// </summary>
		public CDataChannel CurrentChannel { 
			get {
				if (currentChannel == null) {
					currentChannel = new CDataChannel();
					SetCurrentChannelToPublic();
				}
				return currentChannel;
			} 
			set {
				currentChannel = value;
			}
		}
		
		#region Singleton
		private CChannel () { }
		private static volatile CChannel _instance;
		private static object _lock = new object();

		/// <summary>
		/// Double-checked lock: once the instance exists, reads skip the lock. Init runs inside the
		/// lock, so the callback dictionaries and the WebController reference are in place before
		/// any request method is used.
		/// </summary>
		public static CChannel Instance
		{
			get
			{
				if(_instance == null){
					lock(_lock){
						if(_instance == null) {
							_instance = new CChannel();
						}
						_instance.Init();
					}
				}
				return _instance;
			}
		}
		#endregion
		
		private WebController webController;
		/// <summary>
		/// Pending callbacks keyed by action name, one slot per name. A second request of the same
		/// action sent before the first reply replaces the earlier callback. The first reply then
		/// consumes the second caller's callback, and the second reply finds none.
		/// </summary>
		private Dictionary<string,ChannelResultDelegate> callBacksResult;
		private Dictionary<string,ChannelActionDelegate> callBacksAction;
		
		private void Init()
		{
			webController 			= WebController.Instance;
			callBacksResult 		= new Dictionary<string,ChannelResultDelegate>();
			callBacksAction 		= new Dictionary<string,ChannelActionDelegate>();
		}
		
		/// <summary>
		/// Turns the current channel into the built-in public placeholder: doi becomes PUBLIC, the
		/// text comes from localized labels, and the four mode flags are cleared. Coordinates, map
		/// settings and other fields keep whatever values they had.
		/// </summary>
		public void SetCurrentChannelToPublic() {
			this.CurrentChannel.doi = PUBLIC;
			this.CurrentChannel.title = CLabel.getLabel(LabelID.PublicChannel);
			this.CurrentChannel.maintitle = CLabel.getLabel(LabelID.PublicChannel);
			this.CurrentChannel.location = "...";
			this.CurrentChannel.subtitle = string.Empty;
			this.CurrentChannel.description = CLabel.getLabel(LabelID.PublicChannelInfo);
			this.CurrentChannel.timeline = false;
			this.CurrentChannel.soundcourse = false;
			this.CurrentChannel.channel_event = false;
			this.CurrentChannel.synchro = false;
		}
		
		/// <summary>
		/// Same steps as SetCurrentChannelToPublic, but with the PRIVATE sentinel and the
		/// private-channel labels.
		/// </summary>
		public void SetCurrentChannelToPrivate() {
			this.CurrentChannel.doi = PRIVATE;
			this.CurrentChannel.title = CLabel.getLabel(LabelID.PrivateChannel);
			this.CurrentChannel.maintitle = CLabel.getLabel(LabelID.PrivateChannel);
			this.CurrentChannel.location = "...";
			this.CurrentChannel.subtitle = string.Empty;
			this.CurrentChannel.description = CLabel.getLabel(LabelID.PrivateChannelInfo);
			this.CurrentChannel.timeline = false;
			this.CurrentChannel.soundcourse = false;
			this.CurrentChannel.channel_event = false;
			this.CurrentChannel.synchro = false;
		}

		/// <summary>
		/// True only when the current doi equals the PRIVATE sentinel string, as set by
		/// SetCurrentChannelToPrivate.
		/// </summary>
		public bool isPrivate {
			get {
				return (this.currentChannel.doi == CChannel.PRIVATE);
			}
		}

		public bool isPublic {
			get {
				return (this.currentChannel.doi == CChannel.PUBLIC);
			}
		}

		public bool isSoundCourse {
			get {
				return (this.currentChannel.soundcourse);
			}
		}

		public bool isSynchro {
			get {
				return (this.currentChannel.synchro);
			}
		}

		#region CurrentChannel
		/// <summary>
		/// The two sentinel channels get their localized label whatever fullTitle says. For other
		/// channels with title "Tour" and subtitle "Night", true gives "Tour (Night)" and false
		/// gives "Tour".
		/// </summary>
		public string GetCurrentChannelTitle (bool fullTitle = true) {
			switch (CChannel.Instance.CurrentChannel.doi) {
			case CChannel.PUBLIC : return CLabel.getLabel(LabelID.PublicChannel);
			case CChannel.PRIVATE : return CLabel.getLabel(LabelID.PrivateChannel);
			}
			return  fullTitle ? CurrentChannel.fullTitle : CurrentChannel.title;
		}

		/// <summary>
		/// Copies the current channel's view settings into the map: light intensity, zoom, marker
		/// crossfade and geosound fade durations, then the tile provider URL, token and extension.
		/// Each double is narrowed to float on the way.
		/// </summary>
		public void InitCurrentChannelContext () { 
			//Light
			UnitySlippyMap.Map.Instance.MapLight.GetComponent<Light> ().intensity = (float)CurrentChannel.lightintensity;
			//Zoom level
			UnitySlippyMap.Map.Instance.ZoomTo ((float)CurrentChannel.zoomlevel);
			UnitySlippyMap.Marker.CrossFadeDuration = (float)CurrentChannel.balisecrossfade;
			UnitySlippyMap.Marker.GeoSoundFadeDuration = (float)CurrentChannel.geosoundfading;
			//Tiles
			IxnoTor.Instance.setCurrentMapTileProvider (CurrentChannel.osmbaseurl,CurrentChannel.osmbasetoken, CurrentChannel.tileImageExtension);
		}

		/// <summary>
		/// Order matters here. The channel is assigned before the context is applied and before
		/// isSynchro is read, since both use it. The doi is saved under the "Channel" key in
		/// PlayerPrefs. Existing markers are freed, and MarkerDirty is set last so that markers are
		/// rebuilt for the new channel.
		/// </summary>
		public void SetCurrentChannel(CDataChannel data, bool stopGPS = true) {
			this.CurrentChannel = data;
			InitCurrentChannelContext();
			PlayerPrefs.SetString ("Channel",CurrentChannel.doi);
			PlayerPrefs.Save ();

			CGuiGeoSound guiGeoSound = IxnoTor.Instance.GetComponent<CGuiGeoSound>();
			guiGeoSound.FreeMarkers();

			UnitySlippyMap.Marker.WaitSynchro = this.isSynchro;

			CLocation cLoc = IxnoTor.Instance.GetComponent<CLocation>();
			// With stopGPS, or when location is already manual, the user is switched to manual
			// positioning. The view jumps only when latitude is non-zero, so a channel at latitude
			// 0 keeps the current position. JumpToPosition takes longitude first.
			if (stopGPS || cLoc.Manual)
			{
				IxnoTor.Instance.GetComponent<CLocation>().MoveUserManually();
				if (CurrentChannel.latitude!=0) {
					IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition( CurrentChannel.longitude, CurrentChannel.latitude );
				}
			}

			guiGeoSound.MarkerDirty = true;
		}
		
		/// <summary>
		/// Converts the mono data into a CDataChannel and applies it through the overload above.
		/// When auto-open is on, it then opens the channel panel with the original mono object.
		/// </summary>
		public void SetCurrentChannel(CDataMonoChannel dataMono, bool stopGPS = true) {
			SetCurrentChannel(new CDataChannel().Init<CDataMonoChannel,CDataChannel> (dataMono), stopGPS);

			if (CApplication.isAutoOpenChannelPanel) {
				CGuiFlatChannel.Instance.OpenChannelPanel(dataMono);
			}
		}
		#endregion

		/// <summary>
		/// Fills the given channel in place from one JSON channel object and returns the same
		/// instance. Fields read by direct cast need their key present, because a missing key
		/// throws from the dictionary indexer; the getJson helpers are passed defaults. The panel
		/// colour fields come from local_-prefixed keys.
		/// </summary>
		private CDataChannel PopulateChannel(ref CDataChannel channel, Dictionary<string,object> j) {
			channel.doi				= (string)j["channel_doi"];
			channel.wlDoi			= (string)j["channel_wlDoi"];
			channel.title			= getJsonString(ref j, "channel_title", string.Empty);
			channel.maintitle		= (string)j["channel_maintitle"];
			channel.subtitle		= (string)j["channel_subtitle"];
			channel.duration		= Convert.ToInt32(j["channel_duration"]);

			// An empty channel_location falls back to the current application's location. With no
			// current application, the field keeps its previous value.
			if(CApplication.CurrentApplication!=null){
				string loc = (string)j["channel_location"];
				channel.location		= (loc.Length==0 ? CApplication.CurrentApplication.location : loc);
			}

			channel.description		= (string)j["channel_description"];
			channel.color			= (string)j["channel_color"];
			channel.panelcontentcolor_title			= (string)j["local_panelcontentcolor_title"];
			channel.panelcontentcolor_subtitle		= (string)j["local_panelcontentcolor_subtitle"];
			channel.panelcontentcolor_author		= (string)j["local_panelcontentcolor_author"];
			channel.panelcontentcolor_description	= (string)j["local_panelcontentcolor_description"];
			channel.picture 		= getJsonPathFile(ref j, "channel_picture");
			channel.iconbackground	= getJsonPathFile(ref j, "channel_iconbackground");
			channel.iconbackground_opacity		= getJsonDouble (ref j, "channel_iconbackground_opacity");
			channel.thumbpicture	= getJsonPathFile(ref j, "channel_thumbpicture");
			channel.userdoi			= (string)j["channel_ownerdoi"];
			channel.published		= getJsonBool (ref j, "channel_published", false);
			channel.soundcourse		= getJsonBool (ref j, "channel_soundcourse", false);
			channel.timeline		= getJsonBool (ref j, "channel_timeline", false);
			channel.synchro			= getJsonBool (ref j, "channel_synchro", false);
			channel.channel_event	= getJsonBool (ref j, "channel_event", false);

			channel.start_date		= (string)j["channel_startdate"];
			channel.end_date		= (string)j["channel_enddate"];

			channel.latitude		= getJsonDouble (ref j, "channel_latitude");
			channel.longitude		= getJsonDouble (ref j, "channel_longitude");
			channel.balisecrossfade	= getJsonDouble (ref j, "channel_balisecrossfade");
			channel.geosoundfading	= getJsonDouble (ref j, "channel_geosoundfading");
			channel.lightintensity	= getJsonDouble (ref j, "channel_lightintensity");
			channel.zoomlevel		= getJsonDouble (ref j, "channel_zoomlevel");

			channel.osmbaseurl		= (string)j["channel_osmbaseurl"];
			// A channel without its own token gets the map token from settings as the default.
			channel.osmbasetoken	= getJsonString (ref j, "channel_osmbasetoken",  SettingsManager.GetValue (Settings.MAP_OSM_TOKEN));
			channel.tileImageExtension	= (string)j["channel_osmtileimageextension"];
			return channel;
		}

		/// <summary>
		/// Shared reply handler for all action requests. The callback runs even on error status,
		/// with the parsed dictionary, which is null when the reply is not a JSON object. It is
		/// removed before it runs, so a reply with no pending callback is ignored.
		/// </summary>
		public void genericActionDelegate(WebRequest webRequest, string returnedString)
		{
			Dictionary<string,object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string,object>;
			Debug.Log (returnedString);
			if (checkJsonErrorStatus (ref j)) {

			} else {
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}

			if (callBacksAction.ContainsKey(webRequest.actionName))
			{
				ChannelActionDelegate callBack = callBacksAction[webRequest.actionName];
				callBacksAction.Remove(webRequest.actionName);
				callBack(j);
			}
		}
		
		/// <summary>
		/// Each action method follows one pattern: store the callback under the action name, build
		/// the request with that same name, route the reply to genericActionDelegate, then send.
		/// The published flag is sent as 1 or 0, and wlDoi is the application's doi, not
		/// channel.wlDoi.
		/// </summary>
		public void createChannel(CDataChannel channel, ChannelActionDelegate callBack)
		{
			callBacksAction["createChannel"]		= callBack;
			WebRequest wr = new WebRequest("createChannel", this);
			wr.addParameter("data[title]", 			channel.title);
			wr.addParameter("data[subtitle]", 		channel.subtitle);
			wr.addParameter("data[description]", 		channel.description);
			wr.addParameter("data[latitude]", 	  	channel.latitude);
			wr.addParameter("data[longitude]", 	  	channel.longitude);
			wr.addParameter("data[published]",		channel.published	? 1 : 0);
			wr.addParameter("data[wlDoi]",		IxnoTor.Instance.application_doi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}
		
		/// <summary>
		/// Identifies the channel by doi in control[channeldoi] and sends the current language
		/// alongside the edited fields.
		/// </summary>
		public void updateChannel(CDataChannel channel, ChannelActionDelegate callBack)
		{
			callBacksAction["updateChannel"]		= callBack;
			WebRequest wr = new WebRequest("updateChannel", this);
			wr.addParameter("control[channeldoi]", 		channel.doi);
			wr.addParameter("control[lang]", 			IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("data[title]", 				channel.title);
			wr.addParameter("data[subtitle]", 			channel.subtitle);
			wr.addParameter("data[description]", 		channel.description);
			wr.addParameter("data[latitude]", 	  		channel.latitude);
			wr.addParameter("data[longitude]", 	  		channel.longitude);
			wr.addParameter("data[published]",			channel.published	? 1 : 0);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void deleteChannel(string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction["deleteChannel"]		= callBack;
			WebRequest wr = new WebRequest("deleteChannel", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}
		
		/// <summary>
		/// Unlike the other channel actions, this one is sent through geosoundRequest.
		/// </summary>
		public void updateChannelCoordinates(string channeldoi, double latitude, double longitude, ChannelActionDelegate callBack)
		{
			callBacksAction["updateChannelCoordinates"]		= callBack;
			WebRequest wr = new WebRequest("updateChannelCoordinates", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("data[latitude]", 			latitude);
			wr.addParameter("data[longitude]", 	  		longitude);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.geosoundRequest(wr);
		}
		
		/// <summary>
		/// Takes the doi and coordinates from the channel record and delegates to the overload
		/// above.
		/// </summary>
		public void updateChannelCoordinates(CDataChannel channel, ChannelActionDelegate callBack)
		{
			this.updateChannelCoordinates( channel.doi, channel.latitude, channel.longitude, callBack);
		}
		
		/// <summary>
		/// The published value is passed through as the given int, with no conversion.
		/// </summary>
		public void setChannelPublished(string channeldoi, int published, ChannelActionDelegate callBack)
		{
			callBacksAction["setChannelPublished"]		= callBack;
			WebRequest wr = new WebRequest("setChannelPublished", this);
			wr.addParameter("control[channeldoi]", 		channeldoi);
			wr.addParameter("control[published]", 	  	published);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void setChannelTimeline(string channeldoi, int timeline, ChannelActionDelegate callBack)
		{
			callBacksAction["setChannelTimeline"]		= callBack;
			WebRequest wr = new WebRequest("setChannelTimeline", this);
			wr.addParameter("control[channeldoi]", 		channeldoi);
			wr.addParameter("control[timeline]", 	  	timeline);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void linkGeoSound(string channeldoi, string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction["linkGeoSound"]		= callBack;
			WebRequest wr = new WebRequest("linkGeoSound", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("geosounddoi", 	  	geosounddoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void linkUserGeoSound(string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction["linkUserGeoSound"]		= callBack;
			WebRequest wr = new WebRequest("linkUserGeoSound", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}
		
		public void unlinkGeoSound(string channeldoi, string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction["unlinkGeoSound"]		= callBack;
			WebRequest wr = new WebRequest("unlinkGeoSound", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("geosounddoi", 	  	geosounddoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void linkSoundCourse(string channeldoi, string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction["linkSoundCourse"]		= callBack;
			WebRequest wr = new WebRequest("linkSoundCourse", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("soundcoursedoi", 	soundcoursedoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}
		
		public void unlinkSoundCourse(string channeldoi, string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction["unlinkSoundCourse"]		= callBack;
			WebRequest wr = new WebRequest("unlinkSoundCourse", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("soundcoursedoi", 	soundcoursedoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void clearGeoSoundChannelLink(string geosounddoi, ChannelActionDelegate callBack)
		{
			callBacksAction["clearGeoSoundChannelLink"]		= callBack;
			WebRequest wr = new WebRequest("clearGeoSoundChannelLink", this);
			wr.addParameter("geosounddoi", geosounddoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void clearSoundCourseChannelLink(string soundcoursedoi, ChannelActionDelegate callBack)
		{
			callBacksAction["clearSoundCourseChannelLink"]		= callBack;
			WebRequest wr = new WebRequest("clearSoundCourseChannelLink", this);
			wr.addParameter("soundcoursedoi", soundcoursedoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		public void hasRights(string channeldoi, ChannelActionDelegate callBack)
		{
			callBacksAction["hasRights"]		= callBack;
			WebRequest wr = new WebRequest("hasRights", this);
			wr.addParameter("channeldoi", channeldoi);
			wr.delegateFunction = new WebRequestDelegate(genericActionDelegate);
			webController.channelRequest(wr);
		}

		/// <summary>
		/// All result requests share listChannelDelegate as their reply handler. This one sends the
		/// language, application doi, owner mode as 1 or 0, the data version and the channel test
		/// code.
		/// </summary>
		public void listChannel(ChannelResultDelegate callBack)
		{
			callBacksResult["listChannel"]		= callBack;
			WebRequest wr = new WebRequest("listChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			wr.addParameter("control[ownermode]",		CUser.Instance.OwnerMode	? 1 : 0);
			wr.addParameter("control[dataversion]", dataversion);
			wr.addParameter("control[testcode]", CGuiTestCode.ChannelTestCode);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		/// <summary>
		/// Like listChannel but without the application doi or the test code, and under its own
		/// callback key.
		/// </summary>
		public void listApplicationChannel(ChannelResultDelegate callBack)
		{
			callBacksResult["listApplicationChannel"]		= callBack;
			WebRequest wr = new WebRequest("listApplicationChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[ownermode]",		CUser.Instance.OwnerMode	? 1 : 0);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		//
		// ListLocalChannel params latitude, longitude, radius
		//
		public void listLocalChannel(double latitude, double longitude, double radius, ChannelResultDelegate callBack)
		{
			// Sent as action listChannel with locationmode 1 plus latitude, longitude and radius.
			// It therefore shares the listChannel callback slot: calling it while a plain
			// listChannel is pending replaces that callback.
			callBacksResult["listChannel"]		= callBack;
			WebRequest wr = new WebRequest("listChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[wlDoi]", 			IxnoTor.Instance.application_doi);
			wr.addParameter("control[ownermode]",		CUser.Instance.OwnerMode	? 1 : 0);
			wr.addParameter("control[latitude]",		latitude);
			wr.addParameter("control[longitude]",		longitude);
			wr.addParameter("control[radius]",			radius);
			wr.addParameter("control[locationmode]",	1);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}
		
		/// <summary>
		/// The reply goes through listChannelDelegate, so the callback receives a list rather than
		/// a single channel.
		/// </summary>
		public void getChannel(string channeldoi, ChannelResultDelegate callBack)
		{
			callBacksResult["getChannel"]		= callBack;
			WebRequest wr = new WebRequest("getChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("channeldoi", channeldoi);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		public void getHighlightChannel(ChannelResultDelegate callBack)
		{
			callBacksResult["getHighlightChannel"]		= callBack;
			WebRequest wr = new WebRequest("getHighlightChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		public void getApplicationHighlightChannel(ChannelResultDelegate callBack)
		{
			callBacksResult["getApplicationHighlightChannel"]		= callBack;
			WebRequest wr = new WebRequest("getApplicationHighlightChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		public void listHighlightChannel(ChannelResultDelegate callBack)
		{
			callBacksResult["listHighlightChannel"]		= callBack;
			WebRequest wr = new WebRequest("listHighlightChannel", this);
			wr.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			wr.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			wr.addParameter("control[dataversion]", dataversion);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}


		/// <summary>
		/// Also sent as listChannel, filtered only by geosounddoi and without language or data
		/// version, so it shares that callback slot.
		/// </summary>
		public void listGeoSoundChannel(string geosounddoi, ChannelResultDelegate callBack)
		{
			callBacksResult["listChannel"]		= callBack;
			WebRequest wr = new WebRequest("listChannel", this);
			wr.addParameter("geosounddoi", geosounddoi);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		/// <summary>
		/// Same as listGeoSoundChannel but filtered by soundcoursedoi, and it shares the same
		/// listChannel slot.
		/// </summary>
		public void listSoundCourseChannel(string soundcoursedoi, ChannelResultDelegate callBack)
		{
			callBacksResult["listChannel"]		= callBack;
			WebRequest wr = new WebRequest("listChannel", this);
			wr.addParameter("soundcoursedoi", soundcoursedoi);
			wr.delegateFunction = new WebRequestDelegate(listChannelDelegate);
			webController.channelRequest(wr);
		}

		/// <summary>
		/// Builds the list from nbItem and channels. nbItem is unboxed as long, so it must arrive
		/// as a JSON integer, and channels must hold at least nbItem objects; for example, nbItem 2
		/// reads channels[0] and channels[1]. On an error status the callback still runs, with an
		/// empty list. A reply whose action has no pending callback is only logged.
		/// </summary>
		public void listChannelDelegate(WebRequest webRequest, string returnedString)
		{
			List<CDataChannel> res = new List<CDataChannel>();

			Dictionary<string, object> j = MiniJSON.Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus (ref j)) {
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				for (int i = 0; i < nbItem; i++) {
					CDataChannel dataChannel = new CDataChannel();
					res.Add (this.PopulateChannel(ref dataChannel, (Dictionary<string,object>)((List<object>)j["channels"])[i]));
				}
			} else {
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			if (callBacksResult.ContainsKey(webRequest.actionName))
			{
				ChannelResultDelegate callBack = callBacksResult[webRequest.actionName];
				callBacksResult.Remove(webRequest.actionName);
				callBack(res);
			} else {
				Debug.Log (webRequest.actionName + " - Not found");
			}
		}
	}

	/// <summary>
	/// Data record that the channel requests fill and the current-channel logic reads. Its fields
	/// and defaults match CDataMonoChannel, and SetCurrentChannel builds one from that type through
	/// Init. fullTitle and hasPicture compute their value on each read and ignore assignment.
	/// </summary>
	public class CDataChannel : CData
	{
		public CDataChannel () {
		}

		public string fullTitle {
			get {
				return (subtitle == string.Empty) ? title : title + " (" + subtitle + ")" ;
			}
			set { }
		}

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
		/// <summary>
		/// Both dates keep this all-zero text until PopulateChannel copies the server strings in.
		/// </summary>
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
