namespace TaldeLia
{
	/// <summary>
	/// Configuration of one DSS key; the whole list is also written to dss.json.
	/// </summary>
	public class BuddyDssInfo
	{
		public string Name { get; set; }
		public string Contact { get; set; }
		public string Department { get; set; }
		/// <summary>
		/// "Phone" (or null), "Group", or another extension type shown on the key.
		/// </summary>
		public string ExtensionType { get; set; }
		/// <summary>
		/// Contact of the Group key this key belongs to.
		/// </summary>
		public string DSSGroup { get; set; }
		public bool DTMF { get; set; }
		public bool hideDss { get; set; }
		public bool registered { get; set; }
	}
}
