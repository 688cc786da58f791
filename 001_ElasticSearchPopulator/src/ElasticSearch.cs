/*
 * Sends blocking HTTP requests to the Elasticsearch server and hands back the reply text. Every
 * public method builds its URL by joining the shared globalvariables, so g_serverHost must end
 * with "/" and g_databaseIndex must be set first. Each method then reaches send through one of the
 * verb helpers. send makes a fresh request message, attaches a UTF-8 JSON body only when json is
 * not null, and adds a Basic Authorization header while g_credentials is set.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ElasticSearchPopulator
{
	/// <summary>
	/// The program's requests to the server. Each returns the reply's body, an error reply's too,
	/// and "" only when no reply came.
	/// </summary>
	public class ElasticSearch
	{
		HttpClient client = new HttpClient();

		public string getPage(string url)
		{
			return send(HttpMethod.Get, url, null);
		}

		public string putPage(string url, string json)
		{
			return send(HttpMethod.Put, url, json);
		}

		public string postPage(string url)
		{
			return send(HttpMethod.Post, url, null);
		}

		public string postPage(string url, string json)
		{
			return send(HttpMethod.Post, url, json);
		}

		public string deletePage(string url)
		{
			return send(HttpMethod.Delete, url, null);
		}

		public string queryDatabase(string query)
		{
			return postPage(indexUrl() + "/_search?pretty", query);
		}

		public string countDatabase(string query)
		{
			return postPage(indexUrl() + "/_count", query);
		}

		public string deleteEntry(string id)
		{
			return deletePage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/" + globalvariables.g_databaseType + "/" + id);
		}

		public string reindex(string body)
		{
			return postPage(globalvariables.g_serverHost + "_reindex", body);
		}

		//The current index, and its type when one is set
		string indexUrl()
		{
			string url = globalvariables.g_serverHost + globalvariables.g_databaseIndex;
			// With index "perf" and type "_doc" this gives host + "perf/_doc"; a null or empty
			// type leaves host + "perf".
			if (!string.IsNullOrEmpty(globalvariables.g_databaseType))
			{
				url += "/" + globalvariables.g_databaseType;
			}
			return url;
		}

		string send(HttpMethod method, string url, string json)
		{
			HttpRequestMessage request = new HttpRequestMessage(method, url);
			if (json != null)
			{
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
			}
			if (!string.IsNullOrEmpty(globalvariables.g_credentials))
			{
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", globalvariables.g_credentials);
			}
			try
			{
				// Blocking on .Result wraps network failures in AggregateException; an error
				// status code does not throw.
				using (HttpResponseMessage response = client.SendAsync(request).Result)
				{
					return response.Content.ReadAsStringAsync().Result;
				}
			}
			catch (AggregateException e)
			{
				Console.Error.WriteLine("[ERROR] No reply from {0}: {1}", url, e.GetBaseException().Message);
				return "";
			}
		}
	}
}
