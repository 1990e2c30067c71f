namespace TaldeLia.Model
{
	/// <summary>
	/// Element type of DashBoard.dSSGroups; nothing reads or writes its members.
	/// </summary>
	public class DSSGroup
	{
	}
}
