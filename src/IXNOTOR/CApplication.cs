/*
 * Fetches application descriptions from the web service and turns them into CDataApplication
 * objects. getApplication and listApplication each store a result callback under their action
 * name, build a WebRequest and hand it to the WebController. The response comes back to
 * listApplicationDelegate, which parses the JSON, fills one CDataApplication per entry through
 * PopulateApplication, then removes and invokes the stored callback. loadCurrentApplication uses
 * this path to keep the first returned application in the static CurrentApplication. The static
 * is* properties read CurrentApplication and fall back to the default constants while it is null.
 * The object is reached through Instance, which runs Init to create the callback dictionaries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

namespace IXNOTOR {
	/// <summary>
	/// Receives the parsed JSON object of a response handled by genericActionDelegate, or null when
	/// the text was not a JSON object.
	/// </summary>
	public delegate void ApplicationActionDelegate(Dictionary<string,object> j);
	/// <summary>
	/// Receives the action name and the parsed applications; the list is empty when the response
	/// failed its status check.
	/// </summary>
	public delegate void ApplicationResultDelegate(string action, List<CDataApplication> applications);

/// <summary>
/// CApplication: Singleton
/// Access CApplication._instance.
/// 
/// Loading CApplications: two toolbox functions:
/// - An application
/// - All applications
///
/// </summary>
public class CApplication : CWebInterface {
	////////////////////////////////////////////////////////////////////
	// Singleton 
	// Singleton
	
	// Default declarations
	private static volatile CApplication _instance;
	/// <summary>
	/// Shared lock for Instance, so that threads arriving together construct and initialise the
	/// singleton once.
	/// </summary>
	private static object _lock = new object();
	
	// Default constructor
	private CApplication() {}
	
	
	// Webcontroller
	private WebController webController;
	
	// Toolbox member
	private Dictionary<string,ApplicationResultDelegate> callBacksResult;
	/// <summary>
	/// Both dictionaries hold at most one callback per action name, so registering the same action
	/// again before its response arrives replaces the earlier callback.
	/// </summary>
	private Dictionary<string,ApplicationActionDelegate> callBacksAction;

	//
	// Properties member
	//
	
	// Default values
	private const bool default_autoopenleftmenu = true;
	/// <summary>
	/// These defaults are used by the properties below while no application is loaded, and by
	/// PopulateApplication when a JSON flag is absent.
	/// </summary>
	private const bool default_displaypad = true;
	private const bool default_autoopenchannelpanel = false;
	private const bool default_stopsound = false;
	
	// Properties values (shortcut to currentApplication)
	static private CDataApplication currentApplication = null;
	static public CDataApplication CurrentApplication {
		get {
			return currentApplication;
		}
		set {
			currentApplication = value;
		}
	}
	/// <summary>
	/// False while no application is loaded.
	/// </summary>
	static public bool isNew {
		get { return currentApplication != null && currentApplication.flagnew; }
	}
	static public bool isAutoOpenLeftMenu {
		get { return (currentApplication == null) ? default_autoopenleftmenu : currentApplication.autoopenleftmenu; }
	}
	static public bool isDisplayPad {
		get { return (currentApplication == null) ? default_displaypad : currentApplication.displaypad; }
	}
	static public bool isAutoOpenChannelPanel {
		// Returns false when no application is loaded, which equals default_autoopenchannelpanel;
		// isStopSound below likewise matches default_stopsound.
		get { return (currentApplication != null && currentApplication.autoopenchannelpanel); }
	}
	static public bool isStopSound {
		get { return (currentApplication != null && currentApplication.stopsound); }
	}
	
	
	// [Implement singleton with an explicit request!]
	public static CApplication Instance {
		get {
			// The outer check skips the lock once the instance exists; Init runs only on the call
			// that found it null, so the dictionaries are created once.
			if (_instance == null) {
				lock (_lock) {
					if (_instance == null)
					{
						// Get the Singleton instance.
						_instance = new CApplication();
					}
					// Init class or create it manually if we need an non MonoBehaviour only object
					_instance.Init();
				}
			}
			return _instance;
		}
	}
	
	public void loadCurrentApplication() {
		// Get current Application information
		this.getApplication(IxnoTor.Instance.application_doi, this.loadCurrentApplicationDelegate);		
	}
	
	// Set callback
	private void loadCurrentApplicationDelegate(string action, List<CDataApplication> applications) {
		
		
		// Error?
		CGuiError errorController = IxnoTor.Instance.GetComponent<CGuiError>();
		// Returns early when the action reports an error, leaving CurrentApplication as it was.
		if (errorController.CheckAndDisplayError(action))
			return;
		
		// Only the first application is used, because the break ends the loop after it; an empty
		// list leaves CurrentApplication unchanged.
		foreach (CDataApplication application in applications) {

			// Store data
			CurrentApplication = application;
			
			// control parameters
			CGuiGeoSound.MarkerRefreshPeriod = (float)CurrentApplication.refreshrate;

			break;
		}
		
	}
	
	////////////////////////////////////////////////////////////////////

	

	
	private void Init() {
		// Init singleton
		this.webController = WebController.Instance;
		
		// Requests and responses depend on these dictionaries, which exist only after Init.
		this.callBacksResult = new Dictionary<string,ApplicationResultDelegate>();
		this.callBacksAction = new Dictionary<string,ApplicationActionDelegate>();
	}
	
	/// <summary>
	/// Fills the given object in place and returns it. The plain string keys are read by direct
	/// indexing, so each must be present in the entry; the optional fields go through the getJson
	/// helpers with fallbacks.
	/// </summary>
	private CDataApplication PopulateApplication(ref CDataApplication application, Dictionary<string,object> j) {
		
		application.doi = (string)j["application_doi"];
		application.wlDoi = (string)j["application_wlDoi"];
		application.title = (string)j["application_title"];
		application.author = (string)j["application_author"];
		application.subtitle = (string)j["application_subtitle"];
		application.location = (string)j["application_location"];
		application.description = (string)j["application_abstract"];
		application.category = (string)j["application_category"];
		application.codecategory = (string)j["application_codecategory"];
		// MiniJSON gives integers as long, so Convert turns them into uint.
		application.categoryId = Convert.ToUInt32(j["application_categoryId"]);
		application.refreshrate = Convert.ToUInt32(j["application_refreshrate"]);
		application.icon = getJsonPathFile(ref j, "application_icon");
		application.iconbackground = getJsonPathFile(ref j, "application_iconbackground");
		application.iconbackground_opacity = getJsonDouble(ref j, "application_iconbackground_opacity");
		application.iconmenu = getJsonPathFile(ref j, "application_iconmenu");
		application.displaypad = getJsonBool(ref j, "application_displaypad", default_displaypad);
		application.displaygeosoundlist = getJsonBool(ref j, "application_displaygeosoundlist", true);
		application.stopsound = getJsonBool(ref j, "application_stopsound", default_stopsound);
		application.autoopenchannelpanel = getJsonBool(ref j, "application_autoopenchannelpanel", default_autoopenchannelpanel);
		application.autoopenleftmenu = getJsonBool(ref j, "application_autoopenleftmenu", default_autoopenleftmenu);
		application.flagnew = getJsonBool(ref j, "application_new", true);
		application.panelcontentcolor_title = (string)j["application_panelcontentcolor_title"];
		application.panelcontentcolor_subtitle = (string)j["application_panelcontentcolor_subtitle"];
		application.panelcontentcolor_author = (string)j["application_panelcontentcolor_author"];
		application.panelcontentcolor_description = (string)j["application_panelcontentcolor_description"];
		// The menu always starts with these six entries. HRTF, LEGAL and AGREEMENT follow in that
		// order when their flags are true or fall back to true; for example, application_menu_hrtf
		// false and the others absent gives the six entries plus LEGAL and AGREEMENT.
		application.menu_items = new List<string> {
			"LOGIN",
			"INFO",
			"APPLICATIONS",
			"HELP",
			"ABOUT",
			"SPACER1"
		};
		if (getJsonBool(ref j, "application_menu_hrtf", true)) {
			application.menu_items.Add("HRTF");
		}
		if (getJsonBool(ref j, "application_menu_legal", true)) {
			application.menu_items.Add("LEGAL");
		}
		if (getJsonBool(ref j, "application_menu_agreement", true)) {
			application.menu_items.Add("AGREEMENT");
		}
		
		return application;
	}
	
	
	
	
	// Private default callbacks
	public void genericActionDelegate(WebRequest webRequest, string returnedString) {
		
		Dictionary<string,object> j = Json.Deserialize(returnedString) as Dictionary<string,object>;

		Debug.Log(returnedString);
		
		// A passing status needs nothing further here; a failing one is reported to CError under
		// the action name.
		if (checkJsonErrorStatus(ref j)) {
		}
		else
		{
			// Json ERROR
			CError.Instance.PushJSonError(returnedString, webRequest.actionName);
		}			

		// The callback fires whether or not the status check passed. It is removed first, so each
		// registration fires at most once.
		if (this.callBacksAction.ContainsKey(webRequest.actionName)) {
			ApplicationActionDelegate callBack = this.callBacksAction[webRequest.actionName];
			this.callBacksAction.Remove(webRequest.actionName);
			callBack.Invoke(j);
		}
		

	}
	
	
	
	
	
	
	/////////////////////////////////////////////////////////////////////////////////////
	//
	// Toolbox functions
	//
	public void getApplication(string applicationdoi, ApplicationResultDelegate callBack) {
		// Overwrites any callback still waiting for an earlier getApplication response, so only
		// the latest caller is answered.
		this.callBacksResult["getApplication"] = callBack;
		
		WebRequest webRequest = new WebRequest("getApplication", this);	
		webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
		webRequest.addParameter("application_doi", applicationdoi);
		// Shares listApplicationDelegate with listApplication; the request's action name selects
		// which stored callback receives the result.
		webRequest.delegateFunction = listApplicationDelegate;
		
		webController.applicationRequest(webRequest);
	}
	
	public void listApplication(ApplicationResultDelegate callBack) {
		this.callBacksResult["listApplication"] = callBack;
		
		WebRequest webRequest = new WebRequest("listApplication", this);	
		
		// TestCode if any
		webRequest.addParameter("control[testcode]", CGuiTestCode.ApplicationTestCode);
		
		webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
		webRequest.delegateFunction = listApplicationDelegate;
		
		webController.applicationRequest(webRequest);
	}
	
	public void listApplicationDelegate(WebRequest webRequest, string returnedString) {		
		
		List<CDataApplication> applications = new List<CDataApplication>();
		Dictionary<string,object> j = Json.Deserialize(returnedString) as Dictionary<string,object>;
		
		if (checkJsonErrorStatus(ref j)) {
			// nbItem arrives as a long and bounds the loop; for example nbItem 3 reads
			// applications[0] to applications[2], so the applications array must hold at least
			// that many entries.
			int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
			
			for (int index = 0; index < nbItem; index++) {
				CDataApplication application = new CDataApplication();
				applications.Add(PopulateApplication(ref application, (Dictionary<string,object>)((List<object>)j["applications"])[index]));
			}

		}
		else
		{
			// Json ERROR
			CError.Instance.PushJSonError(returnedString, webRequest.actionName);
		}			
		
		// On a failed status the callback still runs, with an empty list; when no callback is
		// registered for the action, only a log line is written.
		if (this.callBacksResult.ContainsKey(webRequest.actionName)) {
			ApplicationResultDelegate callBack = this.callBacksResult[webRequest.actionName];
			this.callBacksResult.Remove(webRequest.actionName);
			callBack.Invoke(webRequest.actionName, applications);
		} else
			Debug.Log(webRequest.actionName + " - Not found");
	}
}

}
