using JsonFx.Json;

/// <summary>
/// The VK upload server's answer to a photo upload: {"server":...,"photo":...,"hash":...}.
/// </summary>
public class VKPhotoUploadResponse
{
	public string server;
	public string photo;
	public string hash;

	/// <summary>
	/// Null when the text is not such an answer.
	/// </summary>
	public static VKPhotoUploadResponse Parse(string json)
	{
		try
		{
			VKPhotoUploadResponse answer = JsonReader.Deserialize<VKPhotoUploadResponse>(json);
			return answer == null || string.IsNullOrEmpty(answer.photo) || string.IsNullOrEmpty(answer.hash) ? null : answer;
		}
		catch (System.Exception)
		{
			return null;
		}
	}
}
