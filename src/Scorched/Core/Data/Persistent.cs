/*
 * Stores derived objects as JSON in a local file under Application.persistentDataPath and in a
 * remote document store reached through Uplink. Save serializes with automatic type names and
 * custom converters, and it adds a user-keyed PersistentName when a user key exists. It optionally
 * encodes the text, writes it locally and, for user-specific data, tries to send it remotely. Load
 * reads both copies and drops any whose $type names fail the own-assembly check. It prefers the
 * newer copy by Saved and remembers the file name, so a later Save() with no arguments writes back
 * to it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wellaren.Uplink;
using Wellaren.Uplink.Message;
using CyviLin.Extension;
using UnityEngine;
using Scorched.Util;

namespace Scorched.Core.Data
{
	public class Persistent
	{
        // #########################################################
        // Construct
        // #########################################################
		public Persistent() {}
        // #########################################################
        // Property/Field
        // #########################################################
        [JsonIgnore]
        private string persistentFileName;
		public  DateTime Saved { get; set; }

		// #########################################################
		// Save
		// #########################################################
		public void Save(string filename=null, bool userSpecific = true)
		{
			// Only a call without a file name updates Saved; a named call records the name for
			// later calls and keeps the existing Saved value.
			if (filename == null)
			{
				filename	  = persistentFileName;
				this.Saved 	  = DateTime.Now;
			}
			else 
			{
				persistentFileName = filename;
			}

			JsonSerializer serializer = new JsonSerializer();
			serializer.Converters.Add(new Vector3StringConverter());
			serializer.Converters.Add(new AchievementStringConverter());
			serializer.TypeNameHandling = TypeNameHandling.Auto;
			            
            JObject       dataObject  = JObject.FromObject(this, serializer);
			// If LocalData.Instance is null, as during LocalData.Update before a record exists, ?.
			// short-circuits the chain and no PersistentName is added.
			string        userKey     = userSpecific ? LocalData.Instance?.LocalPlayer.UserKey : null;
			// PersistentName is the key the remote store is queried by, e.g. user key "u1" and
			// file "data" give "u1_data".
			if (userKey != null) dataObject["PersistentName"] = userKey + "_" + filename;
			
			JsonSerializerSettings settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
			// Config.Crypted decides whether the saved text is encoded.
			string fileText = Crypt(JsonConvert.SerializeObject(dataObject, settings), false);
			File.WriteAllText(Application.persistentDataPath + filename, fileText);
			Debug.Log("Saved local: " + filename);
			
			if (userSpecific) RemoteSave(filename, dataObject);
		}
		private void RemoteSave(string filename, JObject content)
		{
			if (!Uplink.Ready || Uplink.Instance.Status != Status.Opened || LocalData.Instance?.LocalPlayer.UserKey == null) return;

			Debug.Log("Saved remote: " + filename);

            string pairname = LocalData.Instance.LocalPlayer.UserKey + "_" + filename;

			/*** To WELLAREN ***/			
			UpdateDocStore request = new UpdateDocStore();
			request.SendAsync(Scorched.Communication.Store.persistent.ToString(), "PersistentName == '"+pairname+"'", content, true);
		}

		// #########################################################
		// Load
		// #########################################################
		public static T Load<T>(string filename, bool userSpecific = true) where T : Persistent
        {
			JObject localObject  = LocalLoad(filename);
            JObject remoteObject = RemoteLoad(filename, userSpecific);
			// A copy whose $type entries name unexpected types is dropped as if absent.
			if (localObject  != null && HasForeignTypeNames(localObject))  localObject  = null;
			if (remoteObject != null && HasForeignTypeNames(remoteObject)) remoteObject = null;

			JsonSerializer serializer = new JsonSerializer();
			serializer.Converters.Add(new ColorStringConverter());
			serializer.Converters.Add(new Vector3StringConverter());
			serializer.Converters.Add(new AchievementStringConverter());
			serializer.TypeNameHandling = TypeNameHandling.Auto;

			T data = default(T);

            if (localObject != null && remoteObject != null)
            {
				DateTime dateLocal  = (DateTime)localObject .GetValue("Saved");
				DateTime dateRemote = (DateTime)remoteObject.GetValue("Saved");
				// A local copy lacking PersistentName, which Save adds only when a user key
				// exists, loses to the remote copy regardless of dates. Otherwise local wins ties,
				// since Compare returns 0 for equal times.
				bool     firstSaved = (localObject.GetValue("PersistentName") == null);
                if (DateTime.Compare(dateLocal, dateRemote) >= 0 && !firstSaved)
				{
					data = localObject.ToObject<T>(serializer);
					Debug.Log("Load local [newer]: "  + filename);
				}
				else
				{
					data = remoteObject.ToObject<T>(serializer);
					Debug.Log("Load remote [newer]: " + filename);
				}
            }
            else if (remoteObject!= null)
            {
				data = remoteObject.ToObject<T>(serializer);	
				Debug.Log("Load remote [only exist]: " + filename);
            }
            else if (localObject!= null)
            {
				data = localObject.ToObject<T>(serializer);		
				Debug.Log("Load local [only exist]: " + filename);
            }
			else
			{
				return default(T);
			}

			// Lets a later parameterless Save write back to the same file.
			data.persistentFileName = filename;
			return data;
        }
		private static bool HasForeignTypeNames(JObject json)
		{
			foreach (JProperty property in json.Descendants().OfType<JProperty>())
			{
				if (property.Name != "$type") continue;
				// A non-string value, an unresolvable name or a type that IsOwnType rejects marks
				// the whole object foreign.
				if (property.Value.Type != JTokenType.String) return true;
				Type type;
				try { type = Type.GetType((string)property.Value, false); }
				catch { return true; }
				if (type == null || !IsOwnType(type)) return true;
			}
			return false;
		}
		private static bool IsOwnType(Type type)
		{
			// Arrays are judged by element type, so int[] fails because int lives outside this
			// assembly.
			if (type.IsArray) return IsOwnType(type.GetElementType());
			if (type.Assembly != typeof(Persistent).Assembly) return false;
			// Generic arguments must each be primitive, string or an own type, checked
			// recursively.
			return type.GetGenericArguments().All(t => t.IsPrimitive || t == typeof(string) || IsOwnType(t));
		}
		private static JObject LocalLoad(string filename)
		{
			if (File.Exists(Application.persistentDataPath + filename))
			{
				// Plain JSON starting with '{' passes through Crypt unchanged, so encoded and
				// unencoded files both load.
				string fileText = Crypt(File.ReadAllText(Application.persistentDataPath + filename), true);
				return JObject.Parse(fileText);
			}
			return null;
		}
		private static JObject RemoteLoad(string filename, bool userSpecific)
		{
			// && binds tighter than ||, so a missing user key only blocks user-specific loads;
			// other files are looked up by the bare file name.
			if (!Uplink.Ready || Uplink.Instance.Status != Status.Opened || LocalData.Instance?.LocalPlayer.UserKey == null && userSpecific) return null;

            string pairname = filename;
			if (userSpecific) pairname = LocalData.Instance.LocalPlayer.UserKey + "_" + filename; 

			/*** On WELLAREN ***/
			ReadDocStore       request  = new ReadDocStore();
			ReadDocStoreResponse response = request.Send(Scorched.Communication.Store.persistent.ToString(), "PersistentName == '"+pairname+"'");
			// A non-zero code or no match means no remote copy; with several matches the first is
			// used after logging.
			if (response.code != 0 || response.count == 0) return null;
			if (response.count > 1) Debug.LogError("There are more than one saves on WELLAREN...");
			return response.result[0];
		}

		private static string Crypt(string text, bool loading)
		{
			// Two cases return the text as is: loading text that starts with '{', and saving while
			// Config.Crypted is false.
			if (loading && text[0]  == '{' 
			|| !loading && !Config.Crypted) return text;

			string newText = string.Empty;
			for (int i = 0; i < text.Length; i++)
			{
				// XOR with Config.CryptKey undoes itself, so this loop both encodes and decodes.
				int unicode = Convert.ToInt32(text[i]);
				unicode ^= Config.CryptKey;
				newText += char.ConvertFromUtf32(unicode);
			}
			return newText;
		}
	}
}
