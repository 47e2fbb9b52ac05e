/*
 * Loads a channel's geosound groups from the web service, then loads the items of each group, and
 * tags map markers for groups that trigger. loadGroup resets the group table and sends
 * "listGeoSoundGroup". loadGroupDelegate registers every returned group and calls loadGroupItem
 * once per group; each of those calls raises groupItemsPending and sends "listGeoSound".
 * loadGroupItemDelegate lowers the count, stores the group's items and sets marker flags.
 * groupLoaded turns true only when the count reaches zero or a response fails. Callbacks are kept
 * per action name and removed before they run, so each one fires at most once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnitySlippyMap;
using MiniJSON;
using System;

namespace IXNOTOR
{
	public class CDataGroup : CData
	{
		/// <summary>
		/// Group identifier, read from "group_doi"; it is also the key in CGroup's group table.
		/// </summary>
		public string doi;
		public string label = string.Empty;
		/// <summary>
		/// Parsed without regard to case; trigger_show and trigger_hide change how the group's
		/// markers are flagged.
		/// </summary>
		public GroupType type;
		/// <summary>
		/// Keyed by geosound doi; stays null until that group's item response has at least one
		/// item.
		/// </summary>
		public Dictionary<string,CDataGroupItem> items;
	}
	
	public class CDataGroupItem : CData
	{
		/// <summary>
		/// Links the item back to its entry in the group table; loadGroupItemDelegate looks the
		/// group up by this value.
		/// </summary>
		public string group_doi;
		public string doi;
		/// <summary>
		/// Comes from "geosound_order" through Convert.ToInt16, so a value outside the short range
		/// throws.
		/// </summary>
		public int rank;
		/// <summary>
		/// True only when "geosound_trigger" is present and is the string "1"; a missing key gives
		/// false.
		/// </summary>
		public bool trigger;
		public bool displayed;
		public string title = string.Empty;
	}
	
	public class CGroup : CWebInterface
	{
		/// <summary>
		/// Volatile so the double-checked lock in Instance reads a fully built object.
		/// </summary>
		private static volatile CGroup _instance;
		private static readonly object _lock = new object();

	    public bool GroupLoaded { get { return groupLoaded; } set { groupLoaded = value; } }

		private WebController webController;
		/// <summary>
		/// One pending callback per action name; a later request with the same name replaces the
		/// one stored before it.
		/// </summary>
		private Dictionary<string, GroupResultDelegate> callBacksGroupResult;
		private Dictionary<string, GeoSoundGroupResultDelegate> callBacksGeoSoundGroupResult;
		
		/// <summary>
		/// Keyed by group doi and replaced by a new empty table on every loadGroup; item responses
		/// index it directly.
		/// </summary>
		protected Dictionary<string, CDataGroup> currentChannelGroups;
		private bool groupLoaded = false;
		/// <summary>
		/// Blocks a second loadGroup until the current one, including all of its item requests, has
		/// finished.
		/// </summary>
		private bool loadInProgress = false;
		/// <summary>
		/// Item requests sent but not yet answered; loadGroupItem raises it and
		/// loadGroupItemDelegate lowers it.
		/// </summary>
		private int groupItemsPending = 0;


		public static CGroup Instance
		{	
			get 
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null)
							_instance = new CGroup();
						
						_instance.Init();
					}
				}
				
				return _instance;
			}
		}


		private CGroup() {}

		private void Init()
		{
			webController = WebController.Instance;
			
			callBacksGroupResult = new Dictionary<string, GroupResultDelegate>();	
			callBacksGeoSoundGroupResult = new Dictionary<string, GeoSoundGroupResultDelegate>();	
			currentChannelGroups	= new Dictionary<string, CDataGroup>();
		}


		/// <summary>
		/// Missing keys throw KeyNotFoundException, and an unknown type name makes Enum.Parse
		/// throw.
		/// </summary>
		private CDataGroup PopulateGroup(ref CDataGroup group, Dictionary<string, object> j)
		{
			group.doi = (string)j["group_doi"];
			group.label = (string)j["group_label"];
			group.type = (GroupType)Enum.Parse(typeof(GroupType), j["group_type"].ToString(), true);
			return group;
		}
		
		private CDataGroupItem PopulateGroupItem(ref CDataGroupItem groupItem, Dictionary<string, object> j)
		{	
			groupItem.group_doi = (string)j["group_doi"];
			groupItem.doi = (string)j["geosound_doi"];
			groupItem.title = (string)j["geosound_title"];
			groupItem.rank = Convert.ToInt16(j["geosound_order"]);
			groupItem.trigger = j.ContainsKey("geosound_trigger") && (string)j["geosound_trigger"] == "1";
			return groupItem;
		}

		/// <summary>
		/// Handles one group's item list. Every item's group must already be in the group table,
		/// because the lookup below throws on an unknown doi.
		/// </summary>
		public void loadGroupItemDelegate(WebRequest webRequest, string returnedString)
		{
			groupItemsPending--;
			Dictionary<string, CDataGroupItem> groupItems = new Dictionary<string, CDataGroupItem>();
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus(ref j))
			{
				// MiniJSON returns whole JSON numbers as long, so the cast expects "nbItem" to be
				// an integer.
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				
				string group_doi = String.Empty;
				for (int i=0; i<nbItem; i++)
				{
					CDataGroupItem item = new CDataGroupItem ();
					item = PopulateGroupItem(ref item, (Dictionary<string, object>)((List<System.Object>)j["items"])[i]);
					
					if (currentChannelGroups[item.group_doi].type == GroupType.trigger_show
					    || currentChannelGroups[item.group_doi].type == GroupType.trigger_hide)
					{
						Marker marker = CGeoSoundMarker.SearchGeoSoundMarker(item.doi);
						if (marker != null)
						{
							marker.Group = currentChannelGroups[item.group_doi];
							// In trigger groups the trigger item gets the Trigger flag. Other
							// items are hidden only in trigger_show groups and are left as they
							// are in trigger_hide groups.
							if (item.trigger)
							{
								marker.AddMarkerStatus(MarkerStatusFlag.Trigger);
							}
							else if (currentChannelGroups[item.group_doi].type == GroupType.trigger_show)
							{
								marker.AddMarkerStatus(MarkerStatusFlag.Hidden);
							}
						}
					}
					
					// Add throws if one response lists the same geosound doi twice.
					groupItems.Add(item.doi, item);
					group_doi = item.group_doi;
				}
				// group_doi holds the last item's group, so the whole list is stored under that
				// one group; the request is filtered by a single group doi.
				if (nbItem > 0)
				{
					currentChannelGroups[group_doi].items = groupItems;
				}
				// Set once every group's items are in, so no member of a group shows before it is hidden.
				groupLoaded = groupItemsPending <= 0;
                // Example: three groups give a count of 3. After two responses it is 1, so
                // groupLoaded stays false; the third response brings it to 0 and ends the load.
                loadInProgress = !groupLoaded;
			}
			else
			{
				// A bad response still ends the load so that a later loadGroup call is not
				// refused.
				groupLoaded = true;
                loadInProgress = false;
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}

			// The callback is removed before it is invoked, so a repeated response cannot run it
			// twice.
			if (callBacksGroupResult.ContainsKey(webRequest.actionName))
			{
				GroupResultDelegate callBack = callBacksGroupResult[webRequest.actionName];
				callBacksGroupResult.Remove(webRequest.actionName);
				if (callBack != null)
					callBack(webRequest.actionName, currentChannelGroups);
			}
		}

		/// <summary>
		/// Handles the group list. It fills the group table and starts one item request for each
		/// group.
		/// </summary>
		public void loadGroupDelegate(WebRequest webRequest, string returnedString)
		{
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus(ref j))
			{
				int nbItem = Mathf.FloorToInt((long)j["nbItem"]);
				if (nbItem > 0)
				{
					for (int i=0; i<nbItem; i++)
					{
						CDataGroup group = new CDataGroup();
						group = PopulateGroup(ref group, (Dictionary<string, object>)((List<System.Object>)j["items"])[i]);
						
						// Add throws on a duplicate group doi in the list.
						currentChannelGroups.Add(group.doi, group);
						// Item requests carry no callback, so the caller hears about the group
						// list here and can use groupLoaded to know when the items are complete.
						loadGroupItem(group.doi,null);
					}
				}
				else
				{
					// With no groups there are no item requests to wait for, so the load ends at
					// once.
					groupLoaded = true;
                    loadInProgress = false;
				}
			}
			else
			{
				groupLoaded = true;
                loadInProgress = false;
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			
			if (callBacksGroupResult.ContainsKey(webRequest.actionName))
			{
				GroupResultDelegate callBack = callBacksGroupResult[webRequest.actionName];
				callBacksGroupResult.Remove(webRequest.actionName);
				callBack(webRequest.actionName, currentChannelGroups);
			}
		}
		
		public void loadGroup(string channel_doi, GroupResultDelegate callBack)
		{
            // While a load runs the call is ignored, and its callback is neither stored nor
            // called.
            if (!loadInProgress)
            {
                currentChannelGroups = new Dictionary<string, CDataGroup>();
                groupLoaded = false;
                loadInProgress = true;

                callBacksGroupResult["listGeoSoundGroup"] = callBack;

                WebRequest webRequest = new WebRequest("listGeoSoundGroup", this);
                webRequest.addParameter("control[channel_doi]", channel_doi);
                webRequest.delegateFunction = loadGroupDelegate; 
                webController.groupRequest(webRequest);
            }
		}
		
		public void loadGroupItem(string groupdoi, GroupResultDelegate callBack)
		{
			// Replaces any callback stored for "listGeoSound", so only the last registration
			// survives.
			callBacksGroupResult["listGeoSound"] = callBack;
			groupItemsPending++;

			WebRequest webRequest = new WebRequest("listGeoSound",  this);
			webRequest.addParameter("onlylinked", 1);
			webRequest.addParameter("groupdoi", groupdoi);
			webRequest.delegateFunction = loadGroupItemDelegate; 
			webController.groupRequest(webRequest);
		}
	}
}
