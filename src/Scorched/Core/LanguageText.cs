/*
 * Fills the sibling UI Text with the localized string for LangId on enable and on every Refresh
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Core {

    public class LanguageText : MonoBehaviour {

        public string LangId;

        void OnEnable() {
            Refresh();
        }

        public void Refresh() {
            GetComponent<Text>().text = LangManager.GetText(LangId);
        }
    }
}
