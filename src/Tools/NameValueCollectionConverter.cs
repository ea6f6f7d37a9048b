/*
 * Lets Json.NET write a NameValueCollection as a flat JSON object and read a flat object of string
 * values back into one.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace API.GalraNo.com.Tools
{
    public class NameValueCollectionConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var collection = value as NameValueCollection;

            if(collection == null)
                return;

            writer.WriteStartObject();

            foreach(var key in collection.AllKeys)
            {
                writer.WritePropertyName(key);
                // Get joins multiple values stored under one key with commas, so a key holding a
                // and b is written as "a,b".
                writer.WriteValue(collection.Get(key));
            }

            writer.WriteEndObject();
        }

        // Convert json into objects
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var collection = new NameValueCollection();
            string propertyName = "";

            // Scans tokens until the object closes, remembering each property name and adding the
            // next string value under it. Numbers, booleans and nulls are skipped. A repeated key
            // adds a second value, so {"k":"1","k":"2"} reads back with Get("k") returning "1,2".
            while(reader.Read())
            {
                if(reader.TokenType == JsonToken.StartObject)
                    collection = new NameValueCollection();

                if(reader.TokenType == JsonToken.EndObject)
                    return collection;

                if(reader.TokenType == JsonToken.PropertyName)
                    propertyName = reader.Value.ToString();

                if(reader.TokenType == JsonToken.String)
                    collection.Add(propertyName, reader.Value.ToString());
            }

            // Reached only when the reader runs out of tokens before an EndObject.
            return collection;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(NameValueCollection);
        }
    }
}
