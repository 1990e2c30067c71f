/*
 * Response envelope with status, message texts and a list of T items, plus a queue entry with name
 * and active flag.
 */
using System.Collections.Generic;
namespace TaldeLia
{
	public class ApiResponse<T>
	{
		public string status { get; set; }
		public string message { get; set; }
		public string messageDetail { get; set; }
		public List<T> data { get; set; }
	}

	public class QueueStatus
	{
		public string queue { get; set; }
		public string name { get; set; }
		public bool active { get; set; }
	}
}
