// STAND-IN, NOT ELASTICSEARCH. A small in-memory server that answers, for real, the requests the
// two tools send, so that they can be run and tested on a machine without Elasticsearch:
// _cat/indices; creating, deleting, closing, opening and setting an index; the _type field
// mapping; storing, reading and deleting documents; _search and _count with match_all, term,
// match and bool.must (case-insensitive equality of a field's value), size and _source lists;
// and _reindex. Anything else is answered with a 400 error. Nothing is kept on disk.
// Start: mono ElasticSearchStandIn.exe [prefix], where prefix defaults to http://localhost:9200/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticSearchStandIn
{
	class Index
	{
		public bool open = true;
		public JObject settings = new JObject();
		public JObject mappings = new JObject();
		public List<Doc> docs = new List<Doc>();
	}

	class Doc
	{
		public string type;
		public string id;
		public JObject source;
	}

	// An error reply in Elasticsearch's shape.
	class EsError : Exception
	{
		public int status;
		public string type;

		public EsError(int status, string type, string reason) : base(reason)
		{
			this.status = status;
			this.type = type;
		}
	}

	class Program
	{
		static SortedDictionary<string, Index> indices = new SortedDictionary<string, Index>();
		/// <summary>
		/// Auto ids here come from one counter shared by all indices, giving "1", "2" and so on,
		/// unlike Elasticsearch's random 20-character ids.
		/// </summary>
		static int nextId = 1;

		static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:9200/");
			listener.Start();
			Console.WriteLine("Elasticsearch stand-in listening on {0}", listener.Prefixes.First());
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				string auth = request.Headers["Authorization"];
				string user = auth != null && auth.StartsWith("Basic ")
					? " user " + Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0] : "";
				Console.WriteLine("{0} {1}{2}", request.HttpMethod, request.Url.PathAndQuery, user);

				string body = new StreamReader(request.InputStream).ReadToEnd();
				string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
				string[] flags = request.Url.Query.TrimStart('?').Split('&');
				int status = 200;
				object reply;
				try
				{
					JObject json = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
					reply = Handle(request.HttpMethod, path, request.QueryString["h"], flags.Contains("v"), json, ref status);
				}
				catch (Exception e)
				{
					EsError error = e as EsError ?? new EsError(400, "parse_exception", e.Message);
					status = error.status;
					reply = new JObject { ["error"] = new JObject { ["type"] = error.type, ["reason"] = error.Message }, ["status"] = status };
				}
				JToken token = reply as JToken;
				string text = token == null ? (string)reply : flags.Contains("pretty") ? Pretty(token, "") + "\n" : token.ToString(Formatting.None);
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				context.Response.StatusCode = status;
				context.Response.ContentType = token == null ? "text/plain; charset=UTF-8" : "application/json; charset=UTF-8";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		static object Handle(string method, string[] path, string columns, bool header, JObject json, ref int status)
		{
			string name = path[0];
			string last = path[path.Length - 1];
			JObject acknowledged = new JObject { ["acknowledged"] = true };
			if (method == "GET" && path.Length == 2 && name == "_cat" && last == "indices")
			{
				return CatIndices((columns ?? "status,index,docs.count").Split(','), header);
			}
			if (method == "POST" && path.Length == 1 && name == "_reindex")
			{
				return Reindex(json);
			}
			if (path.Length == 1 && method == "PUT")
			{
				if (indices.ContainsKey(name))
				{
					throw new EsError(400, "resource_already_exists_exception", "index [" + name + "] already exists");
				}
				indices[name] = new Index { settings = (JObject)json["settings"] ?? new JObject(), mappings = (JObject)json["mappings"] ?? new JObject() };
				return new JObject { ["acknowledged"] = true, ["index"] = name };
			}
			if (path.Length == 1 && method == "DELETE")
			{
				Find(name);
				indices.Remove(name);
				return acknowledged;
			}
			if (path.Length == 2 && method == "POST" && (last == "_close" || last == "_open"))
			{
				Find(name).open = last == "_open";
				return acknowledged;
			}
			if (path.Length == 2 && method == "PUT" && last == "_settings")
			{
				// Settings are merged whether the index is open or closed; Elasticsearch refuses
				// analysis settings such as a normalizer on an open index.
				Find(name).settings.Merge(json["settings"] ?? json);
				return acknowledged;
			}
			if ((path.Length == 2 || path.Length == 3) && method == "POST" && (last == "_search" || last == "_count"))
			{
				return Search(name, path.Length == 3 ? path[1] : null, json, last == "_count");
			}
			if (path.Length == 4 && method == "GET" && path[1] == "_mapping" && path[2] == "field" && last == "_type")
			{
				JObject types = new JObject();
				foreach (string type in Find(name).docs.Select(d => d.type).Distinct())
				{
					types[type] = new JObject { ["_type"] = new JObject { ["full_name"] = "_type", ["mapping"] = new JObject() } };
				}
				return new JObject { [name] = new JObject { ["mappings"] = types } };
			}
			if (path.Length == 2 && method == "POST" && (!last.StartsWith("_") || last == "_doc"))
			{
				Doc doc = new Doc { type = last, id = (nextId++).ToString(), source = json };
				Writable(name).docs.Add(doc);
				status = 201;
				return Describe(name, doc, "result", "created");
			}
			if (path.Length == 3 && (method == "GET" || method == "DELETE"))
			{
				Index index = OpenIndex(name);
				Doc doc = index.docs.FirstOrDefault(d => d.type == path[1] && d.id == last);
				if (doc == null)
				{
					status = 404;
					return Describe(name, new Doc { type = path[1], id = last }, method == "GET" ? "found" : "result", method == "GET" ? (JToken)false : "not_found");
				}
				if (method == "GET")
				{
					JObject found = Describe(name, doc, "found", true);
					found["_source"] = doc.source;
					return found;
				}
				index.docs.Remove(doc);
				return Describe(name, doc, "result", "deleted");
			}
			throw new EsError(400, "illegal_argument_exception", "the stand-in does not serve " + method + " /" + string.Join("/", path));
		}

		static Index Find(string name)
		{
			Index index;
			if (!indices.TryGetValue(name, out index))
			{
				throw new EsError(404, "index_not_found_exception", "no such index [" + name + "]");
			}
			return index;
		}

		// An index that takes searches and writes.
		static Index OpenIndex(string name)
		{
			Index index = Find(name);
			if (!index.open)
			{
				throw new EsError(400, "index_closed_exception", "closed index [" + name + "]");
			}
			return index;
		}

		// An index to write to, made when it is missing, as a write makes it in Elasticsearch.
		static Index Writable(string name)
		{
			if (!indices.ContainsKey(name))
			{
				indices[name] = new Index();
			}
			return OpenIndex(name);
		}

		static JObject Describe(string index, Doc doc, string field, JToken value)
		{
			return new JObject { ["_index"] = index, ["_type"] = doc.type, ["_id"] = doc.id, [field] = value };
		}

		static string CatIndices(string[] columns, bool header)
		{
			List<string[]> rows = indices.Select(i => columns.Select(c =>
				c == "index" ? i.Key :
				c == "status" ? (i.Value.open ? "open" : "close") :
				c == "docs.count" ? i.Value.docs.Count.ToString() :
				throw new EsError(400, "illegal_argument_exception", "no column [" + c + "]")).ToArray()).ToList();
			if (header)
			{
				rows.Insert(0, columns);
			}
			// Columns are padded to their widest value, as Elasticsearch does; the last is not.
			for (int c = 0; c < columns.Length - 1; c++)
			{
				int width = rows.Max(r => r[c].Length);
				rows.ForEach(r => r[c] = r[c].PadRight(width));
			}
			return string.Concat(rows.Select(r => string.Join(" ", r) + "\n"));
		}

		static JObject Search(string name, string type, JObject json, bool count)
		{
			List<Doc> hits = OpenIndex(name).docs.Where(d => (type == null || d.type == type) && Matches(d.source, json["query"])).ToList();
			if (count)
			{
				return new JObject { ["count"] = hits.Count };
			}
			JArray fields = json["_source"] as JArray;
			JArray found = new JArray();
			foreach (Doc doc in hits.Take(json["size"] == null ? 10 : (int)json["size"]))
			{
				// Every hit scores 1.0 and hits keep the order they were stored in, unlike
				// Elasticsearch, which ranks them by relevance.
				JObject hit = Describe(name, doc, "_score", 1.0);
				hit["_source"] = fields == null ? doc.source : new JObject(doc.source.Properties().Where(p => fields.Any(f => (string)f == p.Name)));
				found.Add(hit);
			}
			return new JObject { ["took"] = 0, ["timed_out"] = false, ["hits"] = new JObject { ["total"] = hits.Count, ["hits"] = found } };
		}

		static bool Matches(JObject source, JToken query)
		{
			if (query == null)
			{
				return true;
			}
			foreach (JProperty clause in ((JObject)query).Properties())
			{
				if (clause.Name == "bool")
				{
					// Only must is read: filter, should and must_not inside bool are ignored here,
					// while Elasticsearch applies them.
					JToken must = clause.Value["must"] ?? new JArray();
					if (!Flatten(must).All(q => Matches(source, q)))
					{
						return false;
					}
				}
				else if (clause.Name == "term" || clause.Name == "match")
				{
					foreach (JProperty field in ((JObject)clause.Value).Properties())
					{
						string wanted = (string)(field.Value is JObject ? field.Value["value"] ?? field.Value["query"] : field.Value);
						// A term query here ignores case even on a field with no normalizer, and a
						// match query needs the whole value; Elasticsearch compares a term exactly
						// and matches a text field word by word.
						if (!Values(source, field.Name).Any(v => string.Equals(v, wanted, StringComparison.OrdinalIgnoreCase)))
						{
							return false;
						}
					}
				}
				else if (clause.Name != "match_all")
				{
					throw new EsError(400, "parsing_exception", "no [query] registered for [" + clause.Name + "]");
				}
			}
			return true;
		}

		// The values at a dotted field name, looking through arrays on the way.
		static IEnumerable<string> Values(JObject source, string field)
		{
			IEnumerable<JToken> tokens = new[] { source };
			foreach (string part in field.Split('.'))
			{
				tokens = tokens.SelectMany(Flatten).OfType<JObject>().Select(o => o[part]).Where(t => t != null);
			}
			return tokens.SelectMany(Flatten).OfType<JValue>().Select(v => (string)v);
		}

		static IEnumerable<JToken> Flatten(JToken token)
		{
			return token is JArray ? (IEnumerable<JToken>)token.Children() : new[] { token };
		}

		static JObject Reindex(JObject json)
		{
			Index source = OpenIndex((string)json["source"]["index"]);
			Index dest = Writable((string)json["dest"]["index"]);
			List<Doc> copied = source.docs.Where(d => Matches(d.source, json["source"]["query"])).ToList();
			foreach (Doc doc in copied)
			{
				dest.docs.RemoveAll(d => d.type == doc.type && d.id == doc.id);
				dest.docs.Add(new Doc { type = doc.type, id = doc.id, source = (JObject)doc.source.DeepClone() });
			}
			// created counts every copied document, including one that replaced a document with
			// the same id, which Elasticsearch counts as updated.
			return new JObject { ["took"] = 0, ["timed_out"] = false, ["total"] = copied.Count, ["created"] = copied.Count, ["failures"] = new JArray() };
		}

		// Indented JSON with " : " between a name and its value, as Elasticsearch's ?pretty writes it.
		static string Pretty(JToken token, string indent)
		{
			string inner = indent + "  ";
			if (token is JObject)
			{
				JObject o = (JObject)token;
				return o.Count == 0 ? "{ }" : "{\n" + string.Join(",\n", o.Properties().Select(p => inner + JsonConvert.ToString(p.Name) + " : " + Pretty(p.Value, inner))) + "\n" + indent + "}";
			}
			if (token is JArray)
			{
				JArray a = (JArray)token;
				return a.Count == 0 ? "[ ]" : "[\n" + string.Join(",\n", a.Select(v => inner + Pretty(v, inner))) + "\n" + indent + "]";
			}
			return token.ToString(Formatting.None);
		}
	}
}
