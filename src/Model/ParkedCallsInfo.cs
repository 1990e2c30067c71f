namespace TaldeLia.Model
{
	/// <summary>
	/// One parked call of the ParkedCalls table, with its parked time and how long it has waited.
	/// </summary>
	public class ParkedCallsInfo
	{
		public string callId { get; set; }
		public string rpidname { get; set; }
		public string rpidnumber { get; set; }
		public string parkedEpoch { get; set; }
		public string duration { get; set; }
	}
}
