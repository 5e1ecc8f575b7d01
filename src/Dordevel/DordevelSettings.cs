namespace Dordevel
{
	public static class DordevelSettings
	{
		/// <summary>
		/// Off unless the setting DORDEVEL_LOGGING is 1.
		/// </summary>
		public static bool Logging = System.Environment.GetEnvironmentVariable("DORDEVEL_LOGGING") == "1";
	}
}
