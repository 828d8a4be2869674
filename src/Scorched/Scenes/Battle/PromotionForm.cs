/*
 * Form that shows the rank reached after a battle, then closes and invokes the callback given to
 * Show once dismissed.
 */
using System;
using Scorched.Core.Player;
using Scorched.UI;
using UnityEngine.UI;

namespace Scorched.Scenes.Battle {
  /// <summary>
  /// Simple form for promoting after a battle, in Skirmish
  /// </summary>
  public class PromotionForm : Form {
    public Image RankImage;
    public Text RankText;

    private Action CloseCall;

    public void Show(Rank rank, Action closeCall) {
      this.CloseCall = closeCall;
      this.RankImage.sprite = rank.Sprite();
      this.RankText.text = rank.GetName().ToUpper();

      this.CallIn(null);
      this.Modal = true;
    }

    public void OnDanke() {
      this.Modal = false;
      this.CallOut(false);
      // The callback is invoked without a null check, so Show must have received a non-null
      // callback first.
      this.CloseCall();
    }
  }
}
