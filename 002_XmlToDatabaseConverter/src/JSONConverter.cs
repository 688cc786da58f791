using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XmlToDatabaseConverter
{
	public static class JSONConverter
	{
		public static string ToJson(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		public static List<junction> FromJsonToMastJunction(string json)
		{
			return JsonConvert.DeserializeObject<List<junction>>(json);
		}

		/// <summary>
		/// The name in each hit's _source of a search reply; none when the reply holds no hits, as
		/// when the index does not exist yet.
		/// </summary>
		public static List<string> GetJunctionsFromData(string reply)
		{
			JToken hits = JObject.Parse(reply).SelectToken("hits.hits");
			if (hits == null)
			{
				return new List<string>();
			}
			return hits.Select(hit => (string)hit.SelectToken("_source.name")).ToList();
		}

		public static List<indicesClass> FromJsonToIndices(string json)
		{
			return JsonConvert.DeserializeObject<List<indicesClass>>(json);
		}
	}
}
