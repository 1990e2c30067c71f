/*
 * Carries the same status and message envelope as the list form, but with one T object. The
 * call-type data holds counts and a list for each type.
 */
using System.Collections.Generic;
namespace TaldeLia
{
	public class ApiSingleObjectResponse<T>
	{
		public string status { get; set; }
		public string message { get; set; }
		public string messageDetail { get; set; }
		public T data { get; set; }
	}

	public class IncomingCallTypeData
	{
		public int AS { get; set; }
		public int AT { get; set; }
		public int AV { get; set; }
		public int AB { get; set; }
		public int count { get; set; }
		/// <summary>
		/// Only the AV list has a typed item class; the other lists hold plain objects.
		/// </summary>
		public List<AvCallItem> AV_list { get; set; }
		public List<object> AT_list { get; set; }
		public List<object> AR_list { get; set; }
		public List<object> AB_list { get; set; }
		public List<object> AS_list { get; set; }
	}

	public class AvCallItem
	{
		public string cid_name { get; set; }
		public string cid_number { get; set; }
		public string rank { get; set; }
		public string queue { get; set; }
		/// <summary>
		/// The join time is kept as a string, not a number.
		/// </summary>
		public string joined_epoch { get; set; }
	}
}
