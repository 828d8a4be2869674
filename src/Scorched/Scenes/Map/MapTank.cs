/*
 * Moves the map tank marker, either by placing it at a stop or by driving it along a four-point
 * cubic Bezier while a looping engine sound plays. MoveTo converts the control points to world
 * coordinates and starts a short animation over the curve parameter. Update evaluates the curve
 * each frame while that animation runs. When the animation finishes, the sound fades and the
 * session's tank status is set back to STATIONARY.
 */
using UnityEngine;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Audio;

namespace Scorched.Scenes.Map
{
public class MapTank : MonoBehaviour 
{
    private List<IntVector2> ctrlPoints;
    private AnimatonFloat animMove = new AnimatonFloat();
    private AudioPlayer audioPlayer;

    private void Awake()
    {
        // The engine player is created once per object and registered with AudioController;
        // OnDestroy unregisters it.
        if (this.audioPlayer == null)
        {
            this.audioPlayer = AudioPlayer.CreatePlayer(gameObject);
            this.audioPlayer.Source.loop = true;
            this.audioPlayer.Source.clip = AudioController.LoadSound(Sound.tank_engine);
            this.audioPlayer.Volume = AudioController.Instance.SoundVolume;
            this.audioPlayer.TimeDependant = true;
            this.audioPlayer.Source.playOnAwake = false;
            this.audioPlayer.transform.localPosition = Vector3.zero;
            AudioController.Instance.AddExternal(this.audioPlayer);
        }
    }

    private void OnDestroy()
    {
        if (this.audioPlayer != null)
        {
            AudioController.Instance.RemoveExternal(this.audioPlayer);
        }
    }

    /// <summary>
    /// Shows or hides the whole tank object.
    /// </summary>
    public bool Enable
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    public void SetPosition(IntVector2 position)
    {
        Vector3 pos = this.transform.transform.position;
        pos.x = position.x;
        pos.y = position.y;
        this.transform.transform.position = pos;
    }

    public void MoveTo(List<IntVector2> ctrlPoints, int offsetx)
    {
        if (ctrlPoints.Count != 4)
        {
            Debug.LogWarning("MapTank animation has got invalid number of ");
        }

        // Every x is shifted so that the last point lands on offsetx. For example, a last x of 300
        // with offsetx 1250 adds 950 to every point. Y is measured down from the top of the camera
        // view.
        int deltaOrig = ctrlPoints[3].x;
        // The points are changed in place, so the caller's list is altered too.
        foreach (IntVector2 point in ctrlPoints)
        {
            if (Session.Instance.MapTankStatus == Session.MapTankMove.FORWARD)
            {
                point.x += offsetx - deltaOrig;
            }
            else
            {
                point.x += offsetx - deltaOrig; 
            }
            
            point.y = (int)Camera.main.orthographicSize - point.y;
        }

        this.ctrlPoints = ctrlPoints;

        this.audioPlayer.Play(0.5f);

        // Forward runs the parameter from 0 to 1, from the left stop to the right. Backward runs
        // it from 1 to 0, driving the same curve from right to left.
        if (Session.Instance.MapTankStatus == Session.MapTankMove.FORWARD)
        {
            this.animMove.StartAnimation(Animaton.AnimType.ConstantSpeed, 0.0f, 1.0f, 0.5f,
                                         delegate()
                                         {
                                             this.audioPlayer.FadeOut(1.0f);
                                             Session.Instance.MapTankStatus = Session.MapTankMove.STATIONARY;
                                         });
        }
        else
        {
            this.animMove.StartAnimation(Animaton.AnimType.ConstantSpeed, 1.0f, 0.0f, 0.5f,
                                         delegate()
                                         {
                                             this.audioPlayer.FadeOut(1.0f);
                                             Session.Instance.MapTankStatus = Session.MapTankMove.STATIONARY;
                                         });
        }
    }

    private void Update()
    {
        if (this.animMove.IsAnimating)
        {
            // The position follows the curve at the animation's current parameter.
            var pt = Bezier.CalculateBezierPoint(this.animMove.Actual, ctrlPoints[0], ctrlPoints[1], ctrlPoints[2],
                                       ctrlPoints[3]);
            this.SetPosition(pt);
        }
    }
}
}
