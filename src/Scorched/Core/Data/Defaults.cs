/*
 * Serves default values from a JSON tree held in a lazily created singleton. Update tries a saved
 * copy through Persistent and parses the bundled Defaults text resource when nothing loads or in
 * development mode, then saves the result every time. Lookups take dot-separated paths such as
 * "a.b"; Get picks a random element when the path ends at an array, while GetArray and GetCountOf
 * work on the array itself.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Scorched.Core.Data 
{
	//######################################################################################################
	// CLASS
	//######################################################################################################
	public class Defaults : Persistent
	{
		private static Defaults instance = null;
		private Defaults()
		{
			//From Resources
			TextAsset file  = Resources.Load<TextAsset>("Defaults");
			string    fileText = file.text;
			
			defaults = JObject.Parse(fileText);
		}
		
		[JsonProperty]
		private JObject defaults { get; set; }
		public static  Defaults Instance
		{
			get 
			{
				if(instance==null)
				{
					Update();
				}
				return instance;
			}
		}

		public static void Update()
		{
			instance = Persistent.Load<Defaults>(Config.DefaultsFileName, false);
			// Development mode always rebuilds from the bundled resource, ignoring saved copies.
			if(instance==null || Config.Development) 
			{
				instance = new Defaults();
			}

			instance.Save(Config.DefaultsFileName, false);
		}

		public static T Get<T>(string id)
		{
			JToken token = Instance.SearchId(id);
			if (token == null) return default(T);

			if (typeof(T).IsEnum)
			{
				try
				{
					T e = (T)Enum.Parse(typeof(T), token.Value<string>());
					// Enum.Parse accepts numeric strings like "7" that match no member; IsDefined
					// maps those, and parse failures, to default(T).
					return Enum.IsDefined(typeof(T), e) ? e : default(T);
				}
				catch
				{
					return default(T);
				}
			}

			return token.Value<T>();
		}
		public static JArray GetArray(string id)
		{
			JToken token = Instance.SearchId(id, false);
			return token == null ? null : (JArray)token;
		}
		public static int  GetCountOf(string id)
		{
			JToken token = Instance.SearchId(id, false);
			return token == null ? 0 : token.Count();
		}

		private JToken SearchId(string id, bool handleArray = true)
		{
			string[] keys = id.Split('.');
			JToken token  = defaults;
			foreach(string key in keys)
			{
				token = token[key];
				if (token == null) 
				{
					Debug.LogError("NoID: " + id);
					return null;
				}
			}

			if (handleArray && token.Type == JTokenType.Array)
			{
				JArray tokenArray = (JArray)token;
				// The int overload excludes the upper bound, so three elements give index 0, 1 or
				// 2.
				return tokenArray[UnityEngine.Random.Range(0, tokenArray.Count)];
			}
			else return token;
		}
	}
}
