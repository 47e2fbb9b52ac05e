/*
 * Fetches the playlist attached to one geosound from the web service and returns it as a
 * CDataGeoSoundPlayList holding the playlist id, its type and its items. getGeoSoundPlayList
 * stores the caller's callback under the action name, sends the request through the shared
 * WebController and names getGeoSoundPlayListDelegate as the handler. The handler reads the
 * playlist-wide fields from the first JSON item and builds one CDataGeoSoundPlayListItem per item.
 * It then removes and calls the stored callback. genericActionDelegate and callBacksAction handle
 * status-only replies by passing the raw JSON back to the caller.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{

    [System.Serializable]
    public class CDataGeoSoundPlayListItem : CData
    {
        public CDataGeoSoundPlayListItem()
            : base()
        {
            // nothing to do
            
        }

        public string itemTitle=String.Empty;
        public string itemID=String.Empty;
        /// <summary>
        /// Filled through Convert.ToUInt16, so a value above 65535 throws OverflowException even
        /// though the field is 32-bit.
        /// </summary>
        public UInt32 itemOrder;
        public string defaultImageURL;
        public string defaultVideoURL;

    }

    [System.Serializable]
    public class CDataGeoSoundPlayList
    {
        public string playListID=String.Empty;
        public PlayListType playListType;

        /// <summary>
        /// Created only when nbItem is above zero; it stays null for an empty or failed reply.
        /// </summary>
        public List<CDataGeoSoundPlayListItem> playListItems;
        
    }

    /// <summary>
    /// Handle GeoSoundPlayListObject
    /// </summary> 
    public class CGeoSoundPlayList : CWebInterface
    {
        #region Singleton
        private static volatile CGeoSoundPlayList _instance;
        private static object _lock = new object();
        /// <summary>
        /// Lazily created under a lock; Init runs inside that lock, so the controller and both
        /// callback maps are set before first use.
        /// </summary>
        public static CGeoSoundPlayList Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CGeoSoundPlayList();
                        }
                        _instance.Init();
                    }
                }
                return _instance;
            }

        }
 #endregion

        // Base url for database access
        WebController webController;

        // callbacks
        Dictionary<string, PlayListResultDelegate> callBacksResult;
        /// <summary>
        /// Callbacks for status-only replies, keyed by action name; genericActionDelegate reads and
        /// removes them.
        /// </summary>
        Dictionary<string, PlayListActionDelegate> callBacksAction;

        /// <summary>
        /// Cstr
        /// </summary>
        private CGeoSoundPlayList() { }

        /// <summary>
        /// Constructor of the singleton pattern
        /// </summary>
        private void Init()
        {
            webController = WebController.Instance;
            callBacksResult = new Dictionary<string, PlayListResultDelegate>();
            callBacksAction = new Dictionary<string, PlayListActionDelegate>();
        }

        private CDataGeoSoundPlayListItem createGeoSoundPlayListItem(Dictionary<string,System.Object> j)
        {
            CDataGeoSoundPlayListItem item = new CDataGeoSoundPlayListItem();

            // Each playlist_* key must be present; the string casts throw InvalidCastException on
            // non-string values, while the order goes through Convert, so a JSON number or a
            // numeric string both work.
            item.itemID = (string)j["playlist_videoId"];
            item.itemTitle = (string)j["playlist_videotitle"];
            item.itemOrder = Convert.ToUInt16(j["playlist_videoorder"]);
            item.defaultImageURL = (string)j["playlist_defaultImageURL"];
            item.defaultVideoURL = (string)j["playlist_defaultVideoURL"];

            return item;
        }

        // generic action delegate for simple service call results : {"status":"ok"},{"status":"ko","code":"5560"}
        public void genericActionDelegate(WebRequest webRequest, string returnedString)
        {
            // The parsed JSON goes to the callback even when the status check fails, so an error
            // reply reaches the caller as well as being recorded in CError.
            Dictionary<string, System.Object> json = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;

            Debug.Log(returnedString);

            if (CWebInterface.checkJsonErrorStatus(ref json))
            {
                // nothing to do
            }
            else
            {
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            if (callBacksAction.ContainsKey(webRequest.actionName))
            {
                PlayListActionDelegate callBack = callBacksAction[webRequest.actionName];
                callBacksAction.Remove(webRequest.actionName);
                callBack(json);
            }
        }


        /// <summary>
        /// Get the playlist of geosound
        /// </summary>
        public void getGeoSoundPlayList(string geosounddoi, PlayListResultDelegate callBack)
        {
            callBacksResult["listPlayListItem"] = callBack;

            WebRequest webRequest = new WebRequest("listPlayListItem", this);
           
            webRequest.addParameter("control[geosounddoi]", geosounddoi);
            webRequest.delegateFunction = getGeoSoundPlayListDelegate;
            webController.playlistRequest(webRequest);
            
        }

        //
        // Delegate for Web Service
        //
        public void getGeoSoundPlayListDelegate(WebRequest webRequest, string returnedString)
        {
            // Created before parsing so the callback always receives an object; on an error reply
            // it keeps an empty playListID and a null item list.
            CDataGeoSoundPlayList playListResult = new CDataGeoSoundPlayList();

            Dictionary<string, System.Object> json = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;
               
            if (CWebInterface.checkJsonErrorStatus(ref json))
            {           
                // nbItem must be a 64-bit integer, as MiniJSON parses whole numbers; it sets both
                // whether the list exists and how many items are read.
                int nbitems = Mathf.FloorToInt((Int64)json["nbItem"]);
                
                if (nbitems > 0)
                {
                    playListResult.playListItems = new List<CDataGeoSoundPlayListItem>();

                    // The playlist id and type are taken from the first item only; the same fields
                    // in later items are not read.
                    Dictionary<string, System.Object> jsonplaylist = (Dictionary<string, System.Object>)((List<object>)json["items"])[0];

                    playListResult.playListID = (string)jsonplaylist["playlist_playlistId"];

                    // ToString lets playlist_type be a JSON string or number, and Enum.Parse
                    // accepts a member name in any case or a numeric value; anything else throws
                    // ArgumentException.
                    playListResult.playListType =  
                        (PlayListType)System.Enum.Parse(typeof(PlayListType), jsonplaylist["playlist_type"].ToString(), true);
                }

                // With nbItem 0 the loop does nothing and playListItems stays null; with nbItem 2,
                // items[0] and items[1] are each added, so items[0] is read both here and above.
                for (int i = 0; i < nbitems; i++)
                {
                    Dictionary<string, System.Object> items = (Dictionary<string, System.Object>)((List<object>)json["items"])[i];
                    playListResult.playListItems.Add(createGeoSoundPlayListItem(items));
                }

            }
            else
            {
                // Track error for this service return
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // When no callback is stored for the action the reply is only logged; otherwise the
            // callback is removed before being called, so it fires once.
            if (callBacksResult.ContainsKey(webRequest.actionName))
            {
                PlayListResultDelegate callBack = callBacksResult[webRequest.actionName];
                callBacksResult.Remove(webRequest.actionName);
                callBack(playListResult);
            }else
            {
                Debug.Log(webRequest.actionName + " - Not found");
            }

        }

    }
}
