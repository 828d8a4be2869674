/*
 * Stores an Achievement in JSON as one string of its three times joined by commas, and rebuilds it
 * from that string.
 */
using Newtonsoft.Json;
using Scorched.Core.Evaluate;
using System;
using System.Globalization;
using UnityEngine;

namespace Scorched.Util
{
    public class AchievementStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Achievement);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Achievement achievement = (Achievement)value;
            // Invariant culture keeps the decimal separator a point, so it cannot clash with the
            // comma delimiter; the order is default, best, then level time.
            writer.WriteValue(achievement.DefaultLevelTime.ToString(CultureInfo.InvariantCulture) + "," + achievement.BestLevelTime.ToString(CultureInfo.InvariantCulture) + "," + achievement.LevelTime.ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects at least three parts, since fewer makes the indexing throw; they go to the
            // constructor in the order written.
            string[] data = reader.Value.ToString().Split(new char[] { ',' });
            return new Achievement(float.Parse(data[0], CultureInfo.InvariantCulture), float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture));
        }
    }
}
