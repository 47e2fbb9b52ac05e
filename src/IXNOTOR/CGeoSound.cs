/*
 * Wraps the server's geosound actions and keeps track of the geosound and map marker now playing.
 * Each public request method stores its callback under the action name in one of two dictionaries,
 * builds a WebRequest with that name, routes the reply to one of two handlers and sends it through
 * the WebController. genericActionDelegate passes the decoded JSON of single actions to the
 * waiting callback, while ListGeoSoundDelegate turns list replies into CDataGeoSound objects
 * through PopulateGeoSound. Both handlers look up the callback by action name, remove it and call
 * it once, so at most one caller per action name is waiting at a time. The class is a lazily
 * created singleton reached through Instance, which runs Init to create the dictionaries every
 * request method writes into.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityThreading;
using System;
using MiniJSON;
using UnitySlippyMap;

namespace IXNOTOR
{
	/// <summary>
	/// Singleton; it also passes itself as the second constructor argument of every WebRequest it
	/// builds.
	/// </summary>
	public class CGeoSound : CWebInterface
	{
		/// <summary>
		/// Volatile so that the unlocked null check in Instance reads the value written under the
		/// lock.
		/// </summary>
		private static volatile CGeoSound _instance;
		/// <summary>
		/// Taken from WebController.Instance in Init; every request method sends through it.
		/// </summary>
		private WebController webController;
		
		/// <summary>
		/// Pending callbacks for list-style requests, keyed by action name, filled by the list and
		/// get methods and emptied by ListGeoSoundDelegate. A second request under a name that is
		/// still waiting replaces the earlier callback.
		/// </summary>
		private Dictionary<string, GeoSoundResultDelegate> callBacksResult;
		/// <summary>
		/// Pending callbacks for single actions, keyed by action name and consumed by
		/// genericActionDelegate under the same replace-on-repeat rule.
		/// </summary>
		private Dictionary<string, GeoSoundActionDelegate> callBacksAction;

        /// <summary>
        /// Map marker of the geosound now playing; both SetCurrentPlayingGeoSound overloads set it
        /// together with the geosound, and ClearCurrentPlayingGeoSound sets it to null.
        /// </summary>
        private Marker currentPlayingMarker;

        public Marker CurrentPlayingMarker
        {
            get { return currentPlayingMarker; }
            set { currentPlayingMarker = value; }
        }

        private CDataGeoSound currentPlayingGeosound;

        /// <summary>
        /// The getter never returns null: the first read builds a blank placeholder with empty
        /// strings and every listed flag false. The setter copies fields into the held object
        /// instead of storing value, so references taken earlier from the getter see the new
        /// values.
        /// </summary>
        public CDataGeoSound CurrentPlayingGeosound {
			get 
			{
                if(currentPlayingGeosound == null)
                {
                    // duration and every field not listed here keep whatever defaults
                    // CDataGeoSound gives them.
                    currentPlayingGeosound = new CDataGeoSound();
                    currentPlayingGeosound.doi = string.Empty;
                    currentPlayingGeosound.title = string.Empty;
                    currentPlayingGeosound.description = string.Empty;
                    currentPlayingGeosound.author = string.Empty;
                    currentPlayingGeosound.picture = string.Empty;
                    currentPlayingGeosound.thumbpicture = string.Empty;
                    currentPlayingGeosound.information = false;
                    currentPlayingGeosound.information_minipanel = false;
                    currentPlayingGeosound.playercontrol = false;
                    currentPlayingGeosound.synchro = false;
                    currentPlayingGeosound.rankinfo = false;
                }

                return currentPlayingGeosound; 
			}
			set 
			{
                // value must be non-null. Only the fields listed below are copied, so soundFile,
                // coordinates, radius and the other fields of the held object keep their previous
                // values.
                if (currentPlayingGeosound == null)
                {
                    currentPlayingGeosound = new CDataGeoSound();
                }

                currentPlayingGeosound.doi = value.doi;
                currentPlayingGeosound.title = value.title;
                currentPlayingGeosound.description = value.description;
                currentPlayingGeosound.author = value.author;
                currentPlayingGeosound.picture = value.picture;
                currentPlayingGeosound.thumbpicture = value.thumbpicture;
                currentPlayingGeosound.duration = value.duration;
                currentPlayingGeosound.information = value.information;
                currentPlayingGeosound.information_minipanel = value.information_minipanel;
                currentPlayingGeosound.playercontrol = value.playercontrol;
                currentPlayingGeosound.synchro = value.synchro;
                currentPlayingGeosound.rankinfo = value.rankinfo;
            }
		}

        /// <summary>
        /// Plain counter exposed for other classes; nothing in this file reads or changes it.
        /// </summary>
        private int countPlayingGeoSound;
        public int CountPlayingGeoSound
        {
            get { return countPlayingGeoSound; }
            set { countPlayingGeoSound = value; }
        }


        private UnityThreading.ActionThread myThread;

        /// <summary>
        /// Read from the settings once, when the singleton is constructed.
        /// </summary>
        private string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);

        /// <summary>
        /// Sent as control[dataversion] with the map and list queries below.
        /// </summary>
        int dataversion = 4;

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        private CGeoSound() 
		{		
		}

		private static object _lock = new object();
		/// <summary>
		/// Double-checked locking: the outer check skips the lock once the instance exists, and the
		/// inner check stops two threads that both saw null from each building an instance. Init
		/// runs inside the lock on the path where the outer check saw null.
		/// </summary>
		public static CGeoSound Instance
		{
			get {
				if (_instance == null)
				{
					lock (_lock){
						if (_instance == null){
							_instance = new CGeoSound();
						}
						_instance.Init();
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Must run before any request method, because each of them writes into the callback
		/// dictionaries created here.
		/// </summary>
		private void Init()
		{
			webController = WebController.Instance;

            callBacksResult = new Dictionary<string, GeoSoundResultDelegate>();
            callBacksAction = new Dictionary<string, GeoSoundActionDelegate>();
        }

        /// <summary>
        /// Unlike the other overload, this one writes the mono data into the held geosound object
        /// through its Init instead of replacing it, so that object must already exist, for example
        /// after a read of CurrentPlayingGeosound.
        /// </summary>
        public void SetCurrentPlayingGeoSound(CDataMonoGeoSound monoGeo, Marker marker)
        {            
            currentPlayingGeosound.Init<CDataMonoGeoSound, CDataGeoSound>(monoGeo);
            currentPlayingMarker = marker;
        }

        /// <summary>
        /// Stores the given object itself, so later changes the caller makes to geo show through
        /// CurrentPlayingGeosound, and the property setter then copies fields into geo.
        /// </summary>
        public void SetCurrentPlayingGeoSound(CDataGeoSound geo, Marker marker)
        {
            this.currentPlayingGeosound = geo;
            currentPlayingMarker = marker;
        }

        /// <summary>
        /// Blanks only doi, title, author and thumbpicture; description, picture, flags and the
        /// remaining fields keep their old values. It then drops the marker and tells the footer to
        /// clear its playing display.
        /// </summary>
        public void ClearCurrentPlayingGeoSound()
        {
            currentPlayingGeosound.doi = string.Empty;
            currentPlayingGeosound.title = string.Empty;
            currentPlayingGeosound.author = string.Empty;
            currentPlayingGeosound.thumbpicture = string.Empty;

            currentPlayingMarker = null;
            
            CLayoutFooter.Instance.clearPlayingGeoSound();
        }

        /// <summary>
        /// Refreshes only the sound file of an existing geosound, choosing the variant the same way
        /// PopulateGeoSound does.
        /// </summary>
        public void updateSoundFile(ref CDataGeoSound geoSound, Dictionary<string, System.Object> j)
        {

            // The third argument is true only when both the current channel and this geosound are
            // in synchro mode; getJsonSoundFile receives that flag together with the key.
            geoSound.soundFile = CWebInterface.getJsonSoundFile(ref j, "geosound_soundfile", (CChannel.Instance.isSynchro && geoSound.synchro));

        }

        /// <summary>
        /// Fills geoSound from one JSON object of a reply and returns the same instance. Keys read
        /// with a plain indexer are required, and a missing one throws KeyNotFoundException; keys
        /// checked with ContainsKey fall back to empty strings, false, 0 or UserType.free. Flags
        /// arrive as strings and count as true only when equal to "1".
        /// </summary>
        public CDataGeoSound PopulateGeoSound(ref CDataGeoSound geoSound, Dictionary<string, System.Object> j)
        {
            // doi, creationdate, title and color are required string keys; date, read next, is
            // optional.
            geoSound.doi = (string)j["geosound_doi"];
            geoSound.creationdate = (string)j["geosound_creationdate"];
            geoSound.title = (string)j["geosound_title"];
            geoSound.color = (string)j["geosound_color"];
            geoSound.date = ((j.ContainsKey("geosound_date")) ? (string)j["geosound_date"] : string.Empty);

            //add fullname if empty
            var author = (string)j["geosound_author"];
            // An empty author is replaced by the owner's full name, for example firstname "A" and
            // lastname "B" give "A B". The curator below follows the same rule.
            if (author.Length == 0)
            {
                author = (string)j["firstname"] + " " + (string)j["lastname"];
            }
            geoSound.author = author;
            //add fullname if empty
            var curator = (string)j["geosound_curator"];
            if (curator.Length == 0)
            {
                curator = (string)j["firstname"] + " " + (string)j["lastname"];
            }
            geoSound.curator = curator;

            geoSound.description = (string)j["geosound_description"];
            // Path-like values go through getJsonPathFile instead of a direct string cast.
            geoSound.url = CWebInterface.getJsonPathFile(ref j, "geosound_url");
            geoSound.urlprovider = CWebInterface.getJsonPathFile(ref j, "geosound_urlprovider");

            geoSound.picture = CWebInterface.getJsonPathFile(ref j, "geosound_picture");
            geoSound.thumbpicture = CWebInterface.getJsonPathFile(ref j, "geosound_thumbpicture");

            // Enum names are parsed ignoring case. A value that matches no member makes Enum.Parse
            // throw, and the exception leaves ListGeoSoundDelegate before its callback runs.
            geoSound.geoSoundClass = (GeoSoundClass)System.Enum.Parse(typeof(GeoSoundClass), j["geosound_class"].ToString(), true);

            geoSound.geoSoundType = (GeoSoundType)System.Enum.Parse(typeof(GeoSoundType), j["geosound_type"].ToString(), true);
            geoSound.geoSoundShapeType = (GeoSoundShapeType)System.Enum.Parse(typeof(GeoSoundShapeType), j["geosound_shapetype"].ToString(), true);

            // Set before the sound file, because the file choice on the next step depends on this
            // flag.
            geoSound.synchro = j.ContainsKey("geosound_synchro") && (string)(j["geosound_synchro"]) == "1";

            geoSound.soundFile = CWebInterface.getJsonSoundFile(ref j, "geosound_soundfile", (CChannel.Instance.isSynchro && geoSound.synchro));
                     
            geoSound.soundFileName = (string)j["geosound_soundfilename"];
            geoSound.soundfilesource = CWebInterface.getJsonPathFile(ref j, "soundfilesource");

            // Required key, unlike the guarded flags around it: if it is missing the indexer
            // throws.
            geoSound.externalsound = (string)j["externalsound"] == "1";

            geoSound.duration = Convert.ToDouble(j["geosound_duration"]);
            geoSound.volume = Convert.ToDouble(j["geosound_volume"]);

            geoSound.streamlive = (j.ContainsKey("geosound_streamlive")) && (string)(j["geosound_streamlive"]) == "1";
            geoSound.streamurl = CWebInterface.getJsonPathFile(ref j, "geosound_streamurl");

            geoSound.wormhole = (j.ContainsKey("geosound_wormhole")) && (string)(j["geosound_wormhole"]) == "1";
            // Wormhole fields are optional and default to false and an empty channel doi.
            geoSound.wormhole_channeldoi = ((j.ContainsKey("geosound_wormhole_channeldoi")) ? (string)j["geosound_wormhole_channeldoi"] : string.Empty);

            // The position and the source position are both required.
            geoSound.latitude = Convert.ToDouble(j["latitude"]);
            geoSound.longitude = Convert.ToDouble(j["longitude"]);
            geoSound.source_latitude = Convert.ToDouble(j["source_latitude"]);
            geoSound.source_longitude = Convert.ToDouble(j["source_longitude"]);

            // Adds nothing while it is 0, but is added to both rectangle sides and to the circle
            // radius.
            int offsetRadius = 0;

            // A rectangle's radius is derived as half its diagonal, the radius of the circle that
            // encloses it; for example width 30 and height 40 give sqrt(900 + 1600) / 2 = 25. Any
            // other shape reads radius directly.
            if (geoSound.geoSoundShapeType == GeoSoundShapeType.rectangle)
            {
                geoSound.rectwidth = Convert.ToDouble(j["geosound_rectwidth"]) + offsetRadius;
                geoSound.rectheight = Convert.ToDouble(j["geosound_rectheight"]) + offsetRadius;
                // The orientation is stored but plays no part in the radius below.
                geoSound.rectorientation = Convert.ToDouble(j["geosound_rectorientation"]);

                //hypot of the rectangle
                geoSound.radius = Math.Sqrt(Math.Pow(geoSound.rectwidth, 2) + Math.Pow(geoSound.rectheight, 2)) / 2;
            }
            else
            {
                geoSound.radius = Convert.ToDouble(j["radius"]) + offsetRadius;
            }

            // published and borne are required flags; the flags after them are optional.
            geoSound.published = (string)(j["geosound_published"]) == "1";
            geoSound.borne = (string)(j["geosound_borne"]) == "1";
            geoSound.geosound_mute = j.ContainsKey("geosound_mute") && (string)j["geosound_mute"] == "1";
            // Both ranks default to 0 when their keys are absent; the two keys differ only by an
            // underscore and fill separate fields.
            geoSound.geosoundrank = (!j.ContainsKey("geosoundrank")) ? 0 : Convert.ToInt32(j["geosoundrank"]);
            geoSound.rank = (!j.ContainsKey("geosound_rank")) ? 0 : Convert.ToInt32(j["geosound_rank"]);
            geoSound.rankinfo = j.ContainsKey("geosound_rankinfo") && (string)(j["geosound_rankinfo"]) == "1";
            geoSound.insitu = j.ContainsKey("geosound_insitu") && (string)j["geosound_insitu"] == "1";
            geoSound.ambient = j.ContainsKey("geosound_ambient") && (string)j["geosound_ambient"] == "1";
            geoSound.once = j.ContainsKey("geosound_once") && (string)j["geosound_once"] == "1";

            geoSound.information = (j.ContainsKey("geosound_information")) && (string)(j["geosound_information"]) == "1";
            geoSound.information_minipanel = (j.ContainsKey("geosound_information_minipanel")) && (string)(j["geosound_information_minipanel"]) == "1";
            geoSound.playercontrol = (j.ContainsKey("geosound_playercontrol")) && (string)(j["geosound_playercontrol"]) == "1";

            // Required; note the key is geosound_nbview, in the singular.
            geoSound.nbviews = Convert.ToInt32(j["geosound_nbview"]);

            // Owner details are required keys.
            geoSound.userdoi = (string)j["userdoi"];
            geoSound.firstname = (string)j["firstname"];
            geoSound.lastname = (string)j["lastname"];
            geoSound.email = (string)j["email"];
            // Parsed ignoring case when present; when absent the user counts as free.
            geoSound.usertype = (!j.ContainsKey("usertype")) ? UserType.free : (UserType)System.Enum.Parse(typeof(UserType), (string)j["usertype"], true);
            // The string cast applies to whichever branch is chosen, so a present value must be a
            // JSON string.
            geoSound.favoriteDoi = (string)((!j.ContainsKey("favorites_doi")) ? string.Empty : j["favorites_doi"]);

            geoSound.historyDoi = (string)((!j.ContainsKey("history_doi")) ? string.Empty : j["history_doi"]);
            geoSound.history_creationdate = (string)((!j.ContainsKey("history_creationdate")) ? string.Empty : j["history_creationdate"]);

            // Sharing fields are all optional: absent keys give false or empty strings.
            geoSound.sharedwithme = (j.ContainsKey("sharedwithme")) && (string)(j["sharedwithme"]) == "1";
            geoSound.sharedfromme = (j.ContainsKey("sharedfromme")) && (string)(j["sharedfromme"]) == "1";
            geoSound.pending = (j.ContainsKey("pending")) && (string)(j["pending"]) == "1";
            geoSound.sharedwith_userdoi = ((j.ContainsKey("sharedwith_userdoi")) ? (string)j["sharedwith_userdoi"] : string.Empty);
            geoSound.sharedwith_firstname = ((j.ContainsKey("sharedwith_firstname")) ? (string)j["sharedwith_firstname"] : string.Empty);
            geoSound.sharedwith_lastname = ((j.ContainsKey("sharedwith_lastname")) ? (string)j["sharedwith_lastname"] : string.Empty);
            geoSound.sharedwith_email = ((j.ContainsKey("sharedwith_email")) ? (string)j["sharedwith_email"] : string.Empty);

            // Same object as the ref argument, returned so callers can use it inline.
            return geoSound;
        }
        
        /// <summary>
        /// Reply handler for every single-action request. The callback runs whether the server
        /// reported success or an error; on error the raw reply is also passed to CError with the
        /// action name.
        /// </summary>
        public void genericActionDelegate(WebRequest webRequest, string returnedString)
        {
            // An empty or null body becomes a small error object, so checkJsonErrorStatus sees a
            // failure and the callback still gets a dictionary.
            if (returnedString == null || returnedString == string.Empty)
            {
                returnedString = "{\"error\": \"nok\"}";
            }

            // The result is cast with as, so a body that is not a JSON object yields null here.
            Dictionary<string, System.Object> j = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;
            // Nothing extra happens on success; the callback below receives the decoded object in
            // both cases.
            if (CWebInterface.checkJsonErrorStatus(ref j))
            {
            }
            else
            {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // Removes the callback and then runs it once, so a late duplicate reply for the same
            // action finds nothing to call, and a request the callback makes keeps its own.
            if (callBacksAction.ContainsKey(webRequest.actionName))
            {                
                GeoSoundActionDelegate callBack = callBacksAction[webRequest.actionName];
                    
                callBacksAction.Remove(webRequest.actionName);
                callBack(webRequest.actionName, j);
            }           
        }
        
        /// <summary>
        /// Builds a local draft of a new geosound from the signed-in user without contacting the
        /// server; createGeoSound later sends a subset of these fields.
        /// </summary>
        public CDataGeoSound CreateDefaultGeoSoundData(double latitude, double longitude, double radius)
        {
            CDataGeoSound geoSound = new CDataGeoSound();

            //Set default values
            geoSound.title = CLabel.getLabel(LabelID.NewSound) + " - " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            geoSound.author = CUser.Instance.CurrentUser.firstname + " " + CUser.Instance.CurrentUser.lastname;
            geoSound.curator = string.Empty;

            geoSound.description = CLabel.getLabel(LabelID.NewSound);
            geoSound.creationdate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            // Pro users create pro geosounds, all others amateur ones.
            geoSound.geoSoundClass = CUser.Instance.isUserPro ? GeoSoundClass.pro : GeoSoundClass.amateur;
            geoSound.geoSoundType = GeoSoundType.stereo;
            geoSound.soundFile = string.Empty;

            geoSound.latitude = latitude;
            geoSound.longitude = longitude;
            // Shape type is not set here, so it keeps the CDataGeoSound default.
            geoSound.radius = radius;
            geoSound.published = false;

            geoSound.userdoi = CUser.Instance.CurrentUser.userdoi;
            geoSound.firstname = CUser.Instance.CurrentUser.firstname;
            geoSound.lastname = CUser.Instance.CurrentUser.lastname;
            geoSound.email = CUser.Instance.CurrentUser.email;
            geoSound.usertype = CUser.Instance.CurrentUser.userType;

            return geoSound;
        }
        /// <summary>
        /// Each request method follows the same steps: store the callback under the action name,
        /// build a WebRequest with that name and its parameters, route the reply to
        /// genericActionDelegate, then send through geosoundRequest. The callback is stored before
        /// sending so it is in place whenever the reply arrives. Calling again before the reply
        /// replaces the stored callback, so the first reply reaches the newest caller and the later
        /// reply finds none.
        /// </summary>
        public void checkSoundCloudFile(string url, GeoSoundActionDelegate callBack)
        {
            callBacksAction["checkSoundCloudFile"] = callBack;

            WebRequest webRequest = new WebRequest("checkSoundCloudFile", this);
            webRequest.addParameter("url", url);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }
        /// <summary>
        /// Same shape as updateGeoSoundSoundFile, but passes a URL instead of uploading a file.
        /// </summary>
        public void updateSoundCloudFile(string geosounddoi, GeoSoundType geoSoundType, string soundfilename, string url, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateSoundCloudFile"] = callBack;

            WebRequest webRequest = new WebRequest("updateSoundCloudFile", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("soundfilename", soundfilename);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());
            webRequest.addParameter("url", url);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }
        /// <summary>
        /// Uploads the file at pathToFile as the sound part of the request.
        /// </summary>
        public void updateGeoSoundSoundFile(string geosounddoi, GeoSoundType geoSoundType, string soundfilename, string pathToFile, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundSoundFile"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSoundSoundFile", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("soundfilename", soundfilename);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());
            webRequest.addFile("sound", pathToFile);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);

            Debug.Log("updateGeoSoundSoundFile " + geosounddoi + " - " + geoSoundType + " - " + soundfilename + " - " + pathToFile);
        }

        /// <summary>
        /// Points the geosound at a sound already in the library by its doi, with no upload.
        /// </summary>
        public void updateGeoSoundSoundFileFromLibrary(string geosounddoi, GeoSoundType geoSoundType, string sounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundSoundFileFromLibrary"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSoundSoundFileFromLibrary", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("sounddoi", sounddoi);
            webRequest.addParameter("geosound_type", geoSoundType.ToString());           
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Both updateGeoSoundPicture overloads use one action name and so share one callback slot;
        /// with a path upload and a byte upload in flight together, only the later caller is
        /// notified.
        /// </summary>
        public void updateGeoSoundPicture(string geosounddoi, string pathToFile, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundPicture"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addFile("picture", pathToFile);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends the image bytes directly instead of a file path.
        /// </summary>
        public void updateGeoSoundPicture(string geosounddoi, byte[] binarydataFile, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundPicture"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addBinaryData("picture", binarydataFile);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void deleteGeoSoundPicture(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["deleteGeoSoundPicture"] = callBack;

            WebRequest webRequest = new WebRequest("deleteGeoSoundPicture", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// touserdoi goes out as an array next to a single email string.
        /// </summary>
        public void shareGeoSound(string geosounddoi, string[] touserdoi, string touseremail, GeoSoundActionDelegate callBack)
        {
            callBacksAction["shareGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("shareGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("touserdoi", touserdoi);
            webRequest.addParameter("touseremail", touseremail);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void acceptSharedGeoSound(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["acceptSharedGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("acceptSharedGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// A list request: its callback goes into callBacksResult and the reply is parsed by
        /// ListGeoSoundDelegate.
        /// </summary>
        public void listPendingSharedGeoSoundWithMe(GeoSoundResultDelegate callBack)
        {
            callBacksResult["listPendingSharedGeoSoundWithMe"] = callBack;

            WebRequest webRequest = new WebRequest("listPendingSharedGeoSoundWithMe", this);
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void muteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("muteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void unmuteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["unmuteGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("unmuteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Takes no doi and sends no parameters beyond the action name.
        /// </summary>
        public void unmuteAllGeoSound(GeoSoundActionDelegate callBack)
        {
            callBacksAction["unmuteAllGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("unmuteAllGeoSound", this);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Identifies its target by user doi rather than geosound doi, as does unmuteUserGeoSound.
        /// </summary>
        public void muteUserGeoSound(string fromuserdoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteUserGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("muteUserGeoSound", this);
            webRequest.addParameter("fromuserdoi", fromuserdoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void unmuteUserGeoSound(string fromuserdoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["unmuteUserGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("unmuteUserGeoSound", this);
            webRequest.addParameter("fromuserdoi", fromuserdoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Identifies its target by sound course doi, as does unmuteSoundCourse.
        /// </summary>
        public void muteSoundCourse(string soundcoursedoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteSoundCourse"] = callBack;

            WebRequest webRequest = new WebRequest("muteSoundCourse", this);
            webRequest.addParameter("soundcoursedoi", soundcoursedoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void unmuteSoundCourse(string soundcoursedoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["unmuteSoundCourse"] = callBack;

            WebRequest webRequest = new WebRequest("unmuteSoundCourse", this);
            webRequest.addParameter("soundcoursedoi", soundcoursedoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Identifies its target by coordinates instead of a doi.
        /// </summary>
        public void muteLocalGeoSound(double latitude, double longitude, GeoSoundActionDelegate callBack)
        {
            callBacksAction["muteLocalGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("muteLocalGeoSound", this);
            webRequest.addParameter("latitude", latitude);
            webRequest.addParameter("longitude", longitude);            
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// geoSound is only read; nothing from the reply is written back into it here, so the
        /// caller's callback must take any result from the JSON it receives.
        /// </summary>
        public void createGeoSound(CDataGeoSound geoSound, GeoSoundActionDelegate callBack)
        {
            callBacksAction["createGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("createGeoSound", this);
            webRequest.addParameter("data[geosound_title]", geoSound.title);
            webRequest.addParameter("data[geosound_author]", geoSound.author);
            webRequest.addParameter("data[geosound_curator]", geoSound.curator);
            webRequest.addParameter("data[geosound_description]", geoSound.description);
            webRequest.addParameter("data[geosound_type]", geoSound.geoSoundType.ToString());
            webRequest.addParameter("data[geosound_class]", geoSound.geoSoundClass.ToString());
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);
            // Uses IxnoTor.Instance.application_doi, not the wlDoi field read from settings.
            webRequest.addParameter("data[geosound_wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Like createGeoSound but addressed by geosounddoi, without the application doi and with
        /// the sound file name added.
        /// </summary>
        public void updateGeoSound(string geosounddoi, CDataGeoSound geoSound, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);                        
            webRequest.addParameter("data[geosound_title]", geoSound.title);
            webRequest.addParameter("data[geosound_author]", geoSound.author);
            webRequest.addParameter("data[geosound_curator]", geoSound.curator);
            webRequest.addParameter("data[geosound_description]", geoSound.description);
            webRequest.addParameter("data[geosound_type]", geoSound.geoSoundType.ToString());
            webRequest.addParameter("data[geosound_class]", geoSound.geoSoundClass.ToString());
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);
            webRequest.addParameter("data[geosound_soundfilename]", geoSound.soundFileName);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Sends only latitude, longitude and radius from geoSound.
        /// </summary>
        public void updateGeoSoundCoordinates(string geosounddoi, CDataGeoSound geoSound, GeoSoundActionDelegate callBack)
        {
            callBacksAction["updateGeoSoundCoordinates"] = callBack;

            WebRequest webRequest = new WebRequest("updateGeoSoundCoordinates", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("data[latitude]", geoSound.latitude);
            webRequest.addParameter("data[longitude]", geoSound.longitude);
            webRequest.addParameter("data[radius]", geoSound.radius);            
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void deleteGeoSound(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["deleteGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("deleteGeoSound", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void setGeoSoundVolume(string geosounddoi, float volume, GeoSoundActionDelegate callBack)
        {
            callBacksAction["setGeoSoundVolume"] = callBack;

            WebRequest webRequest = new WebRequest("setGeoSoundVolume", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("volume", volume);

            Debug.Log("setGeoSoundVolume: " + volume);

            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// published, borne and insitu in these setters are ints sent as given; no range check
        /// happens here.
        /// </summary>
        public void setGeoSoundPublished(string geosounddoi, int published, GeoSoundActionDelegate callBack)
        {
            callBacksAction["setGeoSoundPublished"] = callBack;

            WebRequest webRequest = new WebRequest("setGeoSoundPublished", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("published", published);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void setGeoSoundBorne(string geosounddoi, int borne, GeoSoundActionDelegate callBack)
        {
            callBacksAction["setGeoSoundBorne"] = callBack;

            WebRequest webRequest = new WebRequest("setGeoSoundBorne", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("borne", borne);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void setGeoSoundInSitu(string geosounddoi, int insitu, GeoSoundActionDelegate callBack)
        {
            callBacksAction["setGeoSoundInSitu"] = callBack;

            WebRequest webRequest = new WebRequest("setGeoSoundInSitu", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.addParameter("insitu", insitu);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// incGeoSoundView and incGeoSoundPlay send only the doi.
        /// </summary>
        public void incGeoSoundView(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["incGeoSoundView"] = callBack;

            WebRequest webRequest = new WebRequest("incGeoSoundView", this);
            webRequest.addParameter("geosounddoi", geosounddoi);          
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        public void incGeoSoundPlay(string geosounddoi, GeoSoundActionDelegate callBack)
        {
            callBacksAction["incGeoSoundPlay"] = callBack;

            WebRequest webRequest = new WebRequest("incGeoSoundPlay", this);
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.genericActionDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Fetches one geosound with labels in the current language; the reply goes through
        /// ListGeoSoundDelegate, so the callback receives a list rather than a single object.
        /// </summary>
        public void getGeoSound(string geosounddoi, GeoSoundResultDelegate callBack)
        {
            callBacksResult["getGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("getGeoSound", this);            
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());            
            webRequest.addParameter("geosounddoi", geosounddoi);
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }
        
        /// <summary>
        /// Queries geosounds for a map view. A non-null geoLocation takes precedence and sends a
        /// centre and radius with locationmode 1; otherwise a non-null area sends its four corners;
        /// with both null no position is sent. For the channel, PUBLIC adds onlypro set to 1,
        /// PRIVATE adds nothing, and any other value is sent as the channel doi.
        /// </summary>
        public void ListGeoSoundInArea(CGeoRect area, GeoSoundResultDelegate callBack, string channeldoi, CDataGeoLocation geoLocation = null)
        {
            // The key starts with a lowercase l to match the action name, which is what
            // ListGeoSoundDelegate looks up.
            callBacksResult["listGeoSoundInArea"] = callBack;

            WebRequest webRequest = new WebRequest("listGeoSoundInArea", this);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

            // Booleans go to the server as 1 or 0.
            webRequest.addParameter("control[ownermode]", (CUser.Instance.OwnerMode) ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

            if (geoLocation != null)
            {
                webRequest.addParameter("control[latitude]", geoLocation.latitude);
                webRequest.addParameter("control[longitude]", geoLocation.longitude);
                webRequest.addParameter("control[radius]", geoLocation.radius);
                webRequest.addParameter("control[locationmode]", 1);
            }
            else if (area != null)
            {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }

            switch (channeldoi)
            {
                case CChannel.PUBLIC:
                    webRequest.addParameter("control[onlypro]", 1);
                    break;
                case CChannel.PRIVATE: //do nothing
                    break;
                default:
                    webRequest.addParameter("control[channeldoi]", channeldoi);
                    break;
            }
            
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

   
        /// <summary>
        /// Pages through geosounds using itemperpage, page, orderby and searchfor from
        /// navigControl, which is passed by ref but only read. The area corners are sent only when
        /// area is non-null.
        /// </summary>
        public void listUserGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack)
        {
            callBacksResult["listUserGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("listUserGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

            webRequest.addParameter("control[ownermode]", (CUser.Instance.OwnerMode)?1:0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

            if (area != null)
            {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Same paging parameters as listUserGeoSound, but sends no ownermode.
        /// </summary>
        public void listSharedGeoSoundWithMe(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack)
        {
            callBacksResult["listSharedGeoSoundWithMe"] = callBack;

            WebRequest webRequest = new WebRequest("listSharedGeoSoundWithMe", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());


            if (area != null)
            {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }

            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Paged like the others, but with no area filter and no ownermode.
        /// </summary>
        public void listAllSharedGeoSound(ref CNavigControl navigControl, GeoSoundResultDelegate callBack)
        {
            callBacksResult["listAllSharedGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("listAllSharedGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Adds sort direction and playlist mode to the usual paging. For the PUBLIC channel no
        /// channel doi is sent; any other channel doi is sent as it is.
        /// </summary>
        public void listPublicGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack)
        {
            callBacksResult["listPublicGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("listPublicGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[direction]", navigControl.direction);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);

            webRequest.addParameter("control[ownermode]", (CUser.Instance.OwnerMode) ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

            webRequest.addParameter("control[playlistmode]", (IxnoTor.Instance.PlayListMode) ? 1 : 0);

            switch (navigControl.channeldoi)
            {
                case CChannel.PUBLIC:
                    break;
                default:
                    webRequest.addParameter("control[channeldoi]", navigControl.channeldoi);
                    break;
            }                                

            if (area != null)
            {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Registers under the action name listGeoSound, so it shares one callback slot with any
        /// request sent under that name through ListGeoSound. It always sends public 1 and the
        /// channel doi, without the application doi.
        /// </summary>
        public void listChannelGeoSound(ref CNavigControl navigControl, CGeoRect area, GeoSoundResultDelegate callBack)
        {
            callBacksResult["listGeoSound"] = callBack;

            WebRequest webRequest = new WebRequest("listGeoSound", this);
            webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
            webRequest.addParameter("control[page]", navigControl.page);
            webRequest.addParameter("control[orderby]", navigControl.orderby);
            webRequest.addParameter("control[searchfor]", navigControl.searchfor);
            webRequest.addParameter("control[channeldoi]", navigControl.channeldoi);
            webRequest.addParameter("control[public]", 1);

            webRequest.addParameter("control[ownermode]", (CUser.Instance.OwnerMode) ? 1 : 0);
            webRequest.addParameter("control[dataversion]", dataversion);
            webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());

       
            if (area != null)
            {
                webRequest.addParameter("control[longitude_topleft]", area.longitude_topleft);
                webRequest.addParameter("control[latitude_topleft]", area.latitude_topleft);
                webRequest.addParameter("control[longitude_topright]", area.longitude_topright);
                webRequest.addParameter("control[latitude_topright]", area.latitude_topright);
                webRequest.addParameter("control[longitude_bottomright]", area.longitude_bottomright);
                webRequest.addParameter("control[latitude_bottomright]", area.latitude_bottomright);
                webRequest.addParameter("control[longitude_bottomleft]", area.longitude_bottomleft);
                webRequest.addParameter("control[latitude_bottomleft]", area.latitude_bottomleft);
            }
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.geosoundRequest(webRequest);
        }

        /// <summary>
        /// Takes a request the caller has already built: the callback is keyed by its action name,
        /// and the request goes out through SendRequest for the given service instead of
        /// geosoundRequest.
        /// </summary>
        public void ListGeoSound(WebController.Services service, WebRequest webRequest, GeoSoundResultDelegate callBack)
        {           
            callBacksResult[webRequest.actionName] = callBack;            
            webRequest.delegateFunction = new WebRequestDelegate(this.ListGeoSoundDelegate);
            webController.SendRequest(service, webRequest);
        }
        
        /// <summary>
        /// Reply handler for every list request. On success it builds one CDataGeoSound per entry
        /// and reads paging info; on error it reports to CError, and the callback still runs with
        /// an empty list and a freshly constructed CNavigControlInfo.
        /// </summary>
        public void ListGeoSoundDelegate(WebRequest webRequest, string returnedString)
        {
            List<CDataGeoSound> listGeoSound = new List<CDataGeoSound>();
            CNavigControlInfo controlInfo = new CNavigControlInfo();

            Dictionary<string, System.Object> j = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;                    
            if (CWebInterface.checkJsonErrorStatus(ref j))
            {
                // nbItem must be a JSON integer, which MiniJSON gives as a long; it sets how many
                // entries of geosounds are read, for example 3 reads indexes 0, 1 and 2, so the
                // array must hold at least that many.
                int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
                for (int i = 0; i < nbItem; i++)
                {
                    CDataGeoSound geoSound = new CDataGeoSound();
                    listGeoSound.Add(PopulateGeoSound(ref geoSound, (Dictionary<string, System.Object>)((List<System.Object>)j["geosounds"])[i]));
                }

                // Paging info is optional; missing keys give currentpage 1, nbitem 0 and nbpage 0.
                if (j.ContainsKey("info"))
                {
                    Dictionary<string, System.Object> info = (Dictionary<string, System.Object>)j["info"];
                    controlInfo.currentpage = (!info.ContainsKey("currentpage")) ? 1 : Convert.ToInt32(info["currentpage"]);
                    controlInfo.nbitem = (!info.ContainsKey("nbitem")) ? 0 : Convert.ToInt32(info["nbitem"]);
                    controlInfo.nbpage = (!info.ContainsKey("nbpage")) ? 0 : Convert.ToInt32(info["nbpage"]);
                }
            }
            else
            {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // Remove, then invoke once, so only one delivery happens per pending call.
            if (callBacksResult.ContainsKey(webRequest.actionName))
            {
                GeoSoundResultDelegate callBack = callBacksResult[webRequest.actionName];
                
                callBacksResult.Remove(webRequest.actionName);
                callBack(webRequest.actionName, listGeoSound, controlInfo);
            }       
        }
    }
}
