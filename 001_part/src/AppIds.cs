namespace BraviNor
{
	/// <summary>
	/// Package ids of the social apps whose installed app is opened instead of the web page.
	/// </summary>
	public static class AppIds
	{
		public const string Twitter = "com.twitter.android";
		public const string Facebook = "com.facebook.katana";
		public const string VK = "com.vkontakte.android";
	}
}
