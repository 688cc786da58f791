using System.Configuration;

namespace XmlToDatabaseConverter
{
	/// <summary>
	/// State shared by the conversion. g_serverHost is read from App.config and ends with "/".
	/// </summary>
	public static class globalvariables
	{
		public static string g_serverHost = ConfigurationManager.AppSettings["serverHost"];
		public static string g_version = "";
		public static string g_localDataLocation;
		public static string g_CurPlatform = "";
		public static string g_CurBranch;
		public static string g_CurProject;
		public static string g_graphicsMode;
		public static string g_databaseType = "";
		public static string g_databaseIndex;
		public static string g_serverDataLocation;
	}
}
