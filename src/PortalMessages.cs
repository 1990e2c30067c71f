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

	/// <summary>
	/// A message posted to the web portal, in the same shape as MessageData.
	/// </summary>
	public class EventData<T1, T2>
	{
		public T1 EventType { get; set; }
		public T2 Data { get; set; }

		public EventData(T1 eventType, T2 data)
		{
			EventType = eventType;
			Data = data;
		}
	}

	public class PairData<T1, T2>
	{
		public T1 Item1 { get; set; }
		public T2 Item2 { get; set; }

		public PairData(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}
	}

	public class FlagValue<T>
	{
		public T Value { get; set; }

		public FlagValue(T value)
		{
			Value = value;
		}
	}

	public class TextValue<T>
	{
		public T Value { get; set; }

		public TextValue(T value)
		{
			Value = value;
		}
	}
}
