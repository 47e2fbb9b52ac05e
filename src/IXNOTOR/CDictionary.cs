/*
 * Loads localized text entries for one language from the web service and hands them to a caller as
 * a list of CDataDictionary objects. LoadLabel, LoadError and LoadMessage each store the caller's
 * callback under their action name, send a request through the shared WebController and name
 * LoadDictionaryDelegate as the reply handler. That handler parses the JSON and fills one entry
 * per item with PopulateDictionary. It then looks up the callback by the request's action name,
 * removes it and calls it. The class is a lazily created singleton, and Init sets up the
 * controller reference and the callback map.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{
    /// <summary>
    /// Holds one row from the dictionary service; PopulateDictionary copies each field from the
    /// JSON key of the same name.
    /// </summary>
    [System.Serializable]
    public class CDataDictionary : CData
    {
        public CDataDictionary():base() { }

        public String ident;
        public String context;
        public Language lang;
        public String str;
    }
    /// <summary>
    /// Handle the application dictionary object.
    /// It handle all text et tooltip for the the GUI.
    /// </summary> 
    public class CDictionary : CWebInterface
    {
        /// <summary>
        /// Singleton pattern
        /// </summary> 

        private static volatile CDictionary _instance;
        private static object _lock = new object();
        /// <summary>
        /// The lock is taken only while no instance exists, and Init runs inside it, so the
        /// controller and callback map are set before the instance is first returned.
        /// </summary>
        public static CDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CDictionary();
                        }
                        _instance.Init();
                    }
                }
                return _instance;
            }

        }
 
        // Base url for database access
        WebController webController;

        // callbacks
        Dictionary<string, DictionaryResultDelegate> callBacksResult;

        /// <summary>
        /// Cstr
        /// </summary>
        private CDictionary() { }

        /// <summary>
        /// Constructor of the singleton pattern
        /// </summary>
        private void Init()
        {
            webController = WebController.Instance;
            callBacksResult = new Dictionary<string, DictionaryResultDelegate>();
        }

         /// <summary>
        /// Populate the layer Object with the returned dictionary values
        /// </summary>
        /// <param name="dictEntry"></param>
        /// <param name="jsonDict"></param>
        /// <returns></returns>
        public CDataDictionary PopulateDictionary(ref CDataDictionary dictEntry, Dictionary<string, System.Object> jsonDict)
        {
            // Each key must be present and hold a string; a missing key throws
            // KeyNotFoundException and a non-string value throws InvalidCastException.
            dictEntry.ident = (string)jsonDict["ident"];
            dictEntry.context = (string)jsonDict["context"];
            // The language is parsed case-insensitively, so "FR" and "fr" both give Language.fr; a
            // value that matches no member throws ArgumentException.
            dictEntry.lang = (Language)System.Enum.Parse(typeof(Language), (string)jsonDict["lang"],true);
            dictEntry.str = (string)jsonDict["str"];

            // The object passed in is the one returned, so the caller can add it straight to its
            // list.
            return dictEntry;
        }

        /// <summary>
        /// The callback is stored under a fixed key, so a second LoadLabel before the first reply
        /// replaces it: the first reply to arrive goes to the newer callback, and the second finds
        /// none.
        /// </summary>
        public void LoadLabel(Language lang, DictionaryResultDelegate callBack)
        {
            callBacksResult["listDictionaryLabel"] = callBack;

            // The reply handler looks up the callback by webRequest.actionName, so this name has
            // to match the key stored just above.
            WebRequest webRequest = new WebRequest("listDictionaryLabel", this);
            webRequest.addParameter("control[lang]", lang.ToString());
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = LoadDictionaryDelegate;
            
            webController.dictionaryRequest(webRequest);
        }

        /// <summary>
        /// Same flow as LoadLabel under its own action name, so a label request and an error
        /// request can be pending at once without replacing each other's callback.
        /// </summary>
        public void LoadError(Language lang, DictionaryResultDelegate callBack)
        {
            callBacksResult["listDictionaryError"] = callBack;

            WebRequest webRequest = new WebRequest("listDictionaryError", this);
            webRequest.addParameter("control[lang]", lang.ToString());
            webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = LoadDictionaryDelegate;
            
            webController.dictionaryRequest(webRequest);

       }

        /// <summary>
        /// Third variant of the same request; only the action name and the callback key differ.
        /// </summary>
        public void LoadMessage(Language lang, DictionaryResultDelegate callBack)
        {
            callBacksResult["listDictionaryMessage"] = callBack;

             WebRequest webRequest = new WebRequest("listDictionaryMessage", this);
            webRequest.addParameter("control[lang]", lang.ToString());
            webRequest.addParameter("control[wlDoi]",IxnoTor.Instance.application_doi);
            webRequest.delegateFunction = LoadDictionaryDelegate;
            
            webController.dictionaryRequest(webRequest);
       }

        // function dictionary data
        public void LoadDictionaryDelegate(WebRequest webRequest, string returnedString)
        {
            // Created before the status check so the callback still gets a list, empty on an error
            // reply or when nbItem is 0, rather than null.
            List<CDataDictionary> dictEntryResult = new List<CDataDictionary>();


            Dictionary<string, System.Object> json = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;

            if (CWebInterface.checkJsonErrorStatus(ref json))
            {

                // the callback
                int nbitems = Mathf.FloorToInt((Int64)json["nbItem"]);

                // nbItem must arrive as a 64-bit integer, as MiniJSON parses whole numbers, and
                // sets the loop count: with nbItem 3, items[0], items[1] and items[2] are read, so
                // items must hold at least that many objects.
                for (int i = 0; i < nbitems; i++)
                {
                    CDataDictionary dictEntry = new CDataDictionary();
                    Dictionary<string, System.Object> items = (Dictionary<string, System.Object>)((List<object>)json["items"])[i];
                    dictEntryResult.Add(PopulateDictionary(ref dictEntry, items));
                }
            }
            else
            {
                // Track error for this service return
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // The callback runs whether or not the reply was an error, so the receiver checks
            // CError itself; it is removed before the call, so one stored registration fires once.
            if (callBacksResult.ContainsKey(webRequest.actionName))
            {
                DictionaryResultDelegate callBack = callBacksResult[webRequest.actionName];
                callBacksResult.Remove(webRequest.actionName);
                callBack(dictEntryResult);
            }
        }
    }
}
