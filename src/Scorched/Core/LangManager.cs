/*
 * Loads the JSON text resource for the language saved in local data and looks up strings by dotted
 * id, walking one nested object level per segment and choosing a random entry when the id ends at
 * an array. The instance is created lazily, either through Instance or on the first GetText call.
 * GetOrdinal adds an English ordinal suffix to a number. SetLanguage stores the new choice and
 * then reloads the data.
 */
using Newtonsoft.Json.Linq;
using CyviLin.Util;
using Scorched.Core.Data;
using UnityEngine;

namespace Scorched.Core {

    public class LangManager {

        private static LangManager instance;

        private LangManager() {
            Initialise();
        }

        public static LangManager Instance {
            get {
                if (instance == null) {
                    instance = new LangManager();
                }
                return instance;
            }
        }

        public static Language ActiveLanguage {
            get { return LocalData.Instance.Language; }
        }

        /// <summary>
        /// If a resource fails to load, Initialise returns before this is assigned, so any data
        /// from an earlier language stays in place.
        /// </summary>
        private JObject langData { get; set; }

        private void Initialise() {
            // Load data for selected language
            string path = "Languages/" + ActiveLanguage.ToString().ToLower();
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            if (textAsset == null) {
                Debug.LogError("Invalid language: " + path);
                return;
            }
            langData = JObject.Parse(textAsset.text);
        }

        private string SearchId(string id) {
            // For "menu.title", the code indexes "menu" and then "title". A key missing at any
            // level returns null instead of text.
            string[] tokens = id.Split('.');
            JToken token = langData; // root object
            foreach (var t in tokens) {
                token = token[t];
                if (token == null) {
                    return null; // didn't find it
                }
            }

            // Random element in array
            if (token.Type == JTokenType.Array) {
                JArray tokenArray = (JArray)token;
                // The int overload of Random.Range excludes its upper bound, so any index from 0
                // to Count-1 can be picked.
                return tokenArray[Random.Range(0, tokenArray.Count)].Value<string>();
            }

            // we found the value!
            return token.Value<string>(); // we search the id in the language (JTokens).
        }

        public static string GetText(string id) {
            if (instance == null) {
                instance = new LangManager();
            }
            if (id == null) {
                Debug.LogWarning("Invalid language id.");
                return string.Empty;
            }

            return instance.SearchId(id);
        }

        /// <summary>
        /// Given the number in int, convert it into an ordinal (number + ordinal indicator). 
        /// Ex: return 2nd for 2, return 3rd for 3.
        /// 
        /// https://en.wikipedia.org/wiki/English_numerals#Cardinal_and_ordinal_numbers
        /// </summary>
        /// <returns>The ordinal.</returns>
        /// <param name="number">Number.</param>
        public static string GetOrdinal(int number) {
            string n = number.ToString();
            // The last two digits are checked first so that 11 to 13 take "th". For example, 112
            // gives "112th", while 22 falls through to the single-digit check and gives "22nd".
            string fin = StringUtil.Tail(n, 2);

            // Special cases
            if (fin == "11") {
                return n + "th";
            }
            if (fin == "12") {
                return n + "th";
            }
            if (fin == "13") {
                return n + "th";
            }

            // Regular
            fin = StringUtil.Tail(n, 1);
            if (fin == "1") {
                return n + "st";
            }
            if (fin == "2") {
                return n + "nd";
            }
            if (fin == "3") {
                return n + "rd";
            }
            return n + "th";
        }

        public void SetLanguage(Language language) {
            LocalData.Instance.Language = language;
            // Initialise reads ActiveLanguage from LocalData, so the language has to be assigned
            // before the reload.
            LocalData.Instance.Save(null, true);
            Initialise(); // reload the json
        }
    }

}
