/// <summary>
/// Defines string constants in two static classes; const values are compiled into every caller, so
/// changing one means rebuilding those callers.
/// </summary>
public static class GPGSIDs {
    public const string achievement_5 = "ACHIEVEMENT_ID_5";
    public const string achievement_1 = "ACHIEVEMENT_ID_1";
    public const string achievement_2 = "ACHIEVEMENT_ID_2";
    public const string achievement_3 = "ACHIEVEMENT_ID_3";
    public const string achievement_4 = "ACHIEVEMENT_ID_4";
}
/// <summary>
/// This is a separate class from GPGSIDs. C# names are case-sensitive, so both class names compile
/// side by side.
/// </summary>
public static class GPGSIds {
    public const string achievement_welcome = "ACHIEVEMENT_ID_WELCOME";
}
