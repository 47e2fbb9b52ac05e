using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IXNOTOR
{
	// Reads the Settings values from IxnoTor.settings (lines Key=Value, # comments) beside the app, once;
	// a key that is not there gives the default of the member's SettingsInfo attribute.
	public static class SettingsManager
	{
		private static Dictionary<string, string> values;

		public static string GetValue(Settings setting) {
			if (values == null)
				Load();
			SettingsInfoAttribute info = (SettingsInfoAttribute)Attribute.GetCustomAttribute(typeof(Settings).GetField(setting.ToString()), typeof(SettingsInfoAttribute));
			string value;
			return values.TryGetValue(info.key, out value) ? value : info.defaultValue;
		}

		public static float GetValueFloat(Settings setting) {
			return float.Parse(GetValue(setting), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static void Load() {
			Dictionary<string, string> read = new Dictionary<string, string>();
			string path = Path.Combine(AppContext.BaseDirectory, "IxnoTor.settings");
			if (File.Exists(path)) {
				foreach (string line in File.ReadAllLines(path)) {
					string text = line.Trim();
					int eq = text.IndexOf('=');
					if (text.StartsWith("#") || eq <= 0)
						continue;
					read[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
				}
			}
			values = read;
		}
	}
}
