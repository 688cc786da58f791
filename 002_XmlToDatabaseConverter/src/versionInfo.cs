/*
 * Shapes version records for JSON. Both version classes carry PlatformInfo flags, which can be set
 * by property name.
 */
using System.Collections.Generic;

namespace XmlToDatabaseConverter
{
	public class VersionInfo
	{
		public bool loaded { get; set; }
		public string version { get; set; }
		public bool hasStore { get; set; }
		public PlatformInfo platforms { get; set; }
	}

	public class NewVersionInfo
	{
		public string version { get; set; }
		public PlatformInfo platforms { get; set; }
		public Dictionary<string, bool> curPlatforms { get; set; }
	}

	public class PlatformInfo
	{
		public bool xb1 { get; set; }
		public bool x64 { get; set; }
		public bool ps4 { get; set; }

		public void updatePlatform(string fieldName, bool newValue)
		{
			// fieldName must match a property exactly, e.g. "ps4"; any other name gives null here,
			// and SetValue then throws.
			this.GetType().GetProperty(fieldName).SetValue(this, newValue);
		}
	}


}
