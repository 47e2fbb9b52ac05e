/*
 * Static helpers that read typed values out of a dictionary parsed from a JSON response. They
 * unescape "\/" in paths and URLs and drop https when IxnoTor disables it. They treat the string
 * "1" as true and fall back to defaults or empty values when a key is missing. Only the sound-file
 * helper requires its field to be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace IXNOTOR
{
	public abstract class CWebInterface
	{
		private const string STATUS_OK = "ok";
		private const string STATUS_NOK = "nok";
		private const string ERROR_KEY = "error";
		
		/// <summary>
		/// The field must exist. A path is kept as .wav only when it contains ".wav" and synchro is
		/// true; otherwise its extension becomes mp3. Example: "a\/b.wav" with synchro false gives
		/// "a/b.mp3".
		/// </summary>
		public static string getJsonSoundFile(ref Dictionary<string, object> j, string field, bool synchro){
			string result = j[field].ToString().Replace("\\/","/");
			if(!result.Contains(".wav") || !synchro)
				result = Path.ChangeExtension(result,"mp3");
			return result;
		}

		public static string getJsonPathFile(ref Dictionary<string, object> j, string field)
		{
			if (j.ContainsKey (field)) {
		        string url = j[field].ToString();
		        // Replaces every "https" occurrence in the URL, not only the scheme.
		        if(!IxnoTor.Instance.useHTTPS)
		        	url = url.Replace("https", "http");
		        return url.Replace("\\/","/");
			}
		    return string.Empty;
		}

		public static bool checkJsonErrorStatus(ref Dictionary<string, object> j)
		{
			// True only when the "error" entry holds exactly the string "ok".
			return (j.ContainsKey (ERROR_KEY) && (string)j [ERROR_KEY] == STATUS_OK);
		}

		public static string getJsonString(ref Dictionary<string,object> j, string field, string defaultvalue="")
		{
			return (string)((j.ContainsKey (field)) ? j [field] : defaultvalue);
		}
		
		public static bool getJsonBool(ref Dictionary<string,object> j, string field, bool defaultvalue=false)
		{
			// Only the string "1" reads as true; any other string is false, and a missing key
			// gives defaultvalue.
			return ((j.ContainsKey (field)) ? (string)j[field] == "1" : defaultvalue);
		}
		
		public static double getJsonDouble(ref Dictionary<string, object> j, string field)
		{
			// A missing key gives 0.
			return ((j.ContainsKey(field)) ? Convert.ToDouble(j[field]) : 0);
		}
	}
}
