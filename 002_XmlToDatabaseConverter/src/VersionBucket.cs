/*
 * Holds one key string paired with its document count.
 */
using System;

namespace XmlToDatabaseConverter
{
	public class VersionBucket
	{
		public String key { get; set; }
		public int doc_count { get; set; }
	}
}
