using System.Collections.Generic;

namespace ElasticSearchPopulator
{
	/// <summary>
	/// One row of a version's junction.csv.json.
	/// </summary>
	public class MJTJunction
	{
		public string name { get; set; }
		public string x { get; set; }
		public string y { get; set; }
		public string z { get; set; }
		public string vram_over { get; set; }
		public string main_over { get; set; }
		public string vram_avail { get; set; }
		public string main_avail { get; set; }
		public string vram_scene { get; set; }
		public string main_scene { get; set; }
		public string vram_used { get; set; }
		public string main_used { get; set; }
		public string obj_density { get; set; }
	}

	/// <summary>
	/// One asset row of a junction's cost file: name, sizes and the rpf it comes from.
	/// </summary>
	public class assetDataVariables
	{
		public string name { get; set; }
		public float sizeV { get; set; }
		public float sizeM { get; set; }
		public string rpfName { get; set; }
	}

	/// <summary>
	/// The document posted for one junction's memory costs.
	/// </summary>
	public class MJTData
	{
		public string name { get; set; }
		public string version { get; set; }
		public string timestamp { get; set; }
		public string platform { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float z { get; set; }
		public float vram_over { get; set; }
		public float main_over { get; set; }
		public float vram_avail { get; set; }
		public float main_avail { get; set; }
		public float vram_scene { get; set; }
		public float main_scene { get; set; }
		public float vram_used { get; set; }
		public float main_used { get; set; }
		public float obj_density { get; set; }
		public List<assetDataVariables> assetVariables { get; set; }
	}
}
