/// <summary>
/// Addresses and ad ids of the build. The values here are placeholders.
/// </summary>
public class Config
{
	public const string moreGamesUrl = "https://example.com/games";
	public const string appUrl = "https://example.com/app";

	// i-mobile native ad ids (publisher, media, spot); "0" is no real placement.
	public const string IMOBILE_NATIVE_PID = "0";
	public const string IMOBILE_NATIVE_MID = "0";
	public const string IMOBILE_NATIVE_SID = "0";
}
