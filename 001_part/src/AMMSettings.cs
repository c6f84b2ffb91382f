/// <summary>
///  AMMSettings contains constant values to use in different scripts
/// </summary>
public class AMMSettings {

	/// <summary>The version number of this software</summary>
	public const string VERSION_NUMBER = "1.5";

} // AMMSettings
