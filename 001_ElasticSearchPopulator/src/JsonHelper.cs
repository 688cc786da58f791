using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticSearchPopulator
{
	public static class JsonHelper
	{
		/// <summary>
		/// Indents raw JSON so a person can read it.
		/// </summary>
		public static string ConvertRawToReadable(string raw)
		{
			return JToken.Parse(raw).ToString(Formatting.Indented);
		}
	}
}
