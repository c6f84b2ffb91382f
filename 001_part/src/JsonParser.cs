using System;
using JsonFx.Json;

/// <summary>
/// Reads the JSON of level files and saved boards into the given type.
/// </summary>
public static class JsonParser
{
	public static object ParseJson(string json, Type type)
	{
		return JsonReader.Deserialize(json, type);
	}
}
