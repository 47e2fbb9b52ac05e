/*
 * Lists the signed-in user's contacts page by page from the user service. listUserContact records
 * the callback under "listUserContact" and sends the page size and page number from the caller's
 * CNavigControl. listUserContactDelegate parses the users and the paging info and passes both to
 * that callback once.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{
	public class CUserContact : CWebInterface
	{
		private static volatile CUserContact _instance;
		private static readonly object _lock = new object();
		public static CUserContact Instance {
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null) {
							_instance = new CUserContact();
							_instance.Init();
						}
					}
				}
				return _instance;
			}
		}

		private WebController webController;
		private Dictionary<string, UserContactResultDelegate> callBacksResult;

		private CUserContact() {}

		private void Init() {
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, UserContactResultDelegate>();
		}

		public void listUserContactDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			List<CDataUser> users = new List<CDataUser>();
			// These defaults stand when the reply fails or carries no info.
			CNavigControlInfo controlInfo = new CNavigControlInfo();
			if (checkJsonErrorStatus(ref j)) {
				users = CUser.PopulateUsers(j);
				if (j.ContainsKey("info")) {
					Dictionary<string, object> info = (Dictionary<string, object>)j["info"];
					// Missing fields default to page 1, 0 items and 0 pages. For example, info
					// {"nbitem": 45} gives currentpage 1, nbitem 45 and nbpage 0.
					controlInfo.currentpage = (!info.ContainsKey("currentpage")) ? 1 : Convert.ToInt32(info["currentpage"]);
					controlInfo.nbitem = (!info.ContainsKey("nbitem")) ? 0 : Convert.ToInt32(info["nbitem"]);
					controlInfo.nbpage = (!info.ContainsKey("nbpage")) ? 0 : Convert.ToInt32(info["nbpage"]);
				}
			} else {
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			if (callBacksResult.ContainsKey(webRequest.actionName)) {
				UserContactResultDelegate callBack = callBacksResult[webRequest.actionName];
				callBacksResult.Remove(webRequest.actionName);
				if (callBack != null)
					callBack(users, controlInfo);
			}
		}

		public void listUserContact(ref CNavigControl navigControl, UserContactResultDelegate callBack) {
			// A newer call replaces a callback still waiting, so only the latest caller gets the
			// reply.
			callBacksResult["listUserContact"] = callBack;
			WebRequest webRequest = new WebRequest("listUserContact", this);
			webRequest.addParameter("control[itemperpage]", navigControl.itemperpage);
			webRequest.addParameter("control[page]", navigControl.page);
			webRequest.delegateFunction = listUserContactDelegate;
			webController.SendRequest(WebController.Services.user, webRequest);
		}
	}
}
