/*
 * Signs users in and out on the user service and keeps the signed-in user as shared state. Each
 * call stores its callback under the action name and sends a WebRequest through WebController. The
 * matching delegate then parses the JSON reply, reports a failed status to CError and hands the
 * result to the stored callback once. IsConnected, OwnerMode and isUserPro read the current user,
 * which loginDelegate sets and logout clears.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace IXNOTOR
{
	public class CUser : CWebInterface
	{
		private static volatile CUser _instance;
		private static readonly object _lock = new object();
		public static CUser Instance {
			get {
				// The double-checked lock builds and initialises the instance once, even if two
				// threads read Instance at the same moment.
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null) {
							_instance = new CUser();
							_instance.Init();
						}
					}
				}
				return _instance;
			}
		}

		private WebController webController;
		/// <summary>
		/// There is one pending callback per action name. A second call to the same action before
		/// its reply replaces the first callback, so the reply goes to the later caller.
		/// </summary>
		private Dictionary<string, UserActionDelegate> callBacksAction;
		private Dictionary<string, UserResultDelegate> callBacksResult;
		private CDataUser currentUser;

		public CDataUser CurrentUser { get { return currentUser; } }
		public bool IsConnected { get { return currentUser != null; } }
		public bool OwnerMode { get { return IsConnected; } }
		public bool isUserPro { get { return IsConnected && currentUser.userType == UserType.Pro; } }

		private CUser() {}

		private void Init() {
			webController = WebController.Instance;
			callBacksAction = new Dictionary<string, UserActionDelegate>();
			callBacksResult = new Dictionary<string, UserResultDelegate>();
		}

		/// <summary>
		/// Fills the given user from one JSON user object and returns that same object. The
		/// usertype is parsed by name ignoring case and defaults to Part when absent, so "pro"
		/// gives UserType.Pro. The fullname joins first and last name with a space.
		/// </summary>
		public static CDataUser PopulateUser(ref CDataUser user, Dictionary<string, object> j) {
			user.userdoi = getJsonString(ref j, "userdoi");
			user.firstname = getJsonString(ref j, "firstname");
			user.lastname = getJsonString(ref j, "lastname");
			user.fullname = user.firstname + " " + user.lastname;
			user.email = getJsonString(ref j, "email");
			user.company = getJsonString(ref j, "company");
			user.userType = (UserType)Enum.Parse(typeof(UserType), getJsonString(ref j, "usertype", "Part"), true);
			user.avatarfilename = getJsonString(ref j, "avatarfilename");
			return user;
		}

		public static List<CDataUser> PopulateUsers(Dictionary<string, object> j) {
			List<CDataUser> users = new List<CDataUser>();
			// A reply without a users array gives an empty list.
			if (j.ContainsKey("users")) {
				foreach (object item in (List<object>)j["users"]) {
					CDataUser user = new CDataUser();
					users.Add(PopulateUser(ref user, (Dictionary<string, object>)item));
				}
			}
			return users;
		}

		public void loginDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus(ref j)) {
				CDataUser user = new CDataUser();
				// The current user is set only on a successful status, so a failed login leaves
				// any previous user in place.
				currentUser = PopulateUser(ref user, (Dictionary<string, object>)j["user"]);
				Debug.Log("CUser: signed in as " + currentUser.email + " (" + currentUser.userType + ")");
			} else {
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}
			// The callback runs on success and failure alike and receives the parsed reply, so it
			// has to check the status itself.
			callBackAction(webRequest.actionName, j);
		}

		public void genericActionDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (!checkJsonErrorStatus(ref j))
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			callBackAction(webRequest.actionName, j);
		}

		private void callBackAction(string action, Dictionary<string, object> j) {
			if (callBacksAction.ContainsKey(action)) {
				UserActionDelegate callBack = callBacksAction[action];
				// Removing the entry before the call lets the callback start the same action again
				// with a new callback.
				callBacksAction.Remove(action);
				if (callBack != null)
					callBack(j);
			}
		}

		public void usersDelegate(WebRequest webRequest, string returnedString) {
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			List<CDataUser> users = new List<CDataUser>();
			if (checkJsonErrorStatus(ref j))
				users = PopulateUsers(j);
			else
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			// On failure the callback still runs, with an empty list.
			if (callBacksResult.ContainsKey(webRequest.actionName)) {
				UserResultDelegate callBack = callBacksResult[webRequest.actionName];
				callBacksResult.Remove(webRequest.actionName);
				if (callBack != null)
					callBack(users);
			}
		}

		public void login(string ident, string password, UserActionDelegate callBack) {
			callBacksAction["login"] = callBack;
			WebRequest webRequest = new WebRequest("login", this);
			webRequest.addParameter("control[ident]", ident);
			webRequest.addParameter("control[password]", password);
			webRequest.delegateFunction = loginDelegate;
			webController.SendRequest(WebController.Services.user, webRequest);
		}

		public void logout(UserActionDelegate callBack) {
			Debug.Log("CUser: signed out");
			// The user is cleared before the request is sent, so the app counts as signed out
			// whatever the reply.
			currentUser = null;
			callBacksAction["logout"] = callBack;
			WebRequest webRequest = new WebRequest("logout", this);
			webRequest.delegateFunction = genericActionDelegate;
			webController.SendRequest(WebController.Services.user, webRequest);
		}

		public void getUserContact(string userdoi, UserResultDelegate callBack) {
			callBacksResult["getUserContact"] = callBack;
			WebRequest webRequest = new WebRequest("getUserContact", this);
			webRequest.addParameter("control[userdoi]", userdoi);
			webRequest.delegateFunction = usersDelegate;
			webController.SendRequest(WebController.Services.user, webRequest);
		}
	}
}
