using UnityEngine;
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace CyviLin.Extension
{
    public class Vector3StringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }
            
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Vector3 v = (Vector3)value;
            // Writes the vector as one "x,y,z" string, formatted with the invariant culture so a
            // culture that uses a decimal comma adds no commas that ReadJson cannot split back.
            writer.WriteValue(v.x.ToString(CultureInfo.InvariantCulture)+","+v.y.ToString(CultureInfo.InvariantCulture) +","+v.z.ToString(CultureInfo.InvariantCulture));
        }
        
        public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects the "x,y,z" form that WriteJson produces. Fewer than three parts throws an
            // index error, and a null token value throws before the split.
            var parts = reader.Value.ToString().Split(',');
            return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture),float.Parse(parts[1], CultureInfo.InvariantCulture),float.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }
}
