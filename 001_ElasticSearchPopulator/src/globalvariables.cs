using System.Configuration;

namespace ElasticSearchPopulator
{
	/// <summary>
	/// State shared by the commands. g_serverHost is read from App.config and ends with "/".
	/// </summary>
	public static class globalvariables
	{
		public static string g_serverHost = ConfigurationManager.AppSettings["serverHost"];
		public static string g_databaseIndex;
		public static string g_databaseType;
		public static string g_CurProject;
		public static string g_RunFormat;
		public static string g_versionNum;
		// Base64 of "user:pass", set in UI mode and sent with every request.
		public static string g_credentials;
		public static bool isDebug = false;
	}
}
