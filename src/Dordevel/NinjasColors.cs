namespace Dordevel
{
	/// <summary>
	/// Indexes GameScreenController.ColoredNinjas, so the inspector order follows this one.
	/// </summary>
	public enum NinjasColors
	{
		Black,
		Green,
		Red
	}
}
