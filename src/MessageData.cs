namespace TaldeLia
{
	/// <summary>
	/// A message posted by the web portal: EventType names the action, Data is a JSON object
	/// (read as Data) or a plain string.
	/// </summary>
	public class MessageData
	{
		public string EventType { get; set; }
		public object Data { get; set; }
	}

	/// <summary>
	/// The object payload of a portal message; each event uses only some of these.
	/// </summary>
	public class Data
	{
		public string Number { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string BroadcastNumber { get; set; }
		public string UserList { get; set; }
		public string accessCode { get; set; }
		public string isVideoCall { get; set; }
		public string ContactNumber { get; set; }
		public string SessionUuid { get; set; }
	}
}
