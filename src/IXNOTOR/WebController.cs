using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using MiniJSON;

namespace IXNOTOR
{
	// Sends each WebRequest as a form POST (multipart when data is attached) to <WebService_BaseUrl>/<service>
	// through the engine's WWW and hands the reply text to the request's delegate on the main loop.
	public class WebController : CMonoSingleton<WebController>
	{
		public enum Services { application, channel, geosound, group, playlist, userparameters, dictionary, user }

		// Offline: sounds are read from the file cache only. Create cache: downloaded sounds are written to it.
		public bool OfflineMode;
		public bool CreateCacheMode;

		private WWW currentWWW;

		public float wwwProgress {
			get { return currentWWW != null ? currentWWW.progress : 0f; }
		}

		public void applicationRequest(WebRequest request) { SendRequest(Services.application, request); }
		public void channelRequest(WebRequest request) { SendRequest(Services.channel, request); }
		public void geosoundRequest(WebRequest request) { SendRequest(Services.geosound, request); }
		public void groupRequest(WebRequest request) { SendRequest(Services.group, request); }
		public void playlistRequest(WebRequest request) { SendRequest(Services.playlist, request); }
		public void userparametersRequest(WebRequest request) { SendRequest(Services.userparameters, request); }
		public void dictionaryRequest(WebRequest request) { SendRequest(Services.dictionary, request); }

		public void SendRequest(Services service, WebRequest request) {
			CError.Instance.ResetError(request.actionName);
			WWWForm form = new WWWForm();
			form.AddField("action", request.actionName);
			foreach (var parameter in request.parameters)
				form.AddField(parameter.Key, parameter.Value);
			foreach (WebRequest.Attachment attachment in request.attachments)
				form.AddBinaryData(attachment.field, attachment.data, attachment.fileName, attachment.mimeType);
			StartCoroutine(Transfer(BaseUrl + "/" + service.ToString(), form, request));
		}

		private IEnumerator Transfer(string url, WWWForm form, WebRequest request) {
			WWW www = new WWW(url, form);
			currentWWW = www;
			yield return www;
			string text = www.error == null ? www.text : null;
			// The parsers read a failure only from a JSON object, so a failed transfer or a body that is not one becomes "nok".
			if (text == null || !(Json.Deserialize(text) is Dictionary<string, object>)) {
				string message = www.error ?? "reply is not a JSON object";
				Debug.Log("WebController: " + request.actionName + " failed: " + message);
				text = "{\"error\":\"nok\",\"message\":" + JsonSerializer.Serialize(message) + "}";
			}
			if (request.delegateFunction != null)
				request.delegateFunction(request, text);
		}

		public static string BaseUrl {
			get { return SettingsManager.GetValue(Settings.WEBSERVICE_BASEURL).TrimEnd('/'); }
		}

		// Pictures served by the web service: <base>/picture?type=<kind>&doi=<doi>&w=<w>&h=<h> (w=h=0: full size).
		private static string PictureURL(string kind, string doi, int w, int h) {
			return BaseUrl + "/picture?type=" + kind + "&doi=" + Uri.EscapeDataString(doi ?? string.Empty) + "&w=" + w + "&h=" + h;
		}

		public static string GetApplicationIconURL(string doi, int w, int h) { return PictureURL("application_icon", doi, w, h); }
		public static string GetApplicationIconBackgroundURL(string doi, int w, int h) { return PictureURL("application_iconbackground", doi, w, h); }
		public static string GetApplicationIconMenuURL(string doi, int w, int h) { return PictureURL("application_iconmenu", doi, w, h); }
		public static string GetChannelPictureURL(string doi, int w, int h) { return PictureURL("channel_picture", doi, w, h); }
		public static string GetChannelIconBackgroundURL(string doi, int w, int h) { return PictureURL("channel_iconbackground", doi, w, h); }
		public static string GetGeoSoundPictureURL(string doi, int w, int h) { return PictureURL("geosound_picture", doi, w, h); }
		public static string GetCarouselPictureURL(string doi, int w, int h) { return PictureURL("carousel", doi, w, h); }
	}
}
