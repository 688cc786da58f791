namespace ElasticSearchPopulator
{
	/// <summary>
	/// One search hit; only its id is read.
	/// </summary>
	public class queryResult
	{
		public string _id { get; set; }
	}
}
