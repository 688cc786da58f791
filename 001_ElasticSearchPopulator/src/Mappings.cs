using System.Collections.Generic;

namespace ElasticSearchPopulator
{
	/// <summary>
	/// The settings of a data index, and on their own the body of PUT (index)/_settings. Keyword
	/// fields use the lowercase normalizer, so a term query matches them whatever the case. An
	/// existing index takes a new normalizer only while it is closed.
	/// </summary>
	public class updateMapping
	{
		public object settings { get; set; }

		public virtual void populateMapping()
		{
			settings = new { analysis = new { normalizer = new { lowercase = new { type = "custom", filter = new[] { "lowercase" } } } } };
		}
	}

	/// <summary>
	/// Body of PUT (index) for a data index: the settings and the types of the documents' fields.
	/// </summary>
	public class newMapping : updateMapping
	{
		public object mappings { get; set; }

		public override void populateMapping()
		{
			base.populateMapping();
			Dictionary<string, object> properties = new Dictionary<string, object>();
			foreach (string field in new[] { "name", "version", "platform", "branch", "graphicsMode" })
			{
				properties[field] = new { type = "keyword", normalizer = "lowercase" };
			}
			properties["timestamp"] = new { type = "date" };
			foreach (string field in new[] { "x", "y", "z", "minFrameTime", "maxFrameTime", "avgFrameTime" })
			{
				properties[field] = new { type = "float" };
			}
			mappings = new { _doc = new { properties = properties } };
		}
	}

	/// <summary>
	/// Body of PUT (index) for a budget index.
	/// </summary>
	public class budgetMapping
	{
		public object mappings { get; set; }

		public void populateMapping()
		{
			var rockyBudgets = new { properties = new { set = new { type = "keyword" }, category = new { type = "keyword" }, budgetValue = new { type = "float" } } };
			mappings = new { _doc = new { properties = new { rockyBudgets = rockyBudgets } } };
		}
	}

	/// <summary>
	/// Body of PUT (index) for the version master, which records the versions on the server.
	/// </summary>
	public class versionMapping
	{
		public object mappings { get; set; }

		public void populateMapping()
		{
			var platforms = new { properties = new { xb1 = new { type = "boolean" }, x64 = new { type = "boolean" }, ps4 = new { type = "boolean" } } };
			mappings = new { _doc = new { properties = new { version = new { type = "keyword" }, platforms = platforms } } };
		}
	}
}
