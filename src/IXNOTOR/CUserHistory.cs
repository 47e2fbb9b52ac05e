/*
 * Records on the user service that the user played a geosound, then passes the service's parsed
 * reply to the caller's callback.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace IXNOTOR
{
	// The signed-in user's listening history, on the user service.
	public class CUserHistory : CWebInterface
	{
		private static volatile CUserHistory _instance;
		private static readonly object _lock = new object();

		/// <summary>
		/// Pending callbacks are kept by action name and removed before being called, so each reply
		/// reaches its callback once.
		/// </summary>
		private Dictionary<string, UserHistoryActionDelegate> callBacksAction;

		public static CUserHistory Instance
		{
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null) {
							_instance = new CUserHistory();
							_instance.Init();
						}
					}
				}
				return _instance;
			}
		}

		private CUserHistory() {}

		private void Init()
		{
			callBacksAction = new Dictionary<string, UserHistoryActionDelegate>();
		}

		public void createUserHistoryPlayed(string geosounddoi, UserHistoryActionDelegate callBack)
		{
			// A second record sent before the first reply arrives replaces the first callback.
			callBacksAction["createUserHistory"] = callBack;

			WebRequest webRequest = new WebRequest("createUserHistory", this);
			webRequest.addParameter("data[geosounddoi]", geosounddoi);
			webRequest.addParameter("data[action]", "played");
			webRequest.delegateFunction = new WebRequestDelegate(this.userHistoryActionDelegate);
			WebController.Instance.SendRequest(WebController.Services.user, webRequest);
		}

		public void userHistoryActionDelegate(WebRequest webRequest, string returnedString)
		{
			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			// A failed status is pushed to CError, and the callback still receives the reply.
			if (!checkJsonErrorStatus(ref j))
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);

			if (callBacksAction.ContainsKey(webRequest.actionName)) {
				UserHistoryActionDelegate callBack = callBacksAction[webRequest.actionName];
				callBacksAction.Remove(webRequest.actionName);
				callBack(j);
			}
		}
	}
}
