/*
 * Builds a version record for one version and platform and posts it as JSON to the index named by
 * the caller. A private helper lists the server's indices whose names start with the current
 * project's framerate data prefix.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace XmlToDatabaseConverter
{
	public class VersionGenerator
	{
		public void generateVersion(string version, ElasticSearchDatabase es,
			bool hasPS4, bool hasXB1, bool hasX64, string baseIndex, string platform)
		{
			NewVersionInfo newVersion = new NewVersionInfo();
			newVersion.version = version;
			newVersion.platforms = new PlatformInfo();
			newVersion.platforms.ps4 = hasPS4;
			newVersion.platforms.x64 = hasX64;
			newVersion.platforms.xb1 = hasXB1;
			// curPlatforms holds only the single platform passed in, mapped to true, while
			// platforms carries the three flags the caller worked out from that same platform
			// string.
			newVersion.curPlatforms = new Dictionary<string, bool>()
            {
				{ platform, true}
            };
			//Post new versioninfo to database
			es.postPage(globalvariables.g_serverHost + baseIndex + "/_doc",
				JSONConverter.ToJson(newVersion));
		}

		private List<string> getIndices(ElasticSearchDatabase es)
		{
			// Asks the cat indices endpoint for the index column only, then keeps names by prefix:
			// with project "abc", an index "abc_frameratedata_x" is kept and "abc_other" is not.
			var indices = JSONConverter.FromJsonToIndices(es.getPage(globalvariables.g_serverHost+ "_cat/indices?v&h=index"));
			List<string> versList = new List<string>();
			foreach (indicesClass indexItem in indices)
			{
				if (indexItem.index.StartsWith(globalvariables.g_CurProject + "_frameratedata"))
				{
					versList.Add(indexItem.index);
				}
			}
			return versList;
		}



	}
}
