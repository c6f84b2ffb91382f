using JsonFx.Json;

/// <summary>
/// VK's answer to wall.post: {"response":{"post_id":...}}.
/// </summary>
public class VKWallPostResponse
{
	public long post_id;

	private class Answer
	{
		public VKWallPostResponse response;
	}

	/// <summary>
	/// Null when the text is not such an answer.
	/// </summary>
	public static VKWallPostResponse Parse(string json)
	{
		try
		{
			Answer answer = JsonReader.Deserialize<Answer>(json);
			return answer == null || answer.response == null || answer.response.post_id == 0 ? null : answer.response;
		}
		catch (System.Exception)
		{
			return null;
		}
	}
}
