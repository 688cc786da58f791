namespace XmlToDatabaseConverter
{
	/// <summary>
	/// One index of the server's index list.
	/// </summary>
	public class indicesClass
	{
		public string index { get; set; }
	}
}
