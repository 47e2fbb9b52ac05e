using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IXNOTOR
{
	// One call of the web service: the action name, the form fields and the attached data, and the
	// delegate that gets the reply text.
	public class WebRequest
	{
		public class Attachment
		{
			public string field;
			public byte[] data;
			public string fileName;
			public string mimeType = "application/octet-stream";
		}

		public string actionName;
		public object caller;
		public WebRequestDelegate delegateFunction;
		public List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
		public List<Attachment> attachments = new List<Attachment>();

		public WebRequest(string actionName, object caller) {
			this.actionName = actionName;
			this.caller = caller;
		}

		// Values go as text in invariant culture: a bool as "1"/"0", null as "", a string[] as repeated "name[]" fields.
		public void addParameter(string name, object value) {
			string[] list = value as string[];
			if (list != null) {
				foreach (string item in list)
					parameters.Add(new KeyValuePair<string, string>(name + "[]", item ?? string.Empty));
				return;
			}
			string text;
			if (value == null)
				text = string.Empty;
			else if (value is bool)
				text = (bool)value ? "1" : "0";
			else
				text = Convert.ToString(value, CultureInfo.InvariantCulture);
			parameters.Add(new KeyValuePair<string, string>(name, text));
		}

		public void addFile(string field, string path) {
			attachments.Add(new Attachment { field = field, data = File.ReadAllBytes(path), fileName = Path.GetFileName(path) });
		}

		public void addBinaryData(string field, byte[] data) {
			attachments.Add(new Attachment { field = field, data = data, fileName = field + ".dat" });
		}
	}
}
