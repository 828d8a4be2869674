/*
 * Settings panel for the battle scene that pauses the game while open and edits music volume,
 * sound volume and language. InOut toggles it, loading the current volumes into the sliders before
 * the open animation. The slider handlers apply volume live and store it in LocalData, while
 * separate handlers persist it. A language change re-renders every LanguageText in the scene and
 * then closes the panel through InOut.
 */
namespace Scorched.Scenes.Battle
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using Scorched.Audio;
    using Scorched.Core;
    using Scorched.Core.Data;
    using Scorched.UI;

    public class SettingsForm : Form
    {
        public Slider MusicVolume;
        public Slider SoundVolume;
        public Dropdown Languages;

        private void Awake()
        {
            // Options are the Language enum names in declaration order. OnLanguageChange parses
            // the caption back with Enum.Parse, so the displayed labels must stay exactly these
            // names.
            this.Languages.ClearOptions();
            var list = new List<string>();
            list.AddRange(Enum.GetNames(typeof(Language)));
            this.Languages.AddOptions(list);
        }

        public void InOut()
        {
            if (!this.FormIsOnScreen)
            {
                // do open animation
                this.MusicVolume.value = AudioController.Instance.MusicVolume;
                this.SoundVolume.value = AudioController.Instance.SoundVolume;
                this.CallIn(null);

                // pause game
                Time.timeScale = 0;
            }
            else
            {
                // unpause game
                Time.timeScale = 1;

                // do close animation
                this.CallOut(false);
            }
        }

        public void OnMusicVolumeChange()
        {
            // The value is applied live but not saved here; LocalData.Save is called from
            // OnMusicVolumeChanged.
            LocalData.Instance.MusicVolume = this.MusicVolume.value;
            AudioController.Instance.MusicVolume = this.MusicVolume.value;
        }

        public void OnMusicVolumeChanged()
        {
            LocalData.Instance.Save();
        }

        public void OnSoundVolumeChange()
        {
            LocalData.Instance.SoundVolume = this.SoundVolume.value;
            AudioController.Instance.SoundVolume = this.SoundVolume.value;
        }

        public void OnSoundVolumeChanged()
        {
            LocalData.Instance.Save();
        }

        public void OnLanguageChange()
        {
            var language = (Language)Enum.Parse(typeof(Language), this.Languages.captionText.text);

            // Picking the language already in use does nothing and leaves the panel open.
            if (language == LocalData.Instance.Language)
            {
                return;
            }

            // After the switch, every LanguageText under the active scene's root objects is
            // refreshed. The final InOut call then closes the panel, which is on screen at that
            // point, and sets timeScale back to 1.
            LangManager.Instance.SetLanguage(language);

            // init all text fields
            GameObject[] rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            for (var j = 0; j < rootObjects.Length; ++j)
            {
                // GetComponentsInChildren without arguments skips inactive objects, so texts under
                // disabled objects are not refreshed here.
                var allComponents = rootObjects[j].GetComponentsInChildren<LanguageText>();
                for (var i = 0; i < allComponents.Length; i++)
                {
                    LanguageText item = allComponents[i];
                    item.Refresh();
                }
            }

            // close settings form
            this.InOut();
        }
    }
}
