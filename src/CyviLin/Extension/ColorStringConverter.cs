/*
 * Lets Newtonsoft.Json store Unity Color and Color32 values as one hex string made by ColorUtil.
 * Reading accepts either that string or a JSON object with r, g, b and a fields, and returns the
 * type that was asked for.
 */
using UnityEngine;
using System;
using CyviLin.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyviLin.Extension
{
    // Writes a Color or Color32 as one "RRGGBBAA" hex string; reads that form, or the plain
    // {r,g,b,a} object that a serializer without this converter writes.
    public class ColorStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color) || objectType == typeof(Color32);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A Color is turned into Color32 first, so it is written at byte precision: a channel
            // of 0.5 becomes 128.
            Color32 c = value is Color ? (Color32)(Color)value : (Color32)value;
            writer.WriteValue(ColorUtil.ToHexaString(c, true));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Color color;
            if (reader.TokenType == JsonToken.String)
            {
                color = ColorUtil.ToColor(reader.Value.ToString());
            }
            else
            {
                JObject o = JObject.Load(reader);
                // Color32 fields are read as bytes and returned at once, since 255 means full
                // there, while the Color branch below reads floats from 0 to 1.
                if (objectType == typeof(Color32))
                    return new Color32(o.Value<byte>("r"), o.Value<byte>("g"), o.Value<byte>("b"), o.Value<byte>("a"));
                color = new Color(o.Value<float>("r"), o.Value<float>("g"), o.Value<float>("b"), o.Value<float>("a"));
            }
            return objectType == typeof(Color32) ? (object)(Color32)color : color;
        }
    }
}
