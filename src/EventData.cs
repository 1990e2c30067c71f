namespace TaldeLia
{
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

	/// <summary>
	/// Payloads of EventData: two values, one flag, one text.
	/// </summary>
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
