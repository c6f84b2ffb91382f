using JsonFx.Json;

/// <summary>
/// VK's answer to photos.saveWallPhoto: {"response":[{"id":...,"owner_id":...}]}, the first photo.
/// </summary>
public class VKPhotoSaveResponse
{
	public long owner_id;
	public long id;

	private class Answer
	{
		public VKPhotoSaveResponse[] response;
	}

	/// <summary>
	/// Null when the text is not such an answer.
	/// </summary>
	public static VKPhotoSaveResponse Parse(string json)
	{
		try
		{
			Answer answer = JsonReader.Deserialize<Answer>(json);
			return answer == null || answer.response == null || answer.response.Length == 0 ? null : answer.response[0];
		}
		catch (System.Exception)
		{
			return null;
		}
	}
}
