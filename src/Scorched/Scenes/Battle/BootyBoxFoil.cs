/*
 * Runs the end-of-battle crate screen, where each booty box the player holds is flown in, opened
 * and spun on a prize wheel. Start finds the parent EndBattleFoil and its ResultFoil, sets up a
 * looping rattle sound for the crate's Shaker and hides the object. StartBootySequence fades the
 * foil in and, as the fade's callback, animates the crate. A crate click spends one box and spins
 * the BootyWheel, whose finish callback brings the buttons in. The buttons then open another box,
 * buy one with coins, or hand over to ResultFoil's victory sequence, and Init must supply the
 * Booty first.
 */
using CyviLin.Actor;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Core.Player;
using Scorched.Units.Armament;
using Scorched.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle
{
    public class BootyBoxFoil : MonoBehaviour
    {
        public Image BootyCrate;
        public CanvasGroup BootyButtons;
        public Text BuyButtonText;
        public Text ContinueButtonText;

        public ParticleSystem Blast;

        public BootyWheel BootyWheel;

        /// <summary>
        /// StartBootyBoxAnimation binds the crate's scale and alpha animations to this move, so
        /// Update checks only its IsAnimating and all three advance together.
        /// </summary>
        AnimatonVector3 animCrateMove = new AnimatonVector3();
        AnimatonVector3 animCrateScale = new AnimatonVector3();
        AnimatonInt animCrateTransparency = new AnimatonInt();
        AnimatonInt animButtonsTransparency = new AnimatonInt();

        AudioPlayer audioPlayer;

        EndBattleFoil Foil;
        ResultFoil ResultFoil;

        Shaker Shaker;

        /// <summary>
        /// Runs once, so the audio and wheel setup is not repeated when StartBootySequence
        /// reactivates the object; the final SetActive(false) keeps the screen hidden until then.
        /// </summary>
        void Start()
        {
            Foil = GetComponentInParent<EndBattleFoil>();
            ResultFoil = Foil.gameObject.GetComponentInChildren<ResultFoil>();

            BootyWheel.gameObject.SetActive(false);

            Shaker = BootyCrate.GetComponent<Shaker>();
            audioPlayer = AudioPlayer.CreatePlayer(gameObject);
            audioPlayer.Source.loop = true;
            audioPlayer.Source.playOnAwake = false;
            audioPlayer.Source.clip = AudioController.LoadSound(Sound.rattle);
            Shaker.AudioSource = audioPlayer.Source;
            // Paired with RemoveExternal in OnDestroy.
            AudioController.Instance.AddExternal(audioPlayer);

            BootyWheel.InitWheel();

            this.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            AudioController.Instance.RemoveExternal(audioPlayer);
        }

        void Update()
        {
            if (animCrateMove.IsAnimating)
            {
                BootyCrate.transform.localPosition = animCrateMove.Actual;
                BootyCrate.transform.localScale = animCrateScale.Actual;
                animCrateTransparency.SetTransparency(BootyCrate);
            }

            if (animButtonsTransparency.IsAnimating)
            {
                animButtonsTransparency.SetTransparency(BootyButtons);
            }
        }

        public void StartBootySequence()
        {
            gameObject.SetActive(true);

            QuickNote.Instance.Hide(false);

            // The crate stays disabled and the buttons stay transparent and inactive until the
            // fade-in finishes, so the previous box's state is not shown during it.
            BootyCrate.enabled = false;
            Shaker.Shaking = false;

            BootyButtons.alpha = 0;
            BootyButtons.gameObject.SetActive(false);

            Foil.FadeIn(StartBootyBoxAnimation);
        }

        private void StartBootyBoxAnimation()
        {
            QuickNote.Instance.ShowNote("Result.HaveBox", 0);

            AudioController.Instance.PlaySound(Sound.bootyjoy, 0f);

            // The crate starts at a random offset of up to 300 on each axis, e.g. (-120, 250), at
            // a tenth of its size and fully transparent, and reaches the centre at full size and
            // opacity over 0.6; z is kept so the crate moves only in its plane.
            float z = BootyCrate.transform.localPosition.z;
            animCrateMove.StartAnimation(Animaton.AnimType.ConstantTime, new Vector3(Rnd.Range(-300f, 300f), Rnd.Range(-300f, 300f), z), new Vector3(0, 0, z), 0.6f);
            animCrateScale.BindAnimation(animCrateMove, new Vector3(0.1f, 0.1f, 1), new Vector3(1, 1, 1));
            animCrateTransparency.BindAnimation(animCrateMove, 0, 255);
            // The start values are written before the image is enabled, so the first visible frame
            // shows the small transparent crate rather than its last position and size.
            BootyCrate.transform.localPosition = animCrateMove.Actual;
            BootyCrate.transform.localScale = animCrateScale.Actual;
            animCrateTransparency.SetTransparency(BootyCrate);
            BootyCrate.enabled = true;

            Shaker.Shaking = true;

            AudioController.Instance.PlaySound(Sound.firework, 0f);
        }

        private IEnumerator ShowButtons()
        {
            // Real time, so the delay is unaffected by the time scale.
            yield return new WaitForSecondsRealtime(1);

            BootyButtons.gameObject.SetActive(true);

            BuyButtonText.text = LangManager.GetText("Result.ButtonBuyMoreBox") + Defaults.Get<int>("Booty.Price") + "    ";
            // OnCrateClick already lowered BootyBoxes, so this label reflects the boxes left after
            // the one just opened and matches the branch OnContinueClick takes.
            ContinueButtonText.text = Booty.BootyBoxes > 0 ? LangManager.GetText("Result.OpenBox") : LangManager.GetText("Result.ButtonContinue");

            animButtonsTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 0, 255, 1);
        }

        public void OnCrateClick()
        {
            QuickNote.Instance.Hide(false);

            AudioController.Instance.PlaySound(Sound.crash, 0f);

            Shaker.Shaking = false;
            BootyCrate.enabled = false;
            Blast.Play();

            // The count drops before the spin, and the spin's callback later shows the buttons.
            Booty.BootyBoxes--;
            BootyWheel.Spin(Booty, () =>
            {
                StartCoroutine(ShowButtons());
            });
        }

        /// <summary>
        /// With boxes left, the wheel fades out and the sequence restarts for the next box;
        /// otherwise the victory sequence takes over and this screen is hidden.
        /// </summary>
        public void OnContinueClick()
        {
            AudioController.Instance.PlaySound(Sound.click, 0f);

            if (Booty.BootyBoxes > 0)
            {
                BootyWheel.PullDown();
                StartBootySequence();
                return;
            }

            ResultFoil.StartVictorySequence();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The player's stash must reach the price read from Defaults: a price of 100 and a stash
        /// of 250 leave 150 and one more box, while a stash of 80 only shows an error after the
        /// wheel starts fading.
        /// </summary>
        public void OnBuyMoreBootyClick()
        {
            AudioController.Instance.PlaySound(Sound.click, 0f);

            BootyWheel.PullDown();

            float price = Defaults.Get<float>("Booty.Price");
            if (Session.Instance.ActiveMission.Player.Stash < price)
            {
                QuickNote.Instance.ShowError("BuyForm.NotEnoughCoins", 0);
                return;
            }

            Session.Instance.ActiveMission.Player.Stash -= price;
            Booty.BootyBoxes++;
            Booty.Stash -= price;

            // StartBootySequence hides the buttons at once; the fade below replaces any running
            // button fade and deactivates them when it ends.
            StartBootySequence();
            animButtonsTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.3f, () =>
            {
                BootyButtons.gameObject.SetActive(false);
            });

            Scorched.Communication.Events.ReportEvent("BuyBooty", 1);
        }

        /// <summary>
        /// Same purchase as OnBuyMoreBootyClick, but started from the result screen: the wheel is
        /// hidden at once instead of faded, and only a successful purchase hides ResultFoil and
        /// activates this object.
        /// </summary>
        public void OnBuyBootyClick()
        {
            AudioController.Instance.PlaySound(Sound.click, 0f);

            BootyWheel.PutOff();

            float price = Defaults.Get<float>("Booty.Price");
            if (Session.Instance.ActiveMission.Player.Stash < price)
            {
                QuickNote.Instance.ShowError("BuyForm.NotEnoughCoins", 0);
                return;
            }

            Session.Instance.ActiveMission.Player.Stash -= price;
            Booty.BootyBoxes++;
            Booty.Stash -= price;

            ResultFoil.gameObject.SetActive(false);

            gameObject.SetActive(true);
            StartBootySequence();
            animButtonsTransparency.StartAnimation(Animaton.AnimType.ConstantTime, 255, 0, 0.3f, () =>
            {
                BootyButtons.gameObject.SetActive(false);
            });

            Scorched.Communication.Events.ReportEvent("BuyBooty", 1);
        }

        /// <summary>
        /// Set only through Init; OnCrateClick, ShowButtons and the click handlers use it, so Init
        /// must run before the crate is clicked.
        /// </summary>
        private Booty Booty { get; set; }
        public void Init(Booty booty)
        {
            Booty = booty;
        }
    }
}
