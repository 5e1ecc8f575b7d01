namespace Dordevel
{
	/// <summary>
	/// What a race message carries. map and results travel as plain bytes after the type; the others
	/// as a Message.
	/// </summary>
	public enum MessageType
	{
		speed,
		jump,
		distance,
		ping,
		start,
		time,
		end,
		map,
		results
	}
}
