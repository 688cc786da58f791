/*
 * Runs the converter through a Harness and checks what reaches the server and the build share.
 * Each test gets its own Harness, disposed after it, and passes the share folder its run writes to
 * RemoveAfterwards. The first test checks the budget, junction and version documents and the
 * copied files. It then runs again to show that junctions already stored are skipped. The second
 * checks parsing rules with a folder path ending in a backslash and a quote, and the third checks
 * the messages and exit codes for bad arguments.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 002_XmlToDatabaseConverter, started on the data folders under data/.
	/// </summary>
	public class ConverterTests : IDisposable
	{
		const string BuildShare = "/builds.example/network/Projects/Americas/MapFramerateTests/frameratedata/";
		readonly Harness es = new Harness("XmlToDatabaseConverter");
		readonly string results = Path.Combine(Harness.Bin, "data", "results");
		readonly string budget = Path.Combine(Harness.Bin, "data", "results", "PerformanceBudgets.xml");

		public void Dispose()
		{
			es.Dispose();
		}

		[Fact]
		public void ConversionPostsBudgetsDocumentsAndVersionThenCopiesTheFiles()
		{
			es.RemoveAfterwards(BuildShare + "v1.2");
			string arguments = "-version 1.2 -data " + results + " -budget " + budget + " -format framerate";
			es.Run(arguments);

			JToken budgets = es.Hits("budgetdata1.2/budgetdata").Single()["_source"]["rockyBudgets"];
			Assert.Equal(new[] { "Main Core", "Helper Cores", "GPU", "Streaming" }, budgets.Select(b => (string)b["set"]));
			// budgets[2] is the third set, GPU, whose budget is 8.25.
			Assert.Equal(8.25f, (float)budgets[2]["budgetValue"]);

			JArray hits = es.Hits("gta5_frameratedata/_doc");
			// Names are sorted before comparing, so the order the server returns hits in does not
			// matter.
			Assert.Equal(new[] { "downtown", "vinewood" }, hits.Select(h => (string)h["_source"]["name"]).OrderBy(n => n));
			JToken vinewood = hits.Single(h => (string)h["_source"]["name"] == "vinewood")["_source"];
			Assert.Equal(16.667f, (float)vinewood["avgFrameTime"]);
			Assert.Equal(-2.25f, (float)vinewood["y"]);
			Assert.Equal(new[] { 12.5f, 13.5f }, vinewood["cpuIndividualTimings"].Select(t => (float)t));
			Assert.Equal(new[] { 14.25f }, vinewood["gpuIndividualTimings"].Select(t => (float)t));
			Assert.Equal("Scene", (string)vinewood["rockyVariables"].Single()["name"]);
			Assert.Equal(new[] { "1.2", "ps4", "dev", "Fidelity" }, new[] { "version", "platform", "branch", "graphicsMode" }.Select(f => (string)vinewood[f]));

			JToken version = es.Hits("gta5_framerateversionmaster").Single()["_source"];
			Assert.True((bool)version["platforms"]["ps4"]);
			Assert.True((bool)version["curPlatforms"]["ps4"]);

			// Copies go under v + version, then platform, then the graphics mode in lower case:
			// version 1.2, ps4 and Fidelity give v1.2/ps4/fidelity/.
			string copies = BuildShare + "v1.2/ps4/fidelity/";
			foreach (string file in new[] { "Images/Vinewood-0001.jpg", "Prof/Vinewood(v1.2).prof", "Razor/Vinewood(v1.2).rtt", "XML/Vinewood.xml", "XML/Downtown.xml" })
			{
				Assert.True(File.Exists(copies + file), file);
			}
			// The budget file sits in the results folder but is not copied with the XML files.
			Assert.False(File.Exists(copies + "XML/PerformanceBudgets.xml"));

			string again = es.Run(arguments);
			Assert.Contains("Data exists for vinewood skipping", again);
			// Two documents after the second run show that the skip added no duplicates.
			Assert.Equal(2, es.Hits("gta5_frameratedata").Count);
		}

		[Fact]
		public void ParsingRoundsKeepsLabelledTimingsAndFallsBackToPs4()
		{
			es.RemoveAfterwards(BuildShare + "v1.3");
			// The folder as a Windows shell hands on "folder\", ending in a backslash and a quote.
			es.Run("-version 1.3 -data '" + Path.Combine(Harness.Bin, "data", "rules") + "\\\"' -budget " + budget + " -format framerate");

			JToken doc = es.Hits("gta5_frameratedata").Single()["_source"];
			Assert.Equal("ps4", (string)doc["platform"]);
			Assert.Equal(1.0f, (float)doc["minFrameTime"]);
			// A timing listed before its Item's CPU label is dropped.
			Assert.Equal(new[] { 7.5f }, doc["cpuIndividualTimings"].Select(t => (float)t));
			Assert.Empty(doc["gpuIndividualTimings"]);
		}

		[Fact]
		public void ConverterStopsOnMissingArgumentsFoldersAndModes()
		{
			Assert.Contains("No args supplied", es.Run("", exitCode: 2));
			Assert.Contains("No version supplied", es.Run("-data " + results + " -budget " + budget, exitCode: 2));
			Assert.Contains("No budget supplied", es.Run("-version 1.2 -data " + results, exitCode: 2));
			Assert.Contains("does not exist", es.Run("-version 1.2 -data " + results + "-missing -budget " + budget, exitCode: 1));
			Assert.Contains("does not match mode", es.Run("-version 1.2 -data " + results + " -budget " + budget + " -format framerate -mode performance", exitCode: 1));
			// Runs that stop on an error create no data index.
			Assert.DoesNotContain("gta5_frameratedata", es.Indices());

			// With no -format the version record takes no other argument as its format.
			es.RemoveAfterwards(BuildShare + "v1.2");
			// Without -format the version record goes to gta5_versionmaster, where the framerate
			// run above used gta5_framerateversionmaster.
			es.Run("-version 1.2 -data " + results + " -budget " + budget);
			Assert.Contains("gta5_versionmaster", es.Indices());
		}
	}
}
