// Stand-in of the JsonFx JSON library (JsonReader, JsonWriter), handed on to Newtonsoft.Json:
// enums and enum dictionary keys are written by name and read by name or number, properties
// without a setter are not written, and a value read replaces a field's initial list or object.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string value) { return (T)Deserialize(value, typeof(T)); }

        public static object Deserialize(string value, Type type) { return JsonConvert.DeserializeObject(value, type, JsonSettings.Value); }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value) { return JsonConvert.SerializeObject(value, JsonSettings.Value); }
    }

    internal static class JsonSettings
    {
        internal static readonly JsonSerializerSettings Value = new JsonSerializerSettings
        {
            ContractResolver = new WritableMembersResolver(),
            Converters = { new StringEnumConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>A read-only property (a getter without a setter) is left out of the text.</summary>
        private class WritableMembersResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info && info.GetSetMethod() == null) property.Ignored = true;
                return property;
            }
        }
    }
}
