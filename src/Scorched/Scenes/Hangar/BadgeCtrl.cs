/*
 * Shows one hangar badge at full opacity when the active player owns it and at 0.2 alpha
 * otherwise. The alpha is applied once, in Start, to its base, coat, sign and title.
 */
namespace Scorched.Scenes.Hangar
{
    using Scorched.Core;
    using Scorched.Core.Player;
    using UnityEngine;
    using UnityEngine.UI;

    public class BadgeCtrl : MonoBehaviour
    {
        public Badge Badge;
        public Image Base;
        public Image Coat;
        public Image Sign;
        public Text Title;

        private void Start()
        {
            // Ownership is read only at Start, so a badge gained later shows no change until the
            // object starts again.
            if (Session.Instance.ActiveMission.Player.Badges.Contains(this.Badge))
            {
                this.Base.color = this.ChangeTransparency(this.Base.color, 1);
                this.Coat.color = this.ChangeTransparency(this.Coat.color, 1);
                this.Sign.color = this.ChangeTransparency(this.Sign.color, 1);
                this.Title.color = this.ChangeTransparency(this.Title.color, 1);
            }
            else
            {
                this.Base.color = this.ChangeTransparency(this.Base.color, 0.2f);
                this.Coat.color = this.ChangeTransparency(this.Coat.color, 0.2f);
                this.Sign.color = this.ChangeTransparency(this.Sign.color, 0.2f);
                this.Title.color = this.ChangeTransparency(this.Title.color, 0.2f);
            }
        }

        /// <summary>
        /// Color is a struct and the graphics hand out copies, so the altered copy is returned and
        /// assigned back.
        /// </summary>
        private Color ChangeTransparency(Color color, float transparency)
        {
            color.a = transparency;
            return color;
        }
    }
}
