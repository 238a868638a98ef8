/*
 * Deserializes XML text into a given class with XmlSerializer, and serializes objects to JSON with
 * camel-case property names using System.Text.Json.
 */
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;

namespace Application.Common.Helpers;

public static class ParseUtils
{
    public static T ParseXml<T>(string xml) where T : class
    {
        using var memoryStream = new MemoryStream();

        using (var writer = new StreamWriter(memoryStream))
        {
            // Trim removes leading whitespace, which would otherwise come before an XML
            // declaration and make the reader fail.
            writer.Write(xml.Trim());

            writer.Flush();

            // Rewinds after writing so the reader starts at the first byte.
            memoryStream.Position = 0;

            var xmlReaderSettings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Document
            };

            using var xmlReader = XmlReader.Create(memoryStream, xmlReaderSettings);

            var serializer = new XmlSerializer(typeof(T));

            // The as cast returns null instead of throwing if the result is not a T. Malformed XML
            // still throws from Deserialize.
            return serializer.Deserialize(xmlReader) as T;
        }
    }

    public static string SerializeToJsonString(object model)
    {
        var jsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        return JsonSerializer.Serialize(model, jsonSerializerOptions);
    }
}
