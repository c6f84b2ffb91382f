using JsonFx.Json;

/// <summary>
/// VK's answer to photos.getWallUploadServer: {"response":{"upload_url":...}}.
/// </summary>
public class VKGetUploadServerResponse
{
	public string upload_url;

	private class Answer
	{
		public VKGetUploadServerResponse response;
	}

	/// <summary>
	/// Null when the text is not such an answer.
	/// </summary>
	public static VKGetUploadServerResponse Parse(string json)
	{
		try
		{
			Answer answer = JsonReader.Deserialize<Answer>(json);
			return answer == null || answer.response == null || string.IsNullOrEmpty(answer.response.upload_url) ? null : answer.response;
		}
		catch (System.Exception)
		{
			return null;
		}
	}
}
