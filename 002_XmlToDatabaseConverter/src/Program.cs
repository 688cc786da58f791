#define REAL_CONVERSION

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace XmlToDatabaseConverter
{
    class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> restrictedTypes = new Dictionary<string, string>
            {
                { "framerate", globalvariables.g_CurProject + "_frameratedata" },
                { "maponly", "maponlydata" }
            };


            string bFile = "";

            #region Read Command Line Arguments
            if (args.Length == 0)
            {
                Console.Error.WriteLine("[ERROR] No args supplied");
                Environment.Exit(2);
            }

            if (args.Length > 0)
            {
                if (args.Contains("-version"))
                {
                    try
                    {
                        globalvariables.g_version = args[Array.IndexOf(args, "-version") + 1];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No version supplied but used version arg");
                        Environment.Exit(1);
                    }
				}

                if (args.Contains("-data"))
                {
                    try
                    {
						string foldername = args[Array.IndexOf(args, "-data") + 1].TrimEnd(new[] { '\\', '"' });
						if (Directory.Exists(foldername))
						{
							globalvariables.g_localDataLocation = foldername;

						}
						else
						{
							Console.Error.WriteLine("[ERROR]: Folder {0:s} does not exist", foldername);
							Environment.Exit(1);
						}
					}
					catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("Syntax for specifying data folder is \"-data folder name\"");
                    }
                }

                if (args.Contains("-budget"))
                {
                    try
                    {
                        bFile = args[Array.IndexOf(args, "-budget") + 1];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No budget supplied but used budget arg");
                        Environment.Exit(1);
                    }
                }

                // Non essential args
                if (args.Contains("-platform"))
                {
                    try
                    {
                        globalvariables.g_CurPlatform = args[Array.IndexOf(args, "-platform") + 1];

                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No platform supplied but used platform arg");
                        Environment.Exit(1);
                    }
                }

                if (args.Contains("-branch"))
                {

                    try
                    {
                        globalvariables.g_CurBranch = args[Array.IndexOf(args, "-branch") + 1].ToLower();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No branch supplied but used branch arg");
                        Environment.Exit(1);
                    }

                }
                else
                {
                    globalvariables.g_CurBranch = "dev";
                }
                if (args.Contains("-project"))
                {
                    try
                    {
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
                if (args.Contains("-mode"))
                {
                    try
                    {
                        globalvariables.g_graphicsMode = args[Array.IndexOf(args, "-mode") + 1].ToLower();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No graphics mode supplied but used mode arg");
                        Environment.Exit(1);
                    }
                }
                else
                {
                    globalvariables.g_graphicsMode = "Fidelity";
                }
                if (args.Contains("-format"))
                {
                    try
                    {
                        globalvariables.g_databaseType = globalvariables.g_CurProject + "_" + args[Array.IndexOf(args, "-format") + 1] + "data";
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Console.Error.WriteLine("[ERROR] No format supplied but used format arg");
                        Environment.Exit(1);
                    }
                }
            }
            #endregion


            #region XML Conversion
            ElasticSearchDatabase es = new ElasticSearchDatabase();
            var versionGenerator = new VersionGenerator();
			// Mandatory arguments check
            if (globalvariables.g_version == "")
            {
				Console.WriteLine("[ERROR] No version supplied");
                Environment.Exit(2);
			}

            if (bFile == "")
            {
                Console.WriteLine("[ERROR] No budget supplied");
                Environment.Exit(2);
            }

			//Do the budget thing
			if (globalvariables.g_databaseType == globalvariables.g_CurProject + "_frameratedata")
            {
                Console.WriteLine(XmlParser.getBudgets(es, bFile));
            }

            int currentElement = 0;
            int totalFileCount = Directory.GetFiles(globalvariables.g_localDataLocation, "*.xml").Length;

#if REAL_CONVERSION

            string buildFolder = "";
            if (globalvariables.g_version != "")
            {
                buildFolder = "v" + globalvariables.g_version;
            }
            globalvariables.g_databaseIndex = globalvariables.g_databaseType;


			// Read existing files
			List<string> existingPostFiles = GetExistingUploadData(es, globalvariables.g_version, globalvariables.g_graphicsMode);

			foreach (string filename in Directory.GetFiles(globalvariables.g_localDataLocation, "*.xml"))
            {
                try
                {
					// Explicit check of our expected platform
					if (!existingPostFiles.Any() && String.IsNullOrWhiteSpace(globalvariables.g_CurPlatform))
					{
						XmlParser.SetPlatform(filename);
						existingPostFiles = GetExistingUploadData(es, globalvariables.g_version, globalvariables.g_graphicsMode);
					}

					currentElement++;
                    drawProgressBar(currentElement, totalFileCount);

					String shortFilename = Path.GetFileNameWithoutExtension(filename);
					if (existingPostFiles.Contains(shortFilename.ToLower()))
					{
						Console.WriteLine("\r\nData exists for {0} skipping", shortFilename.ToLower());
						continue;
					}

					if (filename.EndsWith(".xml"))
                    {
						if (!filename.ToLower().EndsWith("performancebudgets.xml") && !XmlParser.getGraphicsMode(filename).Equals(globalvariables.g_graphicsMode,
							StringComparison.CurrentCultureIgnoreCase))
						{
							Console.Error.WriteLine("[ERROR] Supplied graphics mode ({0}) does not match mode ({1}) found in {2}",
								globalvariables.g_graphicsMode, XmlParser.getGraphicsMode(filename), shortFilename.ToLower());
							Environment.Exit(1);
						}
                        XmlParser.parseXml(filename, bFile);
					}
					if (buildFolder == "")
					{
						buildFolder = XmlParser.getBuildFolder(filename);
                    }
                }
                catch (Exception E)
                {
                    Console.WriteLine("[ERROR] Error during conversion {0}", E.Message);
                }
            }
#endif
			try
			{
                Console.WriteLine("Beginning Version generation");
				versionGenerator.generateVersion(globalvariables.g_version, es,(globalvariables.g_CurPlatform.ToLower() == "ps4"),
                    (globalvariables.g_CurPlatform.ToLower() == "xboxone"), (globalvariables.g_CurPlatform.ToLower() == "x64"),
                    globalvariables.g_CurProject + "_" + (args.Contains("-format") ? args[Array.IndexOf(args, "-format") + 1] : "") + "versionmaster", globalvariables.g_CurPlatform);
                Console.WriteLine("Version generation complete");
			}
			catch (Exception e)
			{
				Console.WriteLine("Error during version generation: {0}", e.Message);
			}

			Console.WriteLine("Uploading Files");
			try
			{
				string curPlatform = @"\" + globalvariables.g_CurPlatform;
				string curGraphicsMode = @"\" + globalvariables.g_graphicsMode;
				string buildLocation = @"\\builds.example\network\Projects\Americas\MapFramerateTests\frameratedata\" + buildFolder + curPlatform.ToLower() + curGraphicsMode.ToLower() + @"\";
				foreach (var file in Directory.GetFiles(globalvariables.g_localDataLocation, "*.jpg"))
				{
					if (!Directory.Exists(buildLocation))
						Directory.CreateDirectory(buildLocation);
					if (globalvariables.g_databaseType == globalvariables.g_CurProject + "_frameratedata")
					{
						if (!Directory.Exists(buildLocation + "Images"))
							Directory.CreateDirectory(buildLocation + "Images");
						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.jpg");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Images\" + locationMatch.Groups[1].Value + ".jpg", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Images\" + Path.GetFileName(file), true);
						}
					}
					else
					{
						if (!Directory.Exists(buildLocation + "Images" + globalvariables.g_databaseType))
							Directory.CreateDirectory(buildLocation + "Images" + globalvariables.g_databaseType);
						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.jpg");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Images" + globalvariables.g_databaseType + @"\" + locationMatch.Groups[1].Value + ".jpg", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Images" + globalvariables.g_databaseType + @"\" + Path.GetFileName(file), true);
						}
					}
				}

				foreach (var file in Directory.GetFiles(globalvariables.g_localDataLocation, "*.prof"))
				{
					if (!Directory.Exists(buildLocation))
						Directory.CreateDirectory(buildLocation);
					if (globalvariables.g_databaseType == globalvariables.g_CurProject + "_frameratedata")
					{
						if (!Directory.Exists(buildLocation + "Prof"))
							Directory.CreateDirectory(buildLocation + "Prof");

						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.prof");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Prof\" + locationMatch.Groups[1].Value + @"(" + buildFolder + @").prof", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Prof\" + Path.GetFileNameWithoutExtension(file) + @"(" + buildFolder + @").prof", true);
						}
					}
					else
					{
						if (!Directory.Exists(buildLocation + "Prof" + globalvariables.g_databaseType))
							Directory.CreateDirectory(buildLocation + "Prof" + globalvariables.g_databaseType);

						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.prof");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Prof" + globalvariables.g_databaseType + @"\" + locationMatch.Groups[1].Value + @"(" + buildFolder + @").prof", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Prof" + globalvariables.g_databaseType + @"\" + Path.GetFileNameWithoutExtension(file) + @"(" + buildFolder + @").prof", true);
						}
					}
				}

				foreach (var file in Directory.GetFiles(globalvariables.g_localDataLocation, "*.rtt"))
				{
					if (!Directory.Exists(buildLocation))
						Directory.CreateDirectory(buildLocation);
					if (globalvariables.g_databaseType == globalvariables.g_CurProject + "_frameratedata")
					{
						if (!Directory.Exists(buildLocation + "Razor"))
							Directory.CreateDirectory(buildLocation + "Razor");

						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.rtt");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Razor\" + locationMatch.Groups[1].Value + @"(" + buildFolder + @").rtt", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Razor\" + Path.GetFileNameWithoutExtension(file) + @"(" + buildFolder + @").rtt", true);
						}
					}
					else
					{
						if (!Directory.Exists(buildLocation + "Razor" + globalvariables.g_databaseType))
							Directory.CreateDirectory(buildLocation + "Razor" + globalvariables.g_databaseType);

						Match locationMatch = Regex.Match(file, @".*" + globalvariables.g_CurPlatform.ToLower() + @"\\([A-Za-z].*)-.*\.rtt");
						if (locationMatch.Success)
						{
							File.Copy(file, buildLocation + @"Razor" + globalvariables.g_databaseType + @"\" + locationMatch.Groups[1].Value + @"(" + buildFolder + @").rtt", true);
						}
						else
						{
							File.Copy(file, buildLocation + @"Razor" + globalvariables.g_databaseType + @"\" + Path.GetFileNameWithoutExtension(file) + @"(" + buildFolder + @").rtt", true);
						}
					}
				}

				// Save a copy of the original xml files
				foreach (var file in Directory.GetFiles(globalvariables.g_localDataLocation, "*.xml"))
				{
                    if (!file.ToLower().EndsWith("performancebudgets.xml"))
                    {
                        if (!Directory.Exists(buildLocation))
                            Directory.CreateDirectory(buildLocation);

                        if (globalvariables.g_databaseType == globalvariables.g_CurProject + "_frameratedata")
                        {
                            if (!Directory.Exists(buildLocation + "XML"))
                                Directory.CreateDirectory(buildLocation + "XML");
                            File.Copy(file, buildLocation + @"XML\" + Path.GetFileName(file), true);
                        }
                        else
                        {
                            if (!Directory.Exists(buildLocation + "XML" + globalvariables.g_databaseType))
                                Directory.CreateDirectory(buildLocation + "XML" + globalvariables.g_databaseType);

                            File.Copy(file, buildLocation + @"XML" + globalvariables.g_databaseType + @"\" + Path.GetFileName(file), true);
                        }
                    }
				}
			}
			catch (System.IO.IOException copyError)
            {
                Console.WriteLine("ERROR: During copying Message: {0}", copyError.Message);

            }
            Console.WriteLine("File upload complete");
            #endregion

            return;
        }

		private static List<junction> generateMasterJunctions()
        {
            Console.WriteLine("Getting master junction list");
            string text = "";
            using (StreamReader sr = new StreamReader(globalvariables.g_serverDataLocation + "master_junctions.csv.json"))
            {
                text = sr.ReadToEnd();
            }
            return JSONConverter.FromJsonToMastJunction(text);
        }

        private static void drawProgressBar(int curElement, int maxCount)
        {
            int increments = 50;
            double percent = ((double)curElement / maxCount) * 100;
            double progressValue = (increments / 100.0) * percent;

            string progressBar = "|";
            progressBar = progressBar.PadRight((int)progressValue + 1, '=');
            progressBar = progressBar.PadRight(increments + 1, '-');
            progressBar += "|";

            Console.Write("\r{0:s}", progressBar);
        }
		/// <summary>
		/// Gets a list of the junction names existing in the relevent upload target, based on version number
		/// </summary>
		static List<string> GetExistingUploadData(ElasticSearchDatabase es, string version, String graphicsMode)
		{
			List<string> existingFileNames = new List<string> { };
			var query =
				"{\"_source\": [\"name\"]," +
				"\"size\":5000," +
				"\"query\":{" +
					"\"bool\":{" +
						"\"must\":[" +
							"{\"term\":{\"version\":\"" + version + "\"}}, " +
							"{\"term\":{\"platform\":\"" + globalvariables.g_CurPlatform + "\"}}, " +
							"{\"term\":{\"graphicsMode\":\"" + graphicsMode + "\"}} " +
						"]" +
					"}" +
				"}" +
				"}";

			var reply = es.queryDatabase(query);
			if (!String.IsNullOrWhiteSpace(reply))
			{
				existingFileNames = JSONConverter.GetJunctionsFromData(reply);
			}

			return existingFileNames;
		}
		}
}
