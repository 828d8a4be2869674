/*
 * Shows a countdown in battle as an image fill shrinking from full to empty, started by StartTimer
 * and ended by Update once the fill reaches zero. A zero startTime means idle, so StartTimer
 * ignores calls during a countdown and StopTimer resets it. Only an active player unit gets a
 * green fill and a ticking clock sound near the end.
 */
using UnityEngine;
using UnityEngine.UI;
using Scorched.Audio;
using System;
using Scorched.Core;

namespace Scorched.Scenes.Battle
{
    public class Timer : MonoBehaviour
    {
        public Image fullImage;

        private float startTime = 0f;
        private float length = 0f;
        private Action expiredCallback;
        private SoundHandle tickHandle;
        private bool playTicks = false;

    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (startTime == 0f)
            return;

        var timePast = Time.time - startTime;
        // With length 30 and 15 seconds elapsed, fill is 1 - 15/30 = 0.5.
        var percent = 1f - timePast / length;

        // Clearing playTicks starts the clock sound only once, within ten seconds of expiry.
        if (playTicks && (startTime + length - 10f) <= Time.time)
        {
            playTicks = false;
            tickHandle = AudioController.Instance.PlaySound(Sound.timer_clock, 0f);
        }
        fullImage.fillAmount = percent;

		if(percent <= 0f)
		{
			StopTimer();
		}
        
    }

    public void StartTimer(float length, Action callback)
    {
        if (startTime != 0f)
            return;
        gameObject.SetActive(true);

        if (SceneController.Instance<BattleSceneController>().UnitManager.PlayerUnit.Active)
        {
            playTicks = true;
            fullImage.color = Color.green;
        }
        else
            fullImage.color = Color.red;
        this.length = length;

        startTime = Time.time;
        expiredCallback = callback;
    }

    public void StopTimer(bool endOfBattle = false)
    {
        startTime = 0;

        playTicks = false;
        gameObject.SetActive(false);

        // Ending the battle skips the expiry callback.
        if(!endOfBattle)
        {
            if(expiredCallback != null)
                expiredCallback();
        }
        if(tickHandle != null)
        {
            if(!tickHandle.IsExpired)
            {
                tickHandle.Player.FadeOut(0.5f);
            }
        }
    }
}
}
