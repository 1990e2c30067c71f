namespace TaldeLia.Model
{
	/// <summary>
	/// One call-history row of the Cdr table.
	/// </summary>
	public class CdrInfo
	{
		public string remotePartyName { get; set; }
		public string remotePartyNumber { get; set; }
		public string CallID { get; set; }
		public string answerStamp { get; set; }
		public string callStamp { get; set; }
		public string endStamp { get; set; }
		/// <summary>
		/// "IN" or "OUT".
		/// </summary>
		public string callDirection { get; set; }
		public bool isAnswer { get; set; }
		/// <summary>
		/// "hh:mm:ss", or "" when the call was not answered.
		/// </summary>
		public string duration { get; set; }
	}
}
