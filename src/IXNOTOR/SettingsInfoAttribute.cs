/*
 * Gives a Settings member its key in the settings file and the value used when that key is
 * missing.
 */
using System;

namespace IXNOTOR
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SettingsInfoAttribute : Attribute
	{
		public string key;
		public string defaultValue;

		public SettingsInfoAttribute(string key, string defaultValue) {
			this.key = key;
			this.defaultValue = defaultValue;
		}
	}
}
