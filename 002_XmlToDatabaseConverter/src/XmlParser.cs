/*
 * Reads test result XML files and turns each into a record posted to the server. SetPlatform and
 * parseXml both fill the shared platform setting from the first platform element while it is still
 * blank, falling back to "ps4", so later files reuse whatever the first file set. parseXml gathers
 * frame times, position, graphics mode, CPU and GPU samples and per-item timing results into one
 * FramerateData document. getBudgets does the same for the four scopes of a budget file.
 * getBuildFolder and getGraphicsMode only read single values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace XmlToDatabaseConverter
{
	public static class XmlParser
	{
		/// <summary>
		/// Changes g_CurPlatform only while it is blank. The file is still loaded on every call, so
		/// a malformed file throws even when nothing would change.
		/// </summary>
		public static void SetPlatform(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			if (String.IsNullOrWhiteSpace(globalvariables.g_CurPlatform) 
				&& doc.GetElementsByTagName("platform").Count > 0)
			{
				globalvariables.g_CurPlatform = doc.GetElementsByTagName("platform")[0].InnerText;

			}
			if (String.IsNullOrWhiteSpace(globalvariables.g_CurPlatform))
			{
				globalvariables.g_CurPlatform = "ps4";
			}
		}
		/// <summary>
		/// Parses an xml file and sends its contents via HttpPost, as a json, to Elastic Search
		/// </summary>
		/// <param name="filename">Filename of the Xml file to parse</param>
		public static string parseXml(string filename, string budgetFilename)
		{
			// The budget file sits among the *.xml result files, so it is matched by name here and
			// nothing is posted for it.
			if (filename.ToLower().EndsWith("performancebudgets.xml"))
			{
				return "";
			}
			String versionFolder = "";
			// Taken when parsing starts and stored on the record just before posting, in
			// round-trip UTC form.
			string timestamp = DateTime.UtcNow.ToString("o");
			var j = new FramerateData();

			// The lowercased file name with ".xml" removed, e.g. "Pier_01.XML" becomes "pier_01".
			string junctionName = new FileInfo(filename).Name.ToLower().Replace(".xml", "");
			j.name = junctionName;
			// Coordinates start at 0 so the record still has a position when the node or an
			// attribute is missing or fails to parse.
			j.x = 0;
			j.y = 0;
			j.z = 0;

			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

			// Only the first msPFResult is read. Its min, max and average children must each have
			// a value attribute, or parsing this file throws. Values round to 3 decimals, e.g.
			// 16.66789 becomes 16.668.
			if (doc.GetElementsByTagName("msPFResult").Count > 0)
			{
				XmlNode mainNode = doc.GetElementsByTagName("msPFResult")[0];
				j.minFrameTime = (float)Math.Round(Convert.ToDouble(mainNode.SelectSingleNode("./min").Attributes["value"].InnerText), 3);
				j.maxFrameTime = (float)Math.Round(Convert.ToDouble(mainNode.SelectSingleNode("./max").Attributes["value"].InnerText), 3);
				j.avgFrameTime = (float)Math.Round(Convert.ToDouble(mainNode.SelectSingleNode("./average").Attributes["value"].InnerText), 3);
			}
			else
			{
				Console.WriteLine("Warning: no msPFResult for junction {0}", junctionName);
			}
			// Only the first result Item's position is read. Each coordinate is parsed on its own,
			// so one bad value logs an error and keeps 0 while the others still apply.
			XmlNode posNode = doc.SelectSingleNode("/debugLocationMetricsList/results/Item/position");
			if (posNode != null)
			{
				if (posNode.Attributes["x"] != null)
				{
					try
					{
						j.x = float.Parse(posNode.Attributes["x"].Value);
					}
					catch (Exception)
					{
						Console.WriteLine("[ERROR] Could not parse number {0}", posNode.Attributes["x"].Value);
					}
				}
				if (posNode.Attributes["y"] != null)
				{
					try
					{
						j.y = float.Parse(posNode.Attributes["y"].Value);
					}
					catch (Exception)
					{
						Console.WriteLine("[ERROR] Could not parse number {0}", posNode.Attributes["y"].Value);
					}
				}
				if (posNode.Attributes["z"] != null)
				{
					try 
					{
						j.z = float.Parse(posNode.Attributes["z"].Value);
					}
					catch (Exception)
					{
						Console.WriteLine("[ERROR] Could not parse number {0}", posNode.Attributes["z"].Value);
					}
				}
			}

			XmlNode graphicsMode = doc.SelectSingleNode("/debugLocationMetricsList/results/Item/graphicsMode");
			if (graphicsMode != null)
			{
				j.graphicsMode = graphicsMode.InnerText;
			}
			// Walks each Item of the first msPFCounterResults. Inside an Item, a child whose text
			// is exactly CPU or GPU sets the type for the children after it. A child with a
			// content attribute other than "float_array" has its text split on newlines, and each
			// value that parses is added to the list of the current type. Values seen before a
			// type, or that fail to parse, are dropped.
			if (doc.GetElementsByTagName("msPFCounterResults").Count > 0)
			{
				XmlNodeList counterItemNodes = doc.GetElementsByTagName("msPFCounterResults")[0].SelectNodes("./Item");

				var cpuTimings = new List<float>();
				var gpuTimings = new List<float>();

				foreach (XmlNode counterItem in counterItemNodes)
				{
					// Reset for each Item, so a type never carries over from the previous Item.
					string timingType = "";
					foreach (XmlNode counterItemChild in counterItem.ChildNodes)
					{
						if (counterItemChild.InnerText == "CPU") timingType = "CPU";
						if (counterItemChild.InnerText == "GPU") timingType = "GPU";

						if (counterItemChild.Attributes["content"] != null && counterItemChild.Attributes["content"].Value != "float_array")
						{
							foreach (string timingsString in counterItemChild.InnerText.Split('\n'))
							{
								float timing = 0;
								if (float.TryParse(timingsString, out timing))
								{
									if (timingType == "CPU")
									{
										cpuTimings.Add(timing);
									}
									else if (timingType == "GPU")
									{
										gpuTimings.Add(timing);
									}
								}
							}
						}
					}
				}
				j.cpuIndividualTimings = cpuTimings;
				j.gpuIndividualTimings = gpuTimings;
			}
			else
			{
				Console.WriteLine("Warning: no msPFCounterResults for junction {0}", junctionName);
			}

			// A version given on the command line wins. Only when it is empty is buildversion read
			// from the file, and that node must then exist.
			if (globalvariables.g_version == "")
			{
				j.version = doc.SelectSingleNode("/debugLocationMetricsList/buildversion").InnerText;
			}
			else
			{
				j.version = globalvariables.g_version;

			}

			if (String.IsNullOrWhiteSpace(globalvariables.g_CurPlatform)
				&& doc.GetElementsByTagName("platform").Count > 0)
			{
				globalvariables.g_CurPlatform = doc.GetElementsByTagName("platform")[0].InnerText;

			}
			if (String.IsNullOrWhiteSpace(globalvariables.g_CurPlatform))
			{
				globalvariables.g_CurPlatform = "ps4";
			}
			// Platform and branch come from the shared settings, so once the first file has set
			// the platform, every record in a run carries the same values.
			j.platform = globalvariables.g_CurPlatform;
			j.branch = globalvariables.g_CurBranch;

			// The returned value is the version folder name, such as "v123".
			versionFolder = "v" + j.version;

			// Each Item under rockyResults with type rockyTimingResult becomes one entry. name and
			// category may sit anywhere below the item, but set, min, max, average, count and
			// color must be direct children, and a missing one throws. Values round to 5 decimals;
			// color is rounded and then cast to long.
			var rockyDataVariablesList = new List<rockyDataVariables>();
			XmlNodeList rockyInfo = doc.SelectNodes("/debugLocationMetricsList/results/Item/rockyResults/Item[@type='rockyTimingResult']");
			foreach (XmlNode anItem in rockyInfo)
			{
				rockyDataVariables rdv = new rockyDataVariables();
				rdv.name = anItem.SelectSingleNode(".//name").InnerText;
				rdv.set = anItem.SelectSingleNode("./set").InnerText;
				rdv.category = anItem.SelectSingleNode(".//category").InnerText;
				rdv.minValue = (float)Math.Round(Convert.ToDouble(anItem.SelectSingleNode("./min").Attributes["value"].InnerText), 5);
				rdv.maxValue = (float)Math.Round(Convert.ToDouble(anItem.SelectSingleNode("./max").Attributes["value"].InnerText), 5);
				rdv.avgValue = (float)Math.Round(Convert.ToDouble(anItem.SelectSingleNode("./average").Attributes["value"].InnerText), 5);
				rdv.counterValue = (float)Math.Round(Convert.ToDouble(anItem.SelectSingleNode("./count").Attributes["value"].InnerText), 5);
				rdv.colourValue = (long)Math.Round(Convert.ToDouble(anItem.SelectSingleNode("./color").Attributes["value"].InnerText), 5);
				rockyDataVariablesList.Add(rdv);
			}
			// rockyVariables stays unset when no matching items exist, instead of being given an
			// empty list.
			if (rockyDataVariablesList.Count > 0)
			{
				j.rockyVariables = rockyDataVariablesList;
			}

			j.timestamp = timestamp;

			ElasticSearchDatabase es = new ElasticSearchDatabase();
            // The index is reset from g_databaseType before every post, so each record goes to
            // g_serverHost plus that index plus "/_doc".
            globalvariables.g_databaseIndex = globalvariables.g_databaseType;
			string response = es.postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/_doc",
				JSONConverter.ToJson(j));
			// Only a response that contains "failed:" followed by digits is printed; any other
			// reply is discarded.
			if (Regex.Match(response, @"failed:\d+").Success)
			{
				Console.WriteLine(response);
			}

			return versionFolder;
		}

		/// <summary>
		/// Posts every budget category from the file as one BudgetData document and returns the
		/// server reply. A missing file posts nothing and returns an empty string.
		/// </summary>
		public static string getBudgets(ElasticSearchDatabase es, string filename)
		{
			List<rockyBudgetVariables> rockyBudgetVariablesList = new List<rockyBudgetVariables>();
			// get the bugets
			var bdat = new BudgetData();

			string response = "";

			// If we've actually got a budget file run this chunk
			if (File.Exists(filename))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(filename);

				// XmlNodeList's indexer gives null for a scope that is absent, so the SelectNodes
				// call below then throws; all four scopes must be present.
				XmlNode MainCore = doc.GetElementsByTagName("MainCoreScope")[0];
				XmlNode HelperCores = doc.GetElementsByTagName("HelperCoresScope")[0];
				XmlNode GpuCore = doc.GetElementsByTagName("GPUCoreScope")[0];
				XmlNode StreamingCore = doc.GetElementsByTagName("StreamingScope")[0];

				XmlNodeList mainCoreNodes = MainCore.SelectNodes("./Budgets/Category");
				XmlNodeList helperCoresNodes = HelperCores.SelectNodes("./Budgets/Category");
				XmlNodeList gpuCoreNodes = GpuCore.SelectNodes("./Budgets/Category");
				XmlNodeList streamingCoreNodes = StreamingCore.SelectNodes("./Budgets/Category");

				// Categories keep document order within each scope, and the scopes are appended as
				// Main Core, Helper Cores, GPU, then Streaming. float.Parse uses the current
				// culture and throws on a value it cannot read.
				foreach (XmlNode aNode in mainCoreNodes)
				{
					rockyBudgetVariables rdat = new rockyBudgetVariables();

					rdat.set = "Main Core";
					rdat.category = aNode.SelectSingleNode("./Name").InnerText;
					rdat.budgetValue = float.Parse(aNode.SelectSingleNode("./Value").InnerText);
					rockyBudgetVariablesList.Add(rdat);
				}

				foreach (XmlNode aNode in helperCoresNodes)
				{
					rockyBudgetVariables rdat = new rockyBudgetVariables();

					rdat.set = "Helper Cores";
					rdat.category = aNode.SelectSingleNode("./Name").InnerText;
					rdat.budgetValue = float.Parse(aNode.SelectSingleNode("./Value").InnerText);
					rockyBudgetVariablesList.Add(rdat);
				}

				foreach (XmlNode aNode in gpuCoreNodes)
				{
					rockyBudgetVariables rdat = new rockyBudgetVariables();

					rdat.set = "GPU";
					rdat.category = aNode.SelectSingleNode("./Name").InnerText;
					rdat.budgetValue = float.Parse(aNode.SelectSingleNode("./Value").InnerText);
					rockyBudgetVariablesList.Add(rdat);
				}

				foreach (XmlNode aNode in streamingCoreNodes)
				{
					rockyBudgetVariables rdat = new rockyBudgetVariables();

					rdat.set = "Streaming";
					rdat.category = aNode.SelectSingleNode("./Name").InnerText;
					rdat.budgetValue = float.Parse(aNode.SelectSingleNode("./Value").InnerText);
					rockyBudgetVariablesList.Add(rdat);
				}
				bdat.rockyBudgets = rockyBudgetVariablesList;

				string json = JSONConverter.ToJson(bdat);
				// The index name is "budgetdata" plus the version, e.g. version 123 posts to
				// budgetdata123/budgetdata.
				response = es.postPage(globalvariables.g_serverHost + "budgetdata" + globalvariables.g_version + "/budgetdata", json);
			}
			return response;
		}

		/// <summary>
		/// Loads the whole file to read one node, e.g. buildversion 456 gives "v456". The node must
		/// exist.
		/// </summary>
		public static string getBuildFolder(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);

			return "v" + doc.SelectSingleNode("/debugLocationMetricsList/buildversion").InnerText;
		}


		/// <summary>
		/// Program compares this value, case-insensitively, with the requested mode; an empty
		/// string means the file names no mode.
		/// </summary>
		public static string getGraphicsMode(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			XmlNode graphicsMode = doc.SelectSingleNode("/debugLocationMetricsList/results/Item/graphicsMode");
			if (graphicsMode != null)
			{
				return graphicsMode.InnerText;
			}
			return "";
		}
	}
}
