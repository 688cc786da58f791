/*
 * Gives the converter its data shapes: the document posted for each result file with its rocky
 * counters, and the text-only rows of the master junction list.
 */
using System.Collections.Generic;

namespace XmlToDatabaseConverter
{
	/// <summary>
	/// The document posted for one result file.
	/// </summary>
	public class FramerateData
	{
		/// <summary>
		/// name, version, platform, branch and graphicsMode are the keyword fields of newMapping,
		/// whose lowercase normalizer makes term queries on them ignore case; its timestamp is a
		/// date, so this string must hold one the server can parse.
		/// </summary>
		public string name { get; set; }
		public string version { get; set; }
		public string platform { get; set; }
		public string branch { get; set; }
		public string graphicsMode { get; set; }
		public string timestamp { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
		public float minFrameTime { get; set; }
		public float maxFrameTime { get; set; }
		public float avgFrameTime { get; set; }
		/// <summary>
		/// These lists have no initializer, so they stay null until set and would then serialize as
		/// null rather than [].
		/// </summary>
		public List<float> cpuIndividualTimings { get; set; }
		public List<float> gpuIndividualTimings { get; set; }
		public List<rockyDataVariables> rockyVariables { get; set; }
	}

	/// <summary>
	/// One rocky counter of a result file.
	/// </summary>
	public class rockyDataVariables
	{
		public string name { get; set; }
		public string set { get; set; }
		public string category { get; set; }
		public float minValue { get; set; }
		public float maxValue { get; set; }
		public float avgValue { get; set; }
		public float counterValue { get; set; }
		public long colourValue { get; set; }
	}

	/// <summary>
	/// One row of the master junction list.
	/// </summary>
	public class junction
	{
		public string name { get; set; }
		public string buildNum { get; set; }
		public string x { get; set; }
		public string y { get; set; }
		public string z { get; set; }
		public string maxFramerate { get; set; }
		public string minFramerate { get; set; }
		public string avgFramerate { get; set; }
		public string cpuTimingAvg { get; set; }
		public string gpuTimingAvg { get; set; }
		public string renderTimingAvg { get; set; }
		public string std { get; set; }
	}
}
