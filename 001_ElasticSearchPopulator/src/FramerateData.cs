/*
 * Holds the framerate data in three shapes: junction rows read as text from a version's list,
 * counter entries read from each junction's result file, and the FramerateData document they are
 * gathered into. Every junction value is a string while the matching FramerateData values are
 * floats, so they must be parsed on the way across.
 */
using System.Collections.Generic;

namespace ElasticSearchPopulator
{
	/// <summary>
	/// One row of a version's junction.json.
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

	/// <summary>
	/// One entry of a junction's result file; origin says which list of the document it joins.
	/// </summary>
	public class junctionDataVariables
	{
		public string origin { get; set; }
		public string name { get; set; }
		public string set { get; set; }
		public string category { get; set; }
		/// <summary>
		/// These values are floats, so a file that gives them as numbers or as numeric strings
		/// parses, but a non-numeric string fails.
		/// </summary>
		public float minValue { get; set; }
		public float maxValue { get; set; }
		public float avgValue { get; set; }
		public float counterValue { get; set; }
		public long colourValue { get; set; }
	}

	/// <summary>
	/// The document posted for one junction's framerate results.
	/// </summary>
	public class FramerateData
	{
		public string name { get; set; }
		public string version { get; set; }
		public string timestamp { get; set; }
		public string platform { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
		public float maxFrameTime { get; set; }
		public float minFrameTime { get; set; }
		public float avgFrameTime { get; set; }
		public float cpuTimingAvg { get; set; }
		public float gpuTimingAvg { get; set; }
		public float renderTimingAvg { get; set; }
		public float std { get; set; }
		/// <summary>
		/// The four lists start empty rather than null, so entries can be added without a check,
		/// and a list that gets none serializes as [] instead of null.
		/// </summary>
		public List<junctionDataVariables> cpuVariables { get; set; } = new List<junctionDataVariables>();
		public List<junctionDataVariables> gpuVariables { get; set; } = new List<junctionDataVariables>();
		public List<junctionDataVariables> renderVariables { get; set; } = new List<junctionDataVariables>();
		public List<junctionDataVariables> rockyVariables { get; set; } = new List<junctionDataVariables>();
	}
}
