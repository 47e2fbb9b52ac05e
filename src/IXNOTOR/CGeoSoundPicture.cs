/*
 * Fetches the pictures of one geosound's carousel from the geosound service and passes them to the
 * caller's delegate as a list. listGeoSoundPicture keeps the callback under the action name,
 * builds the request with the language, the application doi and the geosound doi, and sends it
 * through WebController. The reply comes back in listGeoSoundPictureDelegate, which turns each
 * item into a CDataGeoSoundPicture. Instance builds the singleton lazily and runs Init before
 * returning it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace IXNOTOR
{
	// Pictures of a geosound's carousel, from the geosound service.
	public class CGeoSoundPicture : CWebInterface
	{
		/// <summary>
		/// The second null check, inside the lock, stops two threads that both saw null from each
		/// building an instance.
		/// </summary>
		private static volatile CGeoSoundPicture _instance;
		private static readonly object _lock = new object();

		private WebController webController;
		private Dictionary<string, GeoSoundPictureResultDelegate> callBacksResult;

		public static CGeoSoundPicture Instance
		{
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null) {
							_instance = new CGeoSoundPicture();
							_instance.Init();
						}
					}
				}
				return _instance;
			}
		}

		private CGeoSoundPicture() {}

		private void Init()
		{
			webController = WebController.Instance;
			callBacksResult = new Dictionary<string, GeoSoundPictureResultDelegate>();
		}

		private CDataGeoSoundPicture PopulateGeoSoundPicture(ref CDataGeoSoundPicture picture, Dictionary<string, object> j)
		{
			picture.doi = (string)j["picture_doi"];
			picture.url = getJsonPathFile(ref j, "picture_url");
			picture.localname = getJsonString(ref j, "picture_localname");
			// A reply item without picture_carousel counts as part of the carousel.
			picture.carousel = getJsonBool(ref j, "picture_carousel", true);
			return picture;
		}

		public void listGeoSoundPicture(string geosounddoi, GeoSoundPictureResultDelegate callBack)
		{
			// There is one callback slot per action, so a second call made before the reply
			// replaces the first caller's callback.
			callBacksResult["listGeoSoundPicture"] = callBack;

			WebRequest webRequest = new WebRequest("listGeoSoundPicture", this);
			webRequest.addParameter("control[lang]", IxnoTor.Instance.currentLanguage.ToString());
			webRequest.addParameter("control[wlDoi]", IxnoTor.Instance.application_doi);
			webRequest.addParameter("data[geosounddoi]", geosounddoi);
			webRequest.delegateFunction = new WebRequestDelegate(this.listGeoSoundPictureDelegate);
			webController.geosoundRequest(webRequest);
		}

		public void listGeoSoundPictureDelegate(WebRequest webRequest, string returnedString)
		{
			List<CDataGeoSoundPicture> pictures = new List<CDataGeoSoundPicture>();

			Dictionary<string, object> j = Json.Deserialize(returnedString) as Dictionary<string, object>;
			if (checkJsonErrorStatus(ref j)) {
				// The item count comes from nbItem, not from the length of the pictures list.
				int nbItem = Convert.ToInt32(j["nbItem"]);
				for (int i = 0; i < nbItem; i++) {
					CDataGeoSoundPicture picture = new CDataGeoSoundPicture();
					pictures.Add(PopulateGeoSoundPicture(ref picture, (Dictionary<string, object>)((List<object>)j["pictures"])[i]));
				}
			} else {
				// On an error status the text is kept in CError under the action name, and the
				// callback still runs with an empty list.
				CError.Instance.PushJSonError(returnedString, webRequest.actionName);
			}

			if (callBacksResult.ContainsKey(webRequest.actionName)) {
				GeoSoundPictureResultDelegate callBack = callBacksResult[webRequest.actionName];
				// The slot is cleared before the call, so a callback that lists again registers
				// its own callback.
				callBacksResult.Remove(webRequest.actionName);
				callBack(webRequest.actionName, pictures);
			}
		}
	}
}
