using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// The runs share the fixed share folders at the root of this machine, so they take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// One test's world: the stand-in server on a free port, and a working folder holding a copy
	/// of the tool whose config points at it. The tool is started as a person starts it, under
	/// Mono with MONO_IOMAP=all, from that folder.
	/// </summary>
	public sealed class Harness : IDisposable
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string Work = Path.Combine(Path.GetTempPath(), "estools-" + Guid.NewGuid().ToString("N"));
		public readonly string Host;
		static readonly HttpClient client = new HttpClient();
		readonly string tool;
		readonly Process standIn;
		readonly StringBuilder standInLog = new StringBuilder();
		readonly List<string> madeOutside = new List<string>();

		public Harness(string tool)
		{
			this.tool = tool;
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Host = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();

			ManualResetEvent listening = new ManualResetEvent(false);
			standIn = Start(Path.Combine(Bin, "ElasticSearchStandIn.exe"), Host, Bin);
			standIn.OutputDataReceived += (sender, line) => { lock (standInLog) standInLog.AppendLine(line.Data); listening.Set(); };
			standIn.BeginOutputReadLine();
			Assert.True(listening.WaitOne(20000), "the stand-in did not start");

			Directory.CreateDirectory(Work);
			foreach (string file in new[] { tool + ".exe", "Newtonsoft.Json.dll" })
			{
				File.Copy(Path.Combine(Bin, file), Path.Combine(Work, file));
			}
			File.WriteAllText(Path.Combine(Work, tool + ".exe.config"),
				"<configuration><appSettings><add key=\"serverHost\" value=\"" + Host + "\" /></appSettings></configuration>");
		}

		public string StandInLog
		{
			get
			{
				// The stand-in logs in order, so once this request's line is read every earlier one is.
				string mark = "mark-" + Guid.NewGuid().ToString("N");
				Send("GET", mark);
				for (int wait = 0; wait < 200 && !Logged(mark); wait++)
				{
					Thread.Sleep(50);
				}
				lock (standInLog) return standInLog.ToString();
			}
		}

		bool Logged(string text)
		{
			lock (standInLog) return standInLog.ToString().Contains(text);
		}

		/// <summary>
		/// Runs the tool with these arguments and this typed input, and returns what it printed.
		/// </summary>
		public string Run(string arguments, string input = "", int exitCode = 0)
		{
			Process process = Start(Path.Combine(Work, tool + ".exe"), arguments, Work);
			var output = process.StandardOutput.ReadToEndAsync();
			var error = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(input);
			process.StandardInput.Close();
			// Mono here now and then takes tens of seconds to end a process, so the wait is long.
			Assert.True(process.WaitForExit(300000), tool + " did not finish");
			string printed = output.Result + error.Result;
			Assert.True(process.ExitCode == exitCode, "exit code " + process.ExitCode + ":\n" + printed);
			return printed;
		}

		/// <summary>
		/// Sends a request to the stand-in and returns the reply's body.
		/// </summary>
		public string Send(string method, string path, string body = null)
		{
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), Host + path);
			if (body != null)
			{
				request.Content = new StringContent(body, Encoding.UTF8, "application/json");
			}
			return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
		}

		public string[] Indices()
		{
			return Send("GET", "_cat/indices?h=index").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public JArray Hits(string index, string query = "{\"size\":100}")
		{
			return (JArray)JObject.Parse(Send("POST", index + "/_search", query))["hits"]["hits"];
		}

		/// <summary>
		/// Copies a folder of test data to a place outside the working folder, removed afterwards.
		/// </summary>
		public void Place(string data, string target)
		{
			madeOutside.Add(target);
			foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(target, file.Substring(data.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy, true);
			}
		}

		public void RemoveAfterwards(string path)
		{
			madeOutside.Add(path);
		}

		/// <summary>
		/// Makes a symbolic link, as the README shows.
		/// </summary>
		public void Link(string target, string link)
		{
			Process ln = Process.Start(new ProcessStartInfo("ln", "-s \"" + target + "\" \"" + link + "\"") { UseShellExecute = false });
			ln.WaitForExit();
			Assert.Equal(0, ln.ExitCode);
		}

		static Process Start(string exe, string arguments, string folder)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = folder,
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}

		public void Dispose()
		{
			standIn.Kill();
			standIn.WaitForExit();
			foreach (string path in madeOutside.Concat(new[] { Work }).Where(Directory.Exists))
			{
				Directory.Delete(path, true);
			}
		}
	}
}
