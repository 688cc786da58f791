/*
 * Drives the populator tool end to end against the server that a fresh Harness starts for each
 * test, since xUnit builds a new class instance per test and disposes it afterwards. Tests either
 * pass command-line flags to Run or go through Ui, which types a login, commands with their
 * answers, and exit on standard input. Data is seeded with direct requests or copied files.
 * Results are checked by asking the server, by reading files the tool writes in its working
 * folder, or by reading the server's request log.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 001_ElasticSearchPopulator, started from the command line and in its typed-command UI.
	/// </summary>
	public class PopulatorTests : IDisposable
	{
		/// <summary>
		/// Absolute folder that the populate tests copy their data into with Place; the harness
		/// deletes it on dispose, and the assembly's non-parallel setting keeps tests from
		/// colliding here.
		/// </summary>
		const string Share = "/fileserver.example/network/transfer/studio/Resilio/gta5/MapFramerateTests";
		readonly Harness es = new Harness("ElasticSearchPopulator");

		public void Dispose()
		{
			es.Dispose();
		}

		// Logs in, types the lines (a command's answers, then Enter at the pause) and exits.
		string Ui(params string[] lines)
		{
			// The first two lines answer the login prompts, and the trailing exit ends the UI loop
			// so Run's wait returns with exit code 0.
			return es.Run("", "bob\nsecret\n" + string.Join("\n", lines) + "\nexit\n");
		}

		string Seed(string index, string type, string document)
		{
			// Returns the id the server assigned, which IdDeleteDeletesOneDocument uses to remove
			// exactly that document.
			return (string)JObject.Parse(es.Send("POST", index + "/" + type, document))["_id"];
		}

		[Fact]
		public void CommandLineMapsTheVersionMasterTheDataAndTheBudgetIndexOnce()
		{
			string first = es.Run("-version 1.2 -format framerate -project GTA5");
			Assert.Contains("Mapping corresponding Budget Database", first);
			// Assert.Equal compares arrays in order, so the server's listing must come back in
			// this exact order.
			Assert.Equal(new[] { "framerateversionmaster", "gta5_budgetdata", "gta5_frameratedata" }, es.Indices());

			// A second run with the same flags must neither create nor fail on existing indices,
			// so neither the creation reply nor the exists error may appear.
			string again = es.Run("-version 1.2 -format framerate -project GTA5");
			Assert.DoesNotContain("acknowledged", again);
			Assert.DoesNotContain("already_exists", again);
		}

		[Fact]
		public void CommandLineStopsOnMissingValues()
		{
			Assert.Contains("Could not detect version number", es.Run("-format framerate"));
			Assert.Contains("Could not detect version number", es.Run("-version"));
			Assert.Contains("Could not detect format type", es.Run("-version 1.2 -format"));
			// Only a missing project ends with exit code 1; the other missing values print their
			// message and still exit with 0.
			Assert.Contains("No project supplied", es.Run("-version 1.2 -project", exitCode: 1));
			Assert.Empty(es.Indices());
		}

		[Fact]
		public void MapCommandsCreateUpdateOrLeaveIndices()
		{
			es.Send("PUT", "existing", "{}");
			// Each command is followed by its answers and then an empty line for the pause.
			// Answering "u" for an existing index updates it, the second "n" leaves "unconfirmed"
			// unmade, and the unknown answer "x" makes nothing.
			Ui("map created", "n", "y", "",
				"map existing", "u", "y", "",
				"mapversiondatabase versions", "y", "",
				"budgetmap budgets", "y", "",
				"map unconfirmed", "n", "n", "",
				"map unknown", "x", "");

			Assert.Equal(new[] { "budgets", "created", "existing", "versions" }, es.Indices());
			string log = es.StandInLog;
			// An update must close the index, change its settings, then reopen it. A missing
			// request gives -1, which fails the first check.
			int close = log.IndexOf("POST /existing/_close"), settings = log.IndexOf("PUT /existing/_settings"), open = log.IndexOf("POST /existing/_open");
			Assert.True(close >= 0 && close < settings && settings < open, log);
			Assert.Contains("open existing", es.Send("GET", "_cat/indices?h=status,index"));
		}

		[Fact]
		public void QueryWritesTheHitsBesideTheExe()
		{
			Seed("maps", "framerate", "{\"name\":\"vinewood\",\"platform\":\"ps4\"}");
			Seed("maps", "framerate", "{\"name\":\"downtown\",\"platform\":\"xb1\"}");
			// The tool reads its query from _query.txt in its working folder and writes the reply
			// to _queryResults.txt beside the exe.
			File.WriteAllText(Path.Combine(es.Work, "_query.txt"), "{\"query\":{\"term\":{\"platform\":\"PS4\"}}}");

			Ui("query maps framerate", "");

			JObject results = JObject.Parse(File.ReadAllText(Path.Combine(es.Work, "_queryResults.txt")));
			Assert.Equal("vinewood", (string)results["hits"]["hits"].Single()["_source"]["name"]);
			// UI mode sends the typed credentials with every request.
			Assert.Contains("POST /maps/framerate/_search?pretty user bob", es.StandInLog);
		}

		[Fact]
		public void DeleteRemovesAnIndexOnlyOnY()
		{
			es.Send("PUT", "gone", "{}");
			es.Send("PUT", "kept", "{}");
			Ui("delete gone", "y", "", "delete kept", "n", "");
			Assert.Equal(new[] { "kept" }, es.Indices());
		}

		[Fact]
		public void PopulateFrameratePostsOneDocumentAResultFile()
		{
			// Copies the v1.2 fixtures to the share path that populate reads from.
			es.Place(Path.Combine(Harness.Bin, "data", "populate", "data", "v1.2"), Share + "/data/v1.2");
			Ui("populate gta5_frameratedata framerate", "");

			JArray hits = es.Hits("gta5_frameratedata/framerate");
			Assert.Equal(new[] { "ps4", "xb1" }, hits.Select(h => (string)h["_source"]["platform"]).OrderBy(p => p));
			JToken ps4 = hits.Single(h => (string)h["_source"]["platform"] == "ps4")["_source"];
			Assert.Equal("Vinewood", (string)ps4["name"]);
			Assert.Equal("1.2", (string)ps4["version"]);
			Assert.Equal(16.6f, (float)ps4["avgFrameTime"]);
			Assert.Equal(0.5f, (float)ps4["std"]);
			Assert.Equal("Main", (string)ps4["cpuVariables"].Single()["name"]);
			Assert.Equal("Scene", (string)ps4["rockyVariables"].Single()["name"]);
			Assert.Empty(ps4["gpuVariables"]);
			// An entry of another origin is dropped; a junction without std keeps 0.
			Assert.DoesNotContain("Dropped", ps4.ToString());
			// The xb1 document comes from a junction without std, so its std must stay 0.
			Assert.Equal(0f, (float)hits.Single(h => (string)h["_source"]["platform"] == "xb1")["_source"]["std"]);
		}

		[Fact]
		public void PopulateMJTPostsOneDocumentACostFile()
		{
			es.Place(Path.Combine(Harness.Bin, "data", "populate", "MJTDATA", "v1.2"), Share + "/MJTDATA/v1.2");
			string output = Ui("populate mjt MJT", "");

			JToken doc = es.Hits("mjt/MJT").Single()["_source"];
			Assert.Equal("1.2", (string)doc["version"]);
			Assert.Equal("ps4", (string)doc["platform"]);
			Assert.Equal(0.25f, (float)doc["obj_density"]);
			JArray assets = (JArray)doc["assetVariables"];
			// The second asset has an empty rpfName, and the output still reports "Error in file",
			// so a bad file is reported while the others are still posted.
			Assert.Equal(new[] { "props.rpf", "" }, assets.Select(a => (string)a["rpfName"]));
			Assert.Equal(2.5f, (float)assets[0]["sizeM"]);
			Assert.Contains("Error in file", output);
		}

		[Fact]
		public void VersionPrintsTheIndexTable()
		{
			es.Send("PUT", "maps", "{}");
			string output = Ui("version", "");
			Assert.Contains("status index docs.count", output);
			// The spacing follows the server's column widths: "open", then "maps" padded to
			// "index", then the count.
			Assert.Contains("open   maps  0", output);
		}

		[Fact]
		public void CountPrintsHowManyDocumentsMatch()
		{
			Seed("maps", "framerate", "{\"platform\":\"ps4\"}");
			Seed("maps", "framerate", "{\"platform\":\"ps4\"}");
			Seed("maps", "framerate", "{\"platform\":\"xb1\"}");
			// The query file goes under a folder literally named "X:" in the working folder, where
			// the tool finds it when run from there.
			Directory.CreateDirectory(Path.Combine(es.Work, "X:", "testtemp"));
			File.WriteAllText(Path.Combine(es.Work, "X:", "testtemp", "_querytext.txt"), "{\"query\":{\"match\":{\"platform\":\"ps4\"}}}");

			Assert.Contains("{\"count\":2}", Ui("count maps framerate", ""));
		}

		[Fact]
		public void QueryDeleteDeletesTheHitsOnlyOnY()
		{
			Seed("maps", "framerate", "{\"name\":\"vinewood\",\"platform\":\"ps4\"}");
			Seed("maps", "framerate", "{\"name\":\"downtown\",\"platform\":\"xb1\"}");
			File.WriteAllText(Path.Combine(es.Work, "_deletequery.txt"), "{\"query\":{\"term\":{\"platform\":\"ps4\"}}}");

			// On "n" nothing is deleted, but the matching hits are still written to
			// _deletequeryResults.txt.
			Ui("qdelete maps framerate", "n", "");
			Assert.Equal(2, es.Hits("maps").Count);
			Assert.Contains("vinewood", File.ReadAllText(Path.Combine(es.Work, "_deletequeryResults.txt")));

			Ui("qdelete maps framerate", "y", "");
			Assert.Equal("downtown", (string)es.Hits("maps").Single()["_source"]["name"]);
		}

		[Fact]
		public void ReindexCopiesTheHitsToTheDestination()
		{
			Seed("maps", "framerate", "{\"name\":\"vinewood\",\"platform\":\"ps4\"}");
			Seed("maps", "framerate", "{\"name\":\"downtown\",\"platform\":\"xb1\"}");
			// This query is a fragment without outer braces.
			File.WriteAllText(Path.Combine(es.Work, "_reindexquery.txt"), "\"query\":{\"term\":{\"platform\":\"ps4\"}}");
			// The template's path as the README lays it: a link of that literal name and its folders.
			string template = Path.Combine(Harness.Bin, "templates", "reindexTEMPLATE.txt");
			// Links are placed both at this literal backslash name and at the slash-separated path
			// with its folders, so the template is found whichever form the tool resolves.
			string path = @"x:\americas\src\dev\tools\MapElasticSearchTools\ElasticSearchPopulator\templates\reindexTEMPLATE.txt";
			es.Link(template, Path.Combine(es.Work, path));
			Directory.CreateDirectory(Path.Combine(es.Work, Path.GetDirectoryName(path.Replace('\\', '/'))));
			es.Link(template, Path.Combine(es.Work, path.Replace('\\', '/')));

			// The answers are a confirmation, the source index, the destination index, and a final
			// confirmation.
			Ui("reindex maps framerate", "y", "maps", "copies", "y", "");

			Assert.Equal("vinewood", (string)es.Hits("copies").Single()["_source"]["name"]);
		}

		[Fact]
		public void IdDeleteDeletesOneDocument()
		{
			string id = Seed("maps", "framerate", "{\"name\":\"vinewood\"}");
			Seed("maps", "framerate", "{\"name\":\"downtown\"}");
			Ui("iddelete maps framerate " + id, "");
			Assert.Equal("downtown", (string)es.Hits("maps").Single()["_source"]["name"]);
		}

		[Fact]
		public void TestWritesTheServersReplyToTestTemp()
		{
			Directory.CreateDirectory(Path.Combine(es.Work, "X:", "testtemp"));
			Ui("test", "");
			// The test command's request fails on a missing index, and the server's error reply is
			// written to _test.txt.
			Assert.Contains("index_not_found_exception", File.ReadAllText(Path.Combine(es.Work, "X:", "testtemp", "_test.txt")));
		}

		[Fact]
		public void WrongInputPrintsItsMessageAndTheScreenComesBack()
		{
			es.Send("PUT", "maps", "{}");
			string output = Ui("map", "", "query nosuch", "", "populate maps other", "", "count nosuch framerate", "", "qdelete maps", "", "reindex", "", "iddelete maps framerate", "");
			Assert.Contains("You did not enter which index you wish to map", output);
			Assert.Contains("Could not find a index called nosuch", output);
			Assert.Contains("Could not find a type called other", output);
			Assert.Contains("Could not find a type called nosuch", output);
			Assert.Contains("You did not enter which index and type you wish to qdelete", output);
			Assert.Contains("You did not enter which index and type you wish to reindex", output);
			Assert.Contains("You did not enter which index, type and id you wish to iddelete", output);
			// Splitting on the prompt text yields one more piece than there are prompts. The 8
			// prompts are the first one plus one after each of the seven commands, and the last of
			// them takes "exit".
			Assert.Equal(8, output.Split(new[] { "Please enter option" }, StringSplitOptions.None).Length - 1);
		}
	}
}
