using UnityEngine;
using UnityEngine.UI;

using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.UI;



namespace Scorched.Scenes.Battle
{
    /// <summary>
    /// Button onn the scene that opens AbortCareerForm
    /// </summary>
    public class AbortButton : MonoBehaviour
    {
        public AbortForm AbortCareerForm;

        public void OnClickAbortButton()
        {
            // Toggles the pause form open or closed.
            AbortCareerForm.InOut();
        }
    }
}
