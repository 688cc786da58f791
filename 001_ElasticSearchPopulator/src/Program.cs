using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ElasticSearchPopulator
{
	class Program
	{
		static int INDEXCAP = 45; //The number of indexes to have at once

		static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				//Used as a CMD 
				ElasticSearch es = new ElasticSearch();
				if (args.Contains("-version"))
				{
					globalvariables.g_RunFormat = "framerate"; //Default
					try
					{
						//Get the name of the version
						globalvariables.g_versionNum = args[Array.IndexOf(args, "-version") + 1];
						Console.WriteLine("Version set to {0}", globalvariables.g_versionNum);

					}
					catch (IndexOutOfRangeException)
					{
						Console.WriteLine("Could not detect version number. Please supply using command line -version 858.0.1");
						return;
					}
					try
					{
						if (args.Contains("-format"))
						{
							//Hunt if there are any arguments for map only or framerate only
							globalvariables.g_RunFormat = args[Array.IndexOf(args, "-format") + 1];
							Console.WriteLine("format set to {0}", globalvariables.g_RunFormat);
						}
					}
					catch (IndexOutOfRangeException)
					{
						Console.WriteLine("Could not detect format type. Please supply using command line -format maponly");
						return;
					}
					if (args.Contains("-project"))
					{
						try
						{
							// The project name is lower-cased before it becomes part of index
							// names.
							globalvariables.g_CurProject = args[Array.IndexOf(args, "-project") + 1].ToLower();
						}
						catch (IndexOutOfRangeException)
						{
							Console.Error.WriteLine("[ERROR] No project supplied but used project arg");
							Environment.Exit(1);
						}
					}
					else
					{
						globalvariables.g_CurProject = "gta5";
					}

					// For example, project "gta5" with format "framerate" gives
					// "gta5_frameratedata".
					string databaseName = globalvariables.g_CurProject + "_" + globalvariables.g_RunFormat + "data";
					//There must be a version master index, this needs to record the versions which are hosted within the server
					//Get meta data of database
					IEnumerable<string> databases = getDatabaseIndices(es);
					//Check it exists
					bool versionFound = false;
					List<string> formatIndexes = new List<string>();
					foreach (string database in databases)
					{
						// This match ignores case.
						if (database.ToLower().Equals(databaseName.ToLower()))
						{
							formatIndexes.Add(database);
						}
						else if (database.StartsWith(globalvariables.g_RunFormat, StringComparison.OrdinalIgnoreCase) && database.EndsWith("versionmaster", StringComparison.OrdinalIgnoreCase))
						{
							versionFound = true;
						}
					}

					if (!versionFound)
					{
						Console.WriteLine("Version master doesnt exist. Creating...");
						//This means we'll need to map first
						globalvariables.g_databaseIndex = globalvariables.g_RunFormat + "versionmaster";
						// g_databaseIndex is overwritten again below, so this must run before the
						// data index is chosen.
						mapVersionDatabase(es, true);
					}
					
						Console.WriteLine("Mapping database to index {0}", globalvariables.g_CurProject + "_" + globalvariables.g_RunFormat + "data");
						//Then do the actuall mapping for the requested.
						globalvariables.g_databaseIndex = globalvariables.g_CurProject + "_" + globalvariables.g_RunFormat + "data";
						if (!formatIndexes.Contains(globalvariables.g_databaseIndex)) {
							// The data index is mapped only when it is not already on the server,
							// so a rerun does not try to recreate it.
							mapDatabase(es, true);
							//If its a framerate database, then we need to map to corresponding budget database
							
							
							if (globalvariables.g_databaseIndex == globalvariables.g_CurProject + "_frameratedata")
							{
								Console.WriteLine("Mapping corresponding Budget Database");
								globalvariables.g_databaseIndex = globalvariables.g_CurProject + "_budgetdata";
								mapBudgetDatabase(es, true);
							}
						}
						Console.WriteLine("Mapping Finished");
						
					return;
				}
				else
				{
					Console.WriteLine("Could not detect version number. Please supply using command line -version 858.0.1");
					return;
				}


			}
			//Used within UI mode
			Console.SetWindowSize(Console.LargestWindowWidth / 2, 30);

			GetCredentials();

			uiLoop();
		}

		//Get the credentials
		static void GetCredentials()
		{
			Console.WriteLine("Enter Username:");
			string username = Console.ReadLine();
			Console.WriteLine("Enter Password:");
			string pass = Console.ReadLine();

			// Only the encoded form is kept, and it is used for later requests in UI mode.
			globalvariables.g_credentials = GetEncodedCredentials(username, pass);
		}

		//Main UI Loop
		static void uiLoop()
		{
			ElasticSearch es = new ElasticSearch();

			while (true)
			{
				Console.Clear();
				#region Database Meta 
				//Retrieve meta data of databases saved on server
				List<KeyValuePair<string, List<string>>> databaseMeta = getDatabaseMeta(es);
				List<string> databases = new List<string>();
				Console.WriteLine("|\tIndex \t|\t Types");
				Console.WriteLine("===========================================================");
				foreach (KeyValuePair<string, List<string>> entry in databaseMeta)
				{
					databases.Add(entry.Key);
					Console.Write("|\t" + entry.Key + "\t|");
					//Types for this index
					foreach (string type in entry.Value)
					{
						Console.Write("\t" + type);
					}
					Console.Write("\r\n");
					Console.WriteLine("-----------------------------------------------------------");
				}
				#endregion

				#region Main UI
				Console.WriteLine("");
				Console.WriteLine("NOTE: THIS TOOL IS FOR USE WITH THE MAP FRAMERATE TEST ONLY");
				Console.WriteLine("Please enter option");
				Console.WriteLine("===================");
				Console.WriteLine("\tquery \t\t[perform a query using _query.txt file for query - query (index) ]");
				Console.WriteLine("\tmap \t\t[map an index - map (index) NOTE only map index currently functioning]");
				Console.WriteLine("\tdelete \t\t[delete an index - delete (index)]");
				Console.WriteLine("\tpopulate \t[populate an index - populate (index) (type) NOTE only maps framerate and MJT");
				Console.WriteLine("\tversion \t[retrieve the version state of elasticsearch]");
				Console.WriteLine("\tqdelete \t[Query Delete using _queryDelete.txt file for query - qdelete (index) (type) ");
				Console.WriteLine("\texit");
				Console.WriteLine("===================");
				#endregion

				string commandLine = Console.ReadLine();
				string[] commands = commandLine.Split(' ');

				//Check for query
				if (commandLine.ToLower().StartsWith("query"))
				{
					//Do nothing if no indexes
					if (databases.Count > 0)
					{
						// A query takes an index and an optional type. If no type is given,
						// g_databaseType keeps whatever value a previous command set.
						if (commands.Length < 2 || commands.Length > 3)
						{
							// commands[0] always exists, because Split returns at least one
							// element.
							Console.WriteLine("You did not enter which index you wish to {0}", commands[0]);
						}
						else
						{
							//Sanity check user input is correct! We need to also grab type if given
							if (databases.Contains(commands[1]))
							{
								globalvariables.g_databaseIndex = commands[1];
								if (commands.Length == 3)
								{
									globalvariables.g_databaseType = commands[2];
								}


								queryDatabase(es);
							}
							else
							{
								Console.WriteLine("Could not find a index called {0} please note indexes are case sensitive", commands[1]);
							}
						}
					}
					else
					{
						//Hard code it to map then
						globalvariables.g_databaseIndex = "map";
						queryDatabase(es);
					}

				}
				else if (commandLine.ToLower().StartsWith("mapversiondatabase"))
				{
					if (commands.Length != 2)
					{
						Console.WriteLine("You did not enter which index and type you wish to {0}", commands[0]);
					}
					else
					{
						globalvariables.g_databaseIndex = commands[1];
						mapVersionDatabase(es, false);
					}
				}
				else if (commandLine.ToLower().StartsWith("map"))
				{
					if (commands.Length != 2)
					{
						Console.WriteLine("You did not enter which index you wish to {0}", commands[0]);
					}
					else
					{
						globalvariables.g_databaseIndex = commands[1];
						mapDatabase(es, false);

					}
				}
				else if (commandLine.ToLower().StartsWith("budgetmap"))
				{
					if (commands.Length != 2)
					{
						Console.WriteLine("You did not enter which index you wish to {0}", commands[0]);
					}
					else
					{
						globalvariables.g_databaseIndex = commands[1];
						mapBudgetDatabase(es, false);

					}
				}
				else if (commandLine.ToLower().StartsWith("delete"))
				{
					if (commands.Length != 2)
					{
						Console.WriteLine("You did not enter which index/type you wish to {0}", commands[0]);
					}
					else
					{
						Console.WriteLine("Are you sure you wish to delete the index {0} y/n?", commands[1]);
						string value = Console.ReadLine();
						// Deletion goes ahead only on an exact lower-case "y".
						if (value == "y")
						{
							globalvariables.g_databaseIndex = commands[1];
							deleteDatabase(es);
						}
					}
				}
				else if (commandLine.ToLower().StartsWith("populate"))
				{
					if (commands.Length != 3)
					{
						Console.WriteLine("You did not enter which index and type you wish to {0}", commands[0]);
					}
					else
					{
						// The type names are case sensitive and must be exactly "framerate" or
						// "MJT".
						if (commands[2] == "framerate")
						{
							globalvariables.g_databaseIndex = commands[1];
							globalvariables.g_databaseType = commands[2];
							populateDatabase(es);
						}
						else if (commands[2] == "MJT")
						{
							globalvariables.g_databaseIndex = commands[1];
							globalvariables.g_databaseType = commands[2];
							populateMJTDatabase(es);
						}
						else
						{
							Console.WriteLine("Could not find a type called {0} please note types are case sensitive", commands[2]);
						}
					}
				}
				else if (commandLine.ToLower().StartsWith("version"))
				{
					versionDatabase(es);
				}
				else if (commandLine.ToLower().StartsWith("count"))
				{
					if (commands.Length != 3)
					{
						Console.WriteLine("You did not enter which index and type you wish to {0}", commands[0]);
					}
					else
					{
						//Sanity check user input is correct!
						if (databases.Contains(commands[1]))
						{
							globalvariables.g_databaseIndex = commands[1];
							globalvariables.g_databaseType = commands[2];
							countDatabase(es);
						}
						else
						{
							Console.WriteLine("Could not find a type called {0} please note types are case sensitive", commands[1]);
						}
					}
				}
				else if (commandLine.ToLower().StartsWith("qdelete"))
				{
					if (commands.Length != 3)
					{
						Console.WriteLine("You did not enter which index and type you wish to {0}", commands[0]);
					}
					else
					{
						//Sanity check user input is correct!
						if (databases.Contains(commands[1]))
						{
							globalvariables.g_databaseIndex = commands[1];
							globalvariables.g_databaseType = commands[2];
							queryDeleteDatabase(es);
						}
						else
						{
							Console.WriteLine("Could not find a type called {0} please note types are case sensitive", commands[1]);
						}
					}
				}
				else if (commandLine.ToLower().StartsWith("reindex"))
				{
					if (commands.Length != 3)
					{
						Console.WriteLine("You did not enter which index and type you wish to {0}", commands[0]);
					}
					else
					{
						globalvariables.g_databaseIndex = commands[1];
						globalvariables.g_databaseType = commands[2];
						reindexViaSearch(es);
					}
				}
				else if (commandLine.ToLower().StartsWith("iddelete"))
				{
					if (commands.Length != 4)
					{
						Console.WriteLine("You did not enter which index, type and id you wish to {0}", commands[0]);
					}
					else
					{
						globalvariables.g_databaseIndex = commands[1];
						globalvariables.g_databaseType = commands[2];
						es.deleteEntry(commands[3]);
					}
				}



				// This is a separate if, not part of the chain above. "exit" returns before the
				// pause prompt, and any unmatched input just redraws the screen after the pause.
				if (commandLine.ToLower().StartsWith("test"))
				{
					testDatabase(es);
				}
				else if (commandLine.ToLower().StartsWith("exit"))
				{
					return;
				}

				Console.WriteLine("Press Enter To Continue");
				Console.ReadLine();
			}
		}

		#region UI Methods

		static void deleteDatabase(ElasticSearch es)
		{
			Console.WriteLine(es.deletePage(globalvariables.g_serverHost + globalvariables.g_databaseIndex));
		}

		static void deleteDatabase(ElasticSearch es, string toDelete)
		{
			Console.WriteLine(es.deletePage(globalvariables.g_serverHost + toDelete));
		}

		//Map the database!
		static void mapDatabase(ElasticSearch es, bool isCmd)
		{
			string choice = "";
			string value = "";

			// Command-line mode always creates a new mapping and skips both prompts.
			if (isCmd)
			{
				choice = "n";
			}
			else
			{
				Console.WriteLine("Are you creating [n]ew mapping or [u]pdating an existing mapping? n/u?");
				choice = Console.ReadLine();
			}

			if (choice.ToLower().StartsWith("n"))
			{
				newMapping mapping = new newMapping();
				mapping.populateMapping();
				value = JSONConverter.ToJson(mapping);
			}
			else if (choice.ToLower().StartsWith("u"))
			{
				updateMapping mapping = new updateMapping();
				mapping.populateMapping();
				value = JSONConverter.ToJson(mapping);
			}
			else
			{
				Console.WriteLine("Did not enter valid choice for mapping option.");
				return;
			}

			//Write out the mapping to view
			string mapPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "_mappingResults.txt");
			using (StreamWriter outFile = new StreamWriter(mapPath))
			{
				outFile.Write(JsonHelper.ConvertRawToReadable(value));
			}

			//Done for visual confirmation
			string confirmChoice = "";
			// Command-line mode confirms automatically.
			if (isCmd)
			{
				confirmChoice = "y";
			}
			else
			{
				Console.WriteLine("Mapping written to {0} is the mapping correct?", mapPath);
				confirmChoice = Console.ReadLine();
			}

			if (confirmChoice.ToLower().StartsWith("y"))
			{
				if (choice.ToLower().StartsWith("n"))
				{
					//User has affirmed
					if (value != "" || !string.IsNullOrWhiteSpace(value))
					{
						Console.WriteLine(es.putPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex, value));
					}
				}
				else if (choice.ToLower().StartsWith("u"))
				{
					if (value != "" || !string.IsNullOrWhiteSpace(value))
					{
						// Changing the settings of an existing index needs it closed first, so the
						// order is close, put settings, then reopen. If the put fails, the open
						// still runs, so the index is not left closed.
						Console.WriteLine(es.postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/_close"));
						Console.WriteLine(es.putPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/_settings", value));
						Console.WriteLine(es.postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/_open"));
					}
				}
			}

		}

		static void mapBudgetDatabase(ElasticSearch es, bool isCmd)
		{
			string value = "";
			budgetMapping mapping = new budgetMapping();
			mapping.populateMapping();
			value = JSONConverter.ToJson(mapping);
			//Write out the mapping to view
			string mapPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "_mappingResults.txt");
			using (StreamWriter outFile = new StreamWriter(mapPath))
			{
				outFile.Write(JsonHelper.ConvertRawToReadable(value));
			}

			//Done for visual confirmation
			string confirmChoice = "";
			if (isCmd)
			{
				confirmChoice = "y";
			}
			else
			{
				Console.WriteLine("Mapping written to {0} is the mapping correct?", mapPath);
				confirmChoice = Console.ReadLine();
			}

			if (confirmChoice.ToLower().StartsWith("y"))
			{
				//User has affirmed
				if (value != "" || !string.IsNullOrWhiteSpace(value))
				{
					Console.WriteLine(es.putPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex, value));
				}
				
			}
		}

		static void mapVersionDatabase(ElasticSearch es, bool isCmd)
		{
			string value = "";
			versionMapping mapping = new versionMapping();
			mapping.populateMapping();
			value = JSONConverter.ToJson(mapping);
			//Write out the mapping to view
			string mapPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "_mappingResults.txt");
			using (StreamWriter outFile = new StreamWriter(mapPath))
			{
				outFile.Write(JsonHelper.ConvertRawToReadable(value));
			}

			//Done for visual confirmation
			string confirmChoice = "";
			if (isCmd)
			{
				confirmChoice = "y";
			}
			else
			{
				Console.WriteLine("Mapping written to {0} is the mapping correct?", mapPath);
				confirmChoice = Console.ReadLine();
			}

			if (confirmChoice.ToLower().StartsWith("y"))
			{
				//User has affirmed
				if (value != "" || !string.IsNullOrWhiteSpace(value))
				{
					Console.WriteLine(es.putPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex, value));
				}

			}
		}


		//Populate the database!
		static void populateDatabase(ElasticSearch es)
		{
			// One round-trip ISO 8601 UTC timestamp is shared by every document uploaded in this
			// run, so a run can be picked out as a group.
			string timestamp = DateTime.UtcNow.ToString("o");
			// Only folders whose names start with "v" are treated as versions.
			foreach (string dir in Directory.GetDirectories(@"\\fileserver.example\network\transfer\studio\Resilio\gta5\MapFramerateTests\data\"))
			{

				//Dir hold all versions from that branch, each dir within should be a version
				DirectoryInfo versionDir = new DirectoryInfo(dir);
				if (versionDir.Name.StartsWith("v"))
				{
					//Each dir is a version, we need to then do for each platform. Load all junctions the MJT needs to then match them up
					List<junction> developmentJuncData = new List<junction>();

					Console.WriteLine("Loading... MasterJunction data");
					string[] platforms = new string[2];
					platforms[0] = "PS4";
					platforms[1] = "XB1";

					foreach (string platform in platforms)
					{
						// A platform folder without junction.json is skipped entirely, including
						// its results.
						if (File.Exists(Path.Combine(dir, platform + "\\junction.json")))
						{
							//Read the masterJunction and then grab the results files
							using (StreamReader file = new StreamReader(Path.Combine(dir, platform + "\\junction.json")))
							{
								developmentJuncData = JSONConverter.FromJsonToMastJunction(file.ReadToEnd());
							}

							//Grab the results
							foreach (string resultFile in Directory.GetFiles(Path.Combine(dir, platform + "\\Junc_Results")))
							{
								FileInfo results = new FileInfo(resultFile);
								if (results.Name.EndsWith("json"))
								{
									Console.WriteLine("Loading... {0}", resultFile);
									//First initialise the object we are putting in
									FramerateData input = new FramerateData();

									//Read the file
									List<junctionDataVariables> framerateResults = new List<junctionDataVariables>();

									//Populate values
									input.name = Path.GetFileNameWithoutExtension(resultFile);
									// The version is taken from the first junction entry and
									// applied to every document from this folder.
									input.version = developmentJuncData[0].buildNum; //Same version for all
									input.timestamp = timestamp;

									//Sanity Check!
									foreach (junction potential in developmentJuncData)
									{
										// If no junction has this name, the coordinates and
										// timings keep their default values. If several match, the
										// last one wins.
										if (potential.name == input.name)
										{
											input.x = float.Parse(potential.x, CultureInfo.InvariantCulture);
											input.y = float.Parse(potential.y, CultureInfo.InvariantCulture);
											input.z = float.Parse(potential.z, CultureInfo.InvariantCulture);
											input.maxFrameTime = float.Parse(potential.maxFramerate, CultureInfo.InvariantCulture);
											input.minFrameTime = float.Parse(potential.minFramerate, CultureInfo.InvariantCulture);
											input.avgFrameTime = float.Parse(potential.avgFramerate, CultureInfo.InvariantCulture);
											input.cpuTimingAvg = float.Parse(potential.cpuTimingAvg, CultureInfo.InvariantCulture);
											input.gpuTimingAvg = float.Parse(potential.gpuTimingAvg, CultureInfo.InvariantCulture);
											input.renderTimingAvg = float.Parse(potential.renderTimingAvg, CultureInfo.InvariantCulture);
											// std is optional in the junction data, and it is
											// parsed only when present.
											if (potential.std != null)
											{
												input.std = float.Parse(potential.std, CultureInfo.InvariantCulture);
											}
										}
									}

									// The result file is read after the junction lookup. Its
									// entries go into the origin lists, not the top-level fields.
									using (StreamReader file = new StreamReader(resultFile))
									{
										framerateResults = JSONConverter.FromJsonTopropDef(file.ReadToEnd());
									}
									//Split arrays by origin of data
									foreach (junctionDataVariables junc in framerateResults)
									{
										// Only these four origins are kept. Entries with any other
										// origin are dropped from the upload.
										switch (junc.origin)
										{
											case "cpu":
												input.cpuVariables.Add(junc);
												break;
											case "gpu":
												input.gpuVariables.Add(junc);
												break;
											case "render":
												input.renderVariables.Add(junc);
												break;
											case "rocky":
												input.rockyVariables.Add(junc);
												break;
										}
									}
									// The platform is stored in lower case, for example "ps4" and
									// "xb1".
									input.platform = platform.ToLower();
									if (globalvariables.isDebug)
									{
										//Write the data out to look
										using (StreamWriter outfile = new StreamWriter("X:\\testtemp\\" + input.name + ".txt"))
										{
											outfile.Write(JSONConverter.ToJson(input));
										}
									}

									//File is ready to input into database. POST Request
									string webResult = es.postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/" + globalvariables.g_databaseType, JSONConverter.ToJson(input));
									// An empty reply ends the loop over this platform's result
									// files only. The next platform and the next version folder
									// are still processed.
									if (webResult != "")
									{
										Console.WriteLine(webResult);
									}
									else
									{
										//No Reply, stop
										break;
									}
								}
								

							}


						}
					}




				}
			}

		}

		//Populate the database!
		static void populateMJTDatabase(ElasticSearch es)
		{
			string timestamp = DateTime.UtcNow.ToString("o");
			// Same layout as the framerate data, but the junction file is junction.csv.json and
			// the results are text files under Junc_costs.
			foreach (string dir in Directory.GetDirectories(@"\\fileserver.example\network\transfer\studio\Resilio\gta5\MapFramerateTests\MJTDATA\"))
			{
				//Dir hold all versions from that branch, each dir within should be a version
				DirectoryInfo versionDir = new DirectoryInfo(dir);
				if (versionDir.Name.StartsWith("v"))
				{
					//Each dir is a version, we need to then do for each platform. Load all junctions the MJT needs to then match them up
					List<MJTJunction> developmentJuncData = new List<MJTJunction>();

					Console.WriteLine("Loading... MasterJunction data");
					string[] platforms = new string[2];
					platforms[0] = "PS4";
					platforms[1] = "XB1";

					foreach (string platform in platforms)
					{
						if (File.Exists(Path.Combine(dir, platform + "\\junction.csv.json")))
						{
							//Read the masterJunction and then grab the results files
							using (StreamReader file = new StreamReader(Path.Combine(dir, platform + "\\junction.csv.json")))
							{
								developmentJuncData = JSONConverter.FromJsonToMJTJunc(file.ReadToEnd());
							}

							//Grab the results
							foreach (string resultFile in Directory.GetFiles(Path.Combine(dir, platform + "\\Junc_costs")))
							{
								FileInfo results = new FileInfo(resultFile);
								if (results.Name.EndsWith("txt"))
								{
									Console.WriteLine("Loading... {0}", resultFile);
									//First initialise the object we are putting in
									MJTData input = new MJTData();

									//Read the file
									List<assetDataVariables> assetResults = new List<assetDataVariables>();

									//Populate values
									input.name = Path.GetFileNameWithoutExtension(resultFile);
									// Every "v" in the folder name is removed, not just the
									// leading one. For example, "v858.0.1" becomes "858.0.1".
									input.version = new DirectoryInfo(dir).Name.Replace("v",""); //Same version for all
									input.timestamp = timestamp;

									//Sanity Check!
									foreach (MJTJunction potential in developmentJuncData)
									{
										if (potential.name == input.name)
										{
											input.x = float.Parse(potential.x, CultureInfo.InvariantCulture);
											input.y = float.Parse(potential.y, CultureInfo.InvariantCulture);
											input.z = float.Parse(potential.z, CultureInfo.InvariantCulture);
											input.vram_over = float.Parse(potential.vram_over, CultureInfo.InvariantCulture);
											input.main_over = float.Parse(potential.main_over, CultureInfo.InvariantCulture);
											input.vram_avail = float.Parse(potential.vram_avail, CultureInfo.InvariantCulture);
											input.main_avail = float.Parse(potential.main_avail, CultureInfo.InvariantCulture);
											input.vram_scene = float.Parse(potential.vram_scene, CultureInfo.InvariantCulture);
											input.main_scene = float.Parse(potential.main_scene, CultureInfo.InvariantCulture);
											input.vram_used = float.Parse(potential.vram_used, CultureInfo.InvariantCulture);
											input.main_used = float.Parse(potential.main_used, CultureInfo.InvariantCulture);
											input.obj_density = float.Parse(potential.obj_density, CultureInfo.InvariantCulture);
										}
									}

									using (StreamReader file = new StreamReader(resultFile))
									{
										//CSV file, split into lines and then by comma
										foreach (string line in file.ReadToEnd().Split('\n'))
										{
											string[] values = line.Split(',');
											// Rows with fewer than three values are reported. Rows
											// with more than four are skipped without a message.
											if (values.Length < 3)
											{
												//DATA is corrupted
												Console.WriteLine("Error in file {0}", resultFile);
											}
											else if (values.Length == 4)
											{
												//Its normal data
												assetDataVariables narrowassets = new assetDataVariables();
												narrowassets.name = values[0];
												narrowassets.sizeV = float.Parse(values[1], CultureInfo.InvariantCulture);
												narrowassets.sizeM = float.Parse(values[2], CultureInfo.InvariantCulture);
												narrowassets.rpfName = values[3];

												assetResults.Add(narrowassets);
											}
											else if (values.Length == 3)
											{
												//No rpf name given
												assetDataVariables narrowassets = new assetDataVariables();
												narrowassets.name = values[0];
												narrowassets.sizeV = float.Parse(values[1], CultureInfo.InvariantCulture);
												narrowassets.sizeM = float.Parse(values[2], CultureInfo.InvariantCulture);
												narrowassets.rpfName = "";

												assetResults.Add(narrowassets);
											}
										}

									}
									input.platform = platform.ToLower();
									input.assetVariables = assetResults;

									if (globalvariables.isDebug)
									{
										//Write the data out to look
										using (StreamWriter outfile = new StreamWriter("X:\\testtemp\\" + input.name + ".txt"))
										{
											outfile.Write(JSONConverter.ToJson(input));
										}
									}

									//File is ready to input into database. POST Request
									// Same stop rule as the framerate upload: an empty reply ends
									// this platform's file loop.
									string webResult = es.postPage(globalvariables.g_serverHost + globalvariables.g_databaseIndex + "/" + globalvariables.g_databaseType, JSONConverter.ToJson(input));
									if (webResult != "")
									{
										Console.WriteLine(webResult);
									}
									else
									{
										//No Reply, stop
										break;
									}
								}


							}


						}
					}




				}
			}

		}

		static void versionDatabase(ElasticSearch es)
		{
			Console.WriteLine(es.getPage(globalvariables.g_serverHost + "_cat/indices?v"));
		}

		static void testDatabase(ElasticSearch es)
		{

			//This is so I can test new API strings ect
			using (StreamWriter outfile = new StreamWriter("X:\\testtemp\\_test.txt"))
			{
				outfile.Write(es.getPage(globalvariables.g_serverHost + "map/framerate/AVZpuaU-d6pdR6Ex20HW?pretty"));
			}
		}
		#endregion

		#region HelperMethods

		//Returns a list of key/pairs, these are key = index and values = types.
		static List<KeyValuePair<string, List<string>>> getDatabaseMeta(ElasticSearch es)
		{
			//This command will produce a list of all indexes in elastic search which exist
			List<string> indexes = es.getPage(globalvariables.g_serverHost + "_cat/indices?h=index").Split('\n').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();


			//Now we need to check each of these indexes, for each index, we retrieve _type field of all in the index, then we'll return this as a string with each index
			List<KeyValuePair<string, List<string>>> databaseMeta = new List<KeyValuePair<string, List<string>>>();
			// The list built above is never null. The check only guards against later changes.
			if (indexes != null)
			{
				foreach (string index in indexes)
				{
					string meta = es.getPage(globalvariables.g_serverHost + index + "/_mapping/field/_type");
					//Regex for types
					List<string> types = new List<string>();
					foreach (string mapping in meta.Split(','))
					{
						// The mapping reply is split on commas, and each piece is tested for
						// "name":{"_type. The captured word is the type name.
						Match m = Regex.Match(mapping, @"\""(\w*)\"":{\""_type");
						if (m.Success)
						{
							types.Add(m.Groups[1].Value);
						}
					}

					databaseMeta.Add(new KeyValuePair<string, List<string>>(index, types));

				}
			}

			return databaseMeta;
		}

		//Returns the names of all indexes on the server.
		static IEnumerable<string> getDatabaseIndices(ElasticSearch es)
		{
			//This command will produce a list of all indexes in elastic search which exist
			return es.getPage(globalvariables.g_serverHost + "_cat/indices?h=index").Split('\n').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
		}


		//Query for doing queries given on the settings and queries found in _query.txt
		static void queryDatabase(ElasticSearch es)
		{
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filePath = Path.Combine(dir, "_query.txt");
			string query = "";
			//Read the query
			if (File.Exists(filePath))
			{
				using (StreamReader file = new StreamReader(filePath))
				{
					query = file.ReadToEnd();
				}

				//Then perform the query, done via POST method
				string result = Path.Combine(dir, "_queryResults.txt");
				using (StreamWriter outfile = new StreamWriter(result))
				{
					outfile.Write(es.queryDatabase(query));
					Console.WriteLine("Query Results written to {0}", result);
				}
			}
			else
			{
				Console.WriteLine("Cannot find query text file {0}", filePath);
			}
		}

		//Uses the simple _count method to tell us how many results would be returned given the query strin
		static void countDatabase(ElasticSearch es)
		{
			// The count query is read from a fixed file, not from the executable folder like the
			// other query files.
			string query = "";

			//Read the file for our query
			using (StreamReader file = new StreamReader("X:\\testtemp\\_querytext.txt"))
			{
				query = file.ReadToEnd();
			}

			Console.WriteLine(es.countDatabase(query));
		}

		//This will allow you to bulk delete entries, this should be used with extreme caution as this will just delete anything it picks up that matches your query.
		static void queryDeleteDatabase(ElasticSearch es)
		{
			string query = "";
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filePath = Path.Combine(dir, "_deletequery.txt");
			//Read the query
			if (File.Exists(filePath))
			{
				using (StreamReader file = new StreamReader(filePath))
				{
					query = file.ReadToEnd();
				}

				//Before we delete we do an actuall search
				Match hitsMatch = Regex.Match(es.queryDatabase(query).Replace('\n', ' '), @"""hits"" : (\[.*\])");
				if (hitsMatch.Success)
				{
					//Convert the values of hits to list
					List<queryResult> hits = JSONConverter.FromJsonToQueryResultList(hitsMatch.Groups[1].Value);
					// Nothing is written or asked when the search matches no documents.
					if (hits.Count >= 1)
					{
						//Write the hits out into temp file, so we can visualise (this can be quite large so be wary.)
						string writehits = Path.Combine(dir, "_deletequeryResults.txt");
						using (StreamWriter outfile = new StreamWriter(writehits))
						{
							outfile.Write(hitsMatch.Groups[1].Value);
							Console.WriteLine("Query Results written to {0}", writehits);
						}


						Console.WriteLine("There are {0} hits from the search are you sure you wish to delete them (Please check Query Results file if unsure):", hits.Count);
						string value = Console.ReadLine();
						if (value.ToLower().StartsWith("y"))
						{
							//Delete all 
							foreach (queryResult result in hits)
							{
								Console.WriteLine(result._id);
								// Each hit is deleted by id against the index and type set by the
								// command before this call.
								Console.WriteLine(es.deleteEntry(result._id));
							}
						}


					}
				}

			}
			else
			{
				Console.WriteLine("Cannot find query text file {0}", filePath);
			}
		}

		//This will allow you to reindex via search
		//NOTE this can be quite a complex query and may cause some issues as the approach backfires compared to if it was traditional mapping.
		// An example of the issues you may encounter is Data types cannot be copied/converted when reindexing, meaning I cannot reindex strings into Floats
		// The easiest approach for this method should be arrays into non array types. This will easy deal with any unwanted data within the bad mapping
		// But remember this is a complex problem and you should try to avoid this method if possible.
		static void reindexViaSearch(ElasticSearch es)
		{
			string query = "";
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string filePath = Path.Combine(dir, "_reindexquery.txt");
			//Read the query
			if (File.Exists(filePath))
			{
				using (StreamReader file = new StreamReader(filePath))
				{
					query = file.ReadToEnd();
				}

				//Before we reindex we do an actuall search
				// _reindexquery.txt holds the query body without its outer braces. It is wrapped
				// here to make a search request, and the same unwrapped text is put into the
				// template's [QUERY] slot below.
				string searchQuery = "{" + query + "}";
				Match hitsMatch = Regex.Match(es.queryDatabase(searchQuery).Replace('\n', ' '), @"""hits"" : (\[.*\])");
				if (hitsMatch.Success)
				{
					if (globalvariables.isDebug)
					{
						Console.WriteLine("[DEBUG] Size of query results {0}", hitsMatch.Groups[1].Value.Length);
					}
					//Convert the values of hits to list
					List<queryResult> hits = JSONConverter.FromJsonToQueryResultList(hitsMatch.Groups[1].Value);
					// The template and the prompts are reached only when the search returns at
					// least one hit.
					if (hits.Count >= 1)
					{
						//Write the hits out into temp file, so we can visualise (this can be quite large so be wary.)
						string writehits = Path.Combine(dir, "_reindexqueryResults.txt");
						using (StreamWriter outfile = new StreamWriter(writehits))
						{
							outfile.Write(hitsMatch.Groups[1].Value);
							Console.WriteLine("Query Results written to {0}", writehits);
						}


						Console.WriteLine("There are {0} hits from the search are you sure you wish to delete them (Please check Query Results file if unsure):", hits.Count);
						string value = Console.ReadLine();
						if (value.ToLower().StartsWith("y"))
						{
							string templatePath = @"x:\americas\src\dev\tools\MapElasticSearchTools\ElasticSearchPopulator\templates\reindexTEMPLATE.txt";
							//We need to do somewhere to then reindex to, use existing mapping
							string newquery = "";

							//Get the template
							if (File.Exists(templatePath))
							{
								using (StreamReader file = new StreamReader(templatePath))
								{
									newquery = file.ReadToEnd();
								}

								//Get destination
								Console.WriteLine("Enter map to reindex");
								string source = Console.ReadLine();

								Console.WriteLine("Enter destination map to reindex results to");
								string destination = Console.ReadLine();

								//Sanity Check
								Console.WriteLine("Are you sure you wish to reindex from {0} to {1} for {2} hits", source, destination, hits.Count);
								// The reindex is sent only after a second confirmation that names
								// source, destination and hit count.
								if (Console.ReadLine().ToLower().StartsWith("y"))
								{
									//Fix up the template
									newquery = newquery.Replace("[SOURCEINDEX]", "\"" + source + "\"");
									newquery = newquery.Replace("[QUERY]", query);
									newquery = newquery.Replace("[DESTINATIONINDEX]", "\"" + destination + "\"");
									Console.WriteLine(newquery);
									es.reindex(newquery);
								}
							}
							else
							{
								Console.WriteLine("Cannot find reindex template text file {0}", templatePath);
								return;
							}

						}
					}
				}

			}
			else
			{
				Console.WriteLine("Cannot find query text file {0}", filePath);
			}
		}

		#endregion

		/// <summary>
		/// Builds the value for HTTP Basic authentication as base64 of "user:pass" in UTF-8. For
		/// example, "a" and "b" give "a:b", which encodes to "YTpi".
		/// </summary>
		static String GetEncodedCredentials(string username, string password)
		{
			string mergedCredentials = string.Format("{0}:{1}", username, password);
			byte[] byteCredentials = UTF8Encoding.UTF8.GetBytes(mergedCredentials);
			return Convert.ToBase64String(byteCredentials);
		}



	}
}
