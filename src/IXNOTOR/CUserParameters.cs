/*
 * Fetches and updates the user's parameters on the web service and keeps the latest fetched copy
 * in CurrentUserParameters. getUserParameters sends a request whose reply UserParametersDelegate
 * parses into a CDataUserParameters and passes to the stored result callback. updateUserParameters
 * sends the two on/off flags, and its reply goes through genericActionDelegate to the stored
 * action callback. Both kinds of callback are kept by action name and removed before they are
 * called. CurrentUserParameters changes only through its setter, which CGuiUserParameters calls
 * after a successful fetch.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{
    /// <summary>
    /// Handle the user parameters object 
    /// </summary>
    public class CUserParameters : CWebInterface
    {
        /// <summary>
        /// Singleton pattern
        /// </summary> 

        private static volatile CUserParameters _instance;
        private static object _lock = new object();
        /// <summary>
        /// Lazily created under a lock; Init runs inside that lock, so the controller and both
        /// callback maps are set before first use.
        /// </summary>
        public static CUserParameters Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CUserParameters();
                            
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
        Dictionary<string, UserParametersResultDelegate> callBacksResult;
        Dictionary<string, UserParametersActionDelegate> callBacksAction;

        /// <summary>
        /// Read from SettingsManager once, when the singleton is constructed.
        /// </summary>
        string wlDoi = SettingsManager.GetValue(Settings.WL_DOI);

        /// <summary>
        /// Cstr
        /// </summary>
        private CUserParameters() { }


        #region CurrentUserParameters
        /// <summary>
        /// store the current user parameters delivered by the server
        /// </summary>
        private CDataUserParameters currentUserParameters;
        /// <summary>
        /// Never returns null: a default CDataUserParameters is created on first read when nothing
        /// has been set, so IsLocation and IsHistory report that object's defaults before the first
        /// fetch.
        /// </summary>
        public CDataUserParameters CurrentUserParameters
        {
            get
            {
                if (currentUserParameters == null)
                {
                    currentUserParameters = new CDataUserParameters();
                }
                return currentUserParameters;
            }
            set
            {
                currentUserParameters = value;
            }
        }

        public bool IsLocation
        {
            get
            {
                return CurrentUserParameters.locationOnOff;
            }
        }

        public bool IsHistory
        {
            get
            {
                return CurrentUserParameters.historyOnOff;
            }
        }
        #endregion

        /// <summary>
        /// Constructor of the singleton pattern
        /// </summary>
        private void Init()
        {
            webController = WebController.Instance;
            callBacksResult = new Dictionary<string, UserParametersResultDelegate>();
            callBacksAction = new Dictionary<string, UserParametersActionDelegate>();
        }

        

        /// <summary>
        /// Populate the UserParameters Object with the returned dictionary values
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="jsonDict"></param>
        /// <returns></returns>
        public static CDataUserParameters PopulateUserParameters(ref CDataUserParameters parameters,
                                                      Dictionary<string, object> jsonDict)
        {
            // Convert.ToInt32 accepts MiniJSON's 64-bit numbers and numeric strings alike; a value
            // beyond the Int32 range throws OverflowException, and a missing key throws
            // KeyNotFoundException.
            parameters.maxCacheSize = Convert.ToInt32(jsonDict["maxCacheSize"]);

            parameters.maxChannel = Convert.ToInt32(jsonDict["maxChannel"]);
            parameters.totalChannel = Convert.ToInt32(jsonDict["totalChannel"]);

            parameters.maxContact = Convert.ToInt32(jsonDict["maxContact"]);
            parameters.totalContact = Convert.ToInt32(jsonDict["totalContact"]);

            parameters.maxSoundDuration = Convert.ToInt32(jsonDict["maxSoundDuration"]);
            parameters.totalSoundDuration = Convert.ToInt32(jsonDict["totalSoundDuration"]);

            // The two flags must be JSON strings: "1" gives true and "0" or any other string gives
            // false, while a JSON number fails the string cast.
            parameters.historyOnOff = (string)jsonDict["historyOnOff"]=="1";
            parameters.locationOnOff = (string)jsonDict["locationOnOff"] == "1";
   
            return parameters;
        }


        // generic action delegate for simple service call results : {"status":"ok"},{"status":"ko","code":"5560"}
        public void genericActionDelegate(WebRequest webRequest, string returnedString)
        {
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
                UserParametersActionDelegate callBack = callBacksAction[webRequest.actionName];
                // The callback is removed before it is invoked, so each request fires its callback
                // at most once.
                callBacksAction.Remove(webRequest.actionName);
                callBack(json);
            }
        }


        // function layer parameters
        public void UserParametersDelegate(WebRequest webRequest, string returnedString)
        {
            Dictionary<string, System.Object> json = Json.Deserialize(returnedString) as Dictionary<string, System.Object>;

            // Created before parsing so the callback receives it unchanged when the reply is an
            // error or nbItem is 0.
            CDataUserParameters parameters = new CDataUserParameters();

            if (CWebInterface.checkJsonErrorStatus(ref json))
            {

                // the callback
                int nbl = Mathf.FloorToInt((Int64)json["nbItem"]);
                if (nbl > 0)
                {
                   // Only the first element of usersparameters is read, even when nbItem is
                   // larger.
                   Dictionary<string, System.Object> items = (Dictionary<string, System.Object>)((List<object>)json["usersparameters"])[0];
                    PopulateUserParameters(ref parameters, items);
                }
            }
            else
            {
                // Track error for this service return
                CError.Instance.PushJSonError(returnedString, webRequest.actionName);
            }

            // The callback runs on error replies too; callers such as CGuiUserParameters check
            // CError.IsError with this action name to tell the cases apart.
            if (callBacksResult.ContainsKey(webRequest.actionName))
            {
                UserParametersResultDelegate callBack = callBacksResult[webRequest.actionName];
                callBacksResult.Remove(webRequest.actionName);
                callBack(parameters);
            }

        }


        /// <summary>
        /// Get User Parameters from server
        /// </summary>
        public void getUserParameters(UserParametersResultDelegate callBack)
        {
            
            // The key is fixed, so a second getUserParameters before the reply replaces this
            // callback.
            callBacksResult["getUserParameters"] = callBack;
            
            WebRequest webRequest = new WebRequest("getUserParameters", this);

            webRequest.delegateFunction = UserParametersDelegate;
            webController.userparametersRequest(webRequest);
            

        }

        /// <summary>
        /// Update User parameters 
        /// </summary>
        public void updateUserParameters(CDataUserParameters userParameters, UserParametersActionDelegate callBack)
        {
            callBacksAction["updateUserParameters"] = callBack;
          
            WebRequest webRequest = new WebRequest("updateUserParameters", this);

            // Only the history and location flags are sent; the limits and totals in
            // userParameters are not.
            webRequest.addParameter("data[historyOnOff]", userParameters.historyOnOff);
            webRequest.addParameter("data[locationOnOff]", userParameters.locationOnOff);

            // The reply is a plain status, so the generic handler passes the raw JSON to the
            // action callback.
            webRequest.delegateFunction = genericActionDelegate;
            webController.userparametersRequest(webRequest);
        }

    }
}
