/*
 * Writes an object as JSON with every member marked JsonRequestIgnoreAttribute left out, at any
 * depth of nested objects. WriteJson first builds the complete token tree. It then walks that tree
 * alongside the object using a stack, removing marked members and pushing child objects for later
 * visits. Reading is switched off, so Json.NET deserializes without this converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace LansaVo
{
    public class RequestConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject root = JObject.FromObject(value);
            Stack<Tuple<JToken, object>> objects = new();
            objects.Push(new(root, value));
            while (objects.Count > 0)
            {
                Tuple<JToken, object> currentNode = objects.Pop();
                JToken currentNodeJson = currentNode.Item1;
                object currentNodeValue = currentNode.Item2;
                // Members are matched to JSON keys by their C# name. A member serialized under a
                // different name is therefore neither removed nor descended into.
                foreach (FieldInfo field in currentNodeValue.GetType().GetRuntimeFields())
                {
                    JToken fieldToken = currentNodeJson[field.Name];
                    if (fieldToken == null)
                        continue;
                    // The token's parent is its JProperty, so removing the parent drops both the
                    // key and the value.
                    if (field.GetCustomAttributes(typeof(JsonRequestIgnoreAttribute), false).Any())
                        fieldToken.Parent.Remove();
                    else
                    {
                        // Only JSON objects are pushed. Arrays are not walked, so objects inside
                        // them are written exactly as serialized.
                        if (fieldToken.Type == JTokenType.Object)
                            objects.Push(new(fieldToken, field.GetValue(currentNodeValue)));
                    }
                }
                foreach (PropertyInfo property in currentNodeValue.GetType().GetRuntimeProperties())
                {
                    JToken propertyToken = currentNodeJson[property.Name];
                    if (propertyToken == null)
                        continue;
                    if (property.GetCustomAttributes(typeof(JsonRequestIgnoreAttribute), false).Any())
                        propertyToken.Parent.Remove();
                    else
                    {
                        if (propertyToken.Type == JTokenType.Object)
                            objects.Push(new(propertyToken, property.GetValue(currentNodeValue)));
                    }
                }
            }
            root.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // No reading function, this will never happen
            return new NotImplementedException("This shouldn't be called since CanRead == false");
        }

        public override bool CanRead => false;

        /// <summary>
        /// Accepts every type, because filtering is decided per member through the attribute rather
        /// than per type.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
