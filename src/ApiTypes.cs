/*
 * Response envelope whose data is a list of ApiData records, each holding an id, extension, name
 * and extension type.
 */
using log4net;
using System.Collections.Generic;
namespace TaldeLia
{
	public class EIApiResponseModel
	{
		public string status { get; set; }
		public string message { get; set; }
		public string messageDetail { get; set; }
		public List<ApiData> data { get; set; }
	}

	public class ApiData
	{
		public string id { get; set; }
		public string extension { get; set; }
		public string name { get; set; }
		public string extensionType { get; set; }
	}
}
