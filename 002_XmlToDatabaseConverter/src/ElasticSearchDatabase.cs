using System;
using System.Net.Http;
using System.Text;

namespace XmlToDatabaseConverter
{
	/// <summary>
	/// The converter's requests to the server. Each returns the reply's body, an error reply's too,
	/// and "" only when no reply came.
	/// </summary>
	public class ElasticSearchDatabase
	{
		HttpClient client = new HttpClient();

		public string getPage(string url)
		{
			return send(new HttpRequestMessage(HttpMethod.Get, url));
		}

		public string postPage(string url, string json)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			request.Content = new StringContent(json, Encoding.UTF8, "application/json");
			return send(request);
		}

		public string queryDatabase(string query)
		{
			return postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/_search", query);
		}

		string send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = client.SendAsync(request).Result)
				{
					return response.Content.ReadAsStringAsync().Result;
				}
			}
			catch (AggregateException e)
			{
				Console.Error.WriteLine("[ERROR] No reply from {0}: {1}", request.RequestUri, e.GetBaseException().Message);
				return "";
			}
		}
	}
}
