/*
 * A form on the title screen with three panels: enter a name, log in to an existing account, or
 * request a password reset. OnCreateNew, OnExistingSoldier and OnForgot each switch to exactly one
 * of them. Registering a name checks that it is not empty, not longer than Defaults.NameMaxLength
 * and not flagged by SwearChecker, then stores it in LocalData and saves. Logging in sends the
 * email and the MathUtil.Md5 result of the password, and stores the returned user key. Both
 * successes clear Modal and call CallOut(false).
 */
using UnityEngine;
using UnityEngine.UI;
using Scorched.UI;
using Scorched.Core;
using Scorched.Core.Data;
using Scorched.Audio;
using Scorched.Util;
using Scorched.Communication;

namespace Scorched.Scenes.Title
{
    public class NameSelector : Form

    {
        public GameObject AskName;
        public InputField Name;

        public GameObject Login;
        public InputField Email;
        public InputField Password;

        public GameObject Forgot;
        public InputField ForgotEmail;

        private bool allowEnter = false;

        protected void Start()
        {
            base.Start();
            // The name panel is shown first. Because OnCreateNew is reused here, the click sound
            // also plays on start.
            OnCreateNew();

            // Modal is raised only when no name is stored, and this class clears it only after a
            // successful register or login.
            if (LocalData.Instance.LocalPlayer.Name == null)  //not yet
                Modal = true;
        }

        private void Update()
        {
            // allowEnter is read before it is refreshed, so Enter counts only if the name field
            // was focused at the end of the previous frame.
            if (Input.GetKey (KeyCode.KeypadEnter) || Input.GetKey (KeyCode.Return))
            {
                if (allowEnter)
                    OnRegisterName();
            }
            allowEnter = Name.isFocused;
        }

        public void OnRegisterName()
        {
            AudioController.Instance.PlaySound(Sound.click);
            // The checks run in order and each returns before anything is stored, so only a name
            // that passes all three is saved.
            if (Name.text == string.Empty)
            {
                QuickNote.Instance.ShowError("Title.EmptyNameError");
                return;
            }

            if(Name.text.Length > Defaults.Get<int>("Defaults.NameMaxLength"))
            {
                QuickNote.Instance.ShowError("Title.NameTooLong");
                return;
            }

            if (SwearChecker.Instance.IsRude(Name.text))
            {
                QuickNote.Instance.ShowError("Title.NotAvailableNameError");
                return;
            }

            //In every case
            LocalData.Instance.LocalPlayer.Name = Name.text;
            // The name is persisted immediately, before the form is dismissed.
            LocalData.Instance.Save(null, true);

            Modal = false;
            CallOut(false);
        }

        public void OnLogin()
        {
            AudioController.Instance.PlaySound(Sound.click);
            if (Email.text == string.Empty || Password.text == string.Empty)
            {
                QuickNote.Instance.ShowError("PlayerForm.InvalidInput");
                return;
            }

            Wellaren.Uplink.Message.Login request = new Wellaren.Uplink.Message.Login();
            Wellaren.Uplink.Message.LoginResponse response = request.Send(Email.text, CyviLin.Util.MathUtil.Md5(Password.text));

            // Any nonzero code is treated as failure and shows one generic error.
            if (response.code != 0)
            {
                QuickNote.Instance.ShowError("NameSelector.LoginError");
                return;
            }

            // The user key goes to both the local player record and the Uplink instance before
            // LocalData.Update runs.
            LocalData.Instance.LocalPlayer.UserKey = response.userkey;
            Wellaren.Uplink.Uplink.Instance.UserKey = response.userkey;
            LocalData.Update();
            QuickNote.Instance.ShowNote("NameSelector.LoginSuccess");

            Events.ReportEvent("Login", "Success");

            Modal = false;
            CallOut(false);
        }

        public void OnForgotConfirm()
        {
            AudioController.Instance.PlaySound(Sound.click);
            if (ForgotEmail.text == string.Empty)
            {
                QuickNote.Instance.ShowError("NameSelector.ForgotInvalidInput");
                return;
            }

            Wellaren.Uplink.Message.ResetPassword request = new Wellaren.Uplink.Message.ResetPassword();
            Wellaren.Uplink.Message.ResetPasswordResponse response = request.Send(ForgotEmail.text);
            // Any nonzero code is reported as the email not being found.
            if (response.code != 0)
            {
                QuickNote.Instance.ShowError("NameSelector.ForgotNameNotFound");
                return;
            }

            QuickNote.Instance.ShowNote("NameSelector.ForgotMailSent");

            // After the reset mail is sent, the form returns to the login panel so the player can
            // sign in.
            OnExistingSoldier();
        }

        public void OnCreateNew()
        {
            AudioController.Instance.PlaySound(Sound.click);
            AskName.SetActive(true);
            Login.SetActive(false);
            Forgot.SetActive(false);
        }

        public void OnExistingSoldier()
        {
            AudioController.Instance.PlaySound(Sound.click);
            AskName.SetActive(false);
            Login.SetActive(true);
            Forgot.SetActive(false);
        }

        public void OnForgot()
        {
            AudioController.Instance.PlaySound(Sound.click);
            AskName.SetActive(false);
            Login.SetActive(false);
            Forgot.SetActive(true);
        }
    }
}
