using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace IXNOTOR
{
	// Errors of the web actions, kept by action name until reset.
	public class CError
	{
		private static CError _instance;
		private Dictionary<string, string> errors = new Dictionary<string, string>();

		public static CError Instance {
			get {
				if (_instance == null)
					_instance = new CError();
				return _instance;
			}
		}

		private CError() {}

		// Keeps the reply's "message" (else its "error") text when the body is a JSON object, else the body itself.
		public void PushJSonError(string body, string actionName)
		{
			string message = body ?? string.Empty;
			Dictionary<string, object> j = Json.Deserialize(message) as Dictionary<string, object>;
			if (j != null) {
				if (j.ContainsKey("message") && j["message"] != null)
					message = j["message"].ToString();
				else if (j.ContainsKey("error") && j["error"] != null)
					message = j["error"].ToString();
			}
			errors[actionName] = message;
			Debug.Log("CError " + actionName + ": " + message);
		}

		public bool IsError(string actionName)
		{
			return errors.ContainsKey(actionName);
		}

		public void ResetError(string actionName)
		{
			errors.Remove(actionName);
		}

		public string GetErrorMessage(string actionName)
		{
			string message;
			return errors.TryGetValue(actionName, out message) ? message : string.Empty;
		}
	}
}
