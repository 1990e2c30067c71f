namespace TaldeLia
{
	/// <summary>
	/// One directory contact. The contacts grid binds to these properties and reads its columns by
	/// position, so the order must stay: Name, Contact, Department, DirectoryType, DSS.
	/// </summary>
	public class ContactInfo
	{
		public string Name { get; set; }
		public string Contact { get; set; }
		public string Department { get; set; }
		/// <summary>
		/// "GDC" (global directory) or "PDC" (personal directory).
		/// </summary>
		public string DirectoryType { get; set; }
		/// <summary>
		/// "1" when the contact has a DSS key, else "0".
		/// </summary>
		public string DSS { get; set; }
	}
}
