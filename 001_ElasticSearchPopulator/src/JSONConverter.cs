/*
 * Wraps Newtonsoft.Json: ToJson serializes any object, and each From method parses a JSON array
 * into a list of one row type, leaving out fields the type lacks and throwing on malformed text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElasticSearchPopulator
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

		public static List<MJTJunction> FromJsonToMJTJunc(string json)
		{
			return JsonConvert.DeserializeObject<List<MJTJunction>>(json);
		}

		public static List<junctionDataVariables> FromJsonTopropDef(string json)
		{
			return JsonConvert.DeserializeObject<List<junctionDataVariables>>(json);
		}

		public static List<queryResult> FromJsonToQueryResultList(string json)
		{
			return JsonConvert.DeserializeObject<List<queryResult>>(json);
		}
	}
}
