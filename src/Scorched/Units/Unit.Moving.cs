/*
 * Runs a unit's per-frame physics behaviour: detecting free fall and handling the parachute, tilt
 * and flip checks with landing damage, driving toward a target x while burning fuel and recovering
 * from a stuck engine, the three-stage turn animation, and the AI command queue. Update in Unit.cs
 * calls Update_Moving every frame, and calls Update_Falling and Update_Strategy only while the
 * unit is alive. Several fields carry state between these paths. onGround and isFalling are set by
 * collisions and by FallBegin. body.drag doubles as a marker: 40 means a parachute descent and 10
 * means free fall or normal. A non-zero speedVector means the unit is moving, and Direction is
 * Turning while a turn animation plays.
 */
using UnityEngine;
using System;
using System.Collections;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Core;
using Scorched.Scenes.Battle;
using Scorched.UI;
using Scorched.Units.AI;

namespace Scorched.Units
{
    public abstract partial class Unit : MonoBehaviour
    {
        private Parachute parachute;
        /// <summary>
        /// Handle of a pending CloseParachute coroutine; non-null means closing is scheduled, which
        /// FallBegin cancels if the unit starts falling again.
        /// </summary>
        private Coroutine crParaClose;
        /// <summary>
        /// Set and cleared by collisions with objects tagged "Ground"; falling can only begin while
        /// this is false.
        /// </summary>
        private bool onGround = false;
        /// <summary>
        /// True from FallBegin until CloseParachute finishes after landing; Move refuses orders
        /// while it is set.
        /// </summary>
        private bool isFalling = false;
        /// <summary>
        /// Recomputed every frame from the tilt; Move refuses orders while it is set.
        /// </summary>
        private bool isUpsideDown = false;
        /// <summary>
        /// Time.time when free fall (no parachute) started; on a hard landing the elapsed seconds
        /// become the Crash length.
        /// </summary>
        private float fallStart;
        /// <summary>
        /// One unit of parachute is consumed per second of descent.
        /// </summary>
        private const float parachuteConsumption = 1f, parachuteConsumptionTime = 1f;
        private float parachuteConsumptionLastTime;

        #region Falling
        /// <summary>
        /// A fall begins only when the unit is off the ground and its vertical velocity is below
        /// ParachuteOpeningSpeed; Falling then runs every frame until CloseParachute clears
        /// isFalling.
        /// </summary>
        private void Update_Falling()
        {
            if (!onGround)
            {
                if (!isFalling)
                {
                    if (body.velocity.y < ParachuteOpeningSpeed)
                        FallBegin();
                }
                if (isFalling)
                    Falling();
            }
            // Rotation check
            float z = transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z;
            // A tilt past 50 degrees against the heading (below -50 facing right, above 50 facing
            // left) re-applies forward velocity through KickItDown.
            if (Direction == UnitDirection.Right && z < -50 || Direction == UnitDirection.Left && z > 50)
                KickItDown();
            // Past 90 degrees either way the unit counts as upside down and takes Damage every
            // frame, with a random chance of the landing sound each time.
            if (z < -90 || z > 90)
            {
                if (Rnd.Range(0, 100) > 75)
                    AudioController.Instance.PlaySound(Sound.tank_landing);
                Damage();
                isUpsideDown = true;
            }
            else
                isUpsideDown = false;
            // Landing check
            if (transform.localPosition.y < 0)
                Crash(20);
        }

        /// <summary>
        /// Opening the parachute raises drag to 40, which slows the descent and later tells
        /// OnCollisionEnter2D the landing was soft. Without a parachute, or when dead, drag is 10
        /// and the free-fall timer starts.
        /// </summary>
        private void FallBegin()
        {
            isFalling = true;
            if (Alive && Parachute.Value > 0)
            {
                // Parachute unpacking
                body.drag = 40;
                // A pending close means the parachute is still open, so cancelling the close keeps
                // it deployed instead of opening it again.
                if (crParaClose != null)//If was interspersed with closing
                    StopCoroutine(crParaClose);
                else
                    parachute.Open();
            }
            else
            {
                body.drag = 10;
                fallStart = Time.time;
            }
            SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitFall");
        }

        /// <summary>
        /// While the parachute is open, Parachute drops by 1 each second, but only when
        /// ParachuteEnabled. The timestamp still advances when disabled, so enabling it later does
        /// not charge for the time already spent.
        /// </summary>
        private void Falling()
        {
            if (Alive && parachute.Opened)
            {
                if (Time.time - parachuteConsumptionLastTime > parachuteConsumptionTime)
                {
                    if (ParachuteEnabled)
                        AdjustParachute(-parachuteConsumption);
                    parachuteConsumptionLastTime = Time.time;
                }

                // Once the parachute runs out in mid-air, the unit switches to free fall: drag 10,
                // crash timer started, canopy closed. The drag check makes this happen only once
                // per fall.
                if (Parachute.Value <= 0 && body.drag != 10)
                {
                    fallStart = Time.time;
                    body.drag = 10;
                    parachute.Close();
                }
            }
        }

        /// <summary>
        /// Pushes a grounded unit along its heading at UnitDef.Speed. It is ignored mid-turn or in
        /// the air.
        /// </summary>
        private void KickItDown()
        {
            if (Direction == UnitDirection.Turning)
                return;
            if (onGround)
            {
                body.freezeRotation = true;
                // Defaults to leftward (negative x) and is flipped for a right-facing unit.
                Vector2 v2 = -new Vector2(UnitDef.Speed, 0);
                if (Direction == UnitDirection.Right)
                    v2 = new Vector2(UnitDef.Speed, 0);
                // Rotating by the body's tilt makes the push follow the slope. For example, speed
                // 5 facing right at z = 30 gives a velocity of about (4.33, 2.5).
                Vector2 appliedForceInTransformSpace = Quaternion.AngleAxis(transform.eulerAngles.z, Vector3.forward) * v2;
                body.velocity = new Vector2(appliedForceInTransformSpace.x, appliedForceInTransformSpace.y);
                body.freezeRotation = false;
            }
        }
        #endregion
        #region OnCollision
        /// <summary>
        /// On touching ground during a fall, drag 40 marks a parachute landing. Anything else is a
        /// crash scaled by the free-fall time, e.g. 1.5 s times 200 in Crash gives an impact of
        /// 300. A dead unit always takes the crash branch, but Crash ignores dead units.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.tag == "Ground")
            {
                onGround = true;
                if (isFalling)
                {
                    if (Alive && body.drag == 40)
                        AudioController.Instance.PlaySound(Sound.tank_landing);
                    else
                    {
                        AudioController.Instance.PlaySound(Sound.tank_crashlanding);
                        Crash(Time.time - fallStart);
                    }
                    // Restarts the close timer so only one CloseParachute runs.
                    if (crParaClose != null)
                        StopCoroutine(crParaClose);
                    crParaClose = StartCoroutine(CloseParachute());
                }
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (collision.gameObject.tag == "Ground")
                onGround = false;
        }

        /// <summary>
        /// isFalling is cleared only here, 0.3 s after touchdown, so move orders stay blocked until
        /// the parachute has closed.
        /// </summary>
        private IEnumerator CloseParachute()
        {
            yield return new WaitForSeconds(0.3f);
            parachute.Close();
            body.drag = 10;
            isFalling = false;
            crParaClose = null;
        }
        #endregion

        /// <summary>
        /// Velocity in the unit's own frame, applied each frame by Update_Moving; Vector2.zero
        /// means the unit is not driving.
        /// </summary>
        private Vector2 speedVector = Vector2.zero;

        #region Turning

        /// <summary>
        /// Turning is a transient state set for the length of the turn animation; Move, KickItDown
        /// and EngineStuck treat it specially.
        /// </summary>
        public UnitDirection Direction;
        /// <summary>
        /// Turn45 and Turn90 are flashed in sequence (45, 90, 45) to animate a turn, with the third
        /// Flash argument differing between the two directions.
        /// </summary>
        public TurnControl Turn45;
        public TurnControl Turn90;
        /// <summary>
        /// Whether the unit drives off once the turn animation completes; TurnRight and TurnLeft
        /// set it from their argument.
        /// </summary>
        private bool moveAfterTurn = true;
        /// <summary>
        /// Handle of the pending ReleaseStuckEngine coroutine; non-null means a release is already
        /// scheduled.
        /// </summary>
        private Coroutine crStuckEngine;
        private const float turnDelay = 0.1f;

        /// <summary>
        /// Move only proceeds when the unit can move, is alive, upright, not falling and has fuel,
        /// and when x lies strictly between 0 and the ground width. A pending stuck-engine release
        /// is applied at once so that the new order starts from a stopped state. If the target lies
        /// behind the current heading, the unit turns first, and the turn ends in StartMoving. For
        /// example, a unit at x 100 facing Left ordered to 300 turns right, then drives until x
        /// reaches 300.
        /// </summary>
        public void Move(float x)
        {
            if (!CanMove || isFalling || !Alive || isUpsideDown)
                return;
            if (x <= 0 | x >= Ground.Instance.Width)
                return;
            if (Fuel.Value <= 0)
            {
                AudioController.Instance.PlaySound(Sound.tank_enginesplutter);
                SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("FuelRunsOut");
                return;
            }
            AudioController.Instance.PlaySound(Sound.voice_affirmative, Sound.voice_copy, Sound.voice_onmyway, Sound.voice_roger);
            SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitMove");
            if (crStuckEngine != null)
            {
                StopCoroutine(crStuckEngine);
                DoReleaseStuckEngine();
            }
            audioPlayer.Play(0.5f);

            // Stored before any turn so that Update_Moving knows where to stop once the delayed
            // StartMoving runs.
            movingTargetX = x;
            if (Direction == UnitDirection.Left)
            {
                if (transform.localPosition.x < x)
                    TurnRight();
                else
                    StartMoving();
            }
            else if (Direction == UnitDirection.Right)
            {
                if (transform.localPosition.x > x)
                    TurnLeft();
                else
                    StartMoving();
            }
            else
                StartMoving();
        }

        // SET DIRECTION RIGHT 
        public void TurnRight(bool moving = true)
        {
            // Hides the hull (alpha 0) and chains three Flash coroutines through callbacks;
            // TurnRight4 restores alpha, sets the direction and optionally starts moving.
            if (Direction == UnitDirection.Right)
                return;
            moveAfterTurn = moving;
            Direction = UnitDirection.Turning;
            SetTransparency(0);
            StartCoroutine(Turn45.Flash(GetColor(), turnDelay, 1, TurnRight2));
            NotifyStrategy(Notification.Turning);
        }

        private void TurnRight2()
        {
            StartCoroutine(Turn90.Flash(GetColor(), turnDelay, 1, TurnRight3));
        }

        private void TurnRight3()
        {
            StartCoroutine(Turn45.Flash(GetColor(), turnDelay, -1, TurnRight4));
        }

        private void TurnRight4()
        {
            SetDirectionRight();
            SetTransparency(255);
            if (moveAfterTurn)
                StartMoving();
        }

        /// <summary>
        /// A negative x scale on Components mirrors the sprites to face right; Mathf.Abs keeps the
        /// scale magnitude unchanged whichever way it faced before.
        /// </summary>
        private void SetDirectionRight()
        {
            Vector3 ls = Components.transform.localScale;
            ls.x = Mathf.Abs(ls.x) * -1;
            Components.transform.localScale = ls;
            Direction = UnitDirection.Right;
            NotifyStrategy(Notification.TurningRight);
        }

        // SET DIRECTION LEFT 
        public void TurnLeft(bool moving = true)
        {
            if (Direction == UnitDirection.Left)
                return;
            moveAfterTurn = moving;
            Direction = UnitDirection.Turning;
            SetTransparency(0);
            StartCoroutine(Turn45.Flash(GetColor(), turnDelay, -1, TurnLeft2));
            NotifyStrategy(Notification.Turning);
        }

        private void TurnLeft2()
        {
            StartCoroutine(Turn90.Flash(GetColor(), turnDelay, 1, TurnLeft3));
        }

        private void TurnLeft3()
        {
            StartCoroutine(Turn45.Flash(GetColor(), turnDelay, 1, TurnLeft4));
        }

        private void TurnLeft4()
        {
            SetDirectionLeft();
            SetTransparency(255);
            if (moveAfterTurn)
                StartMoving();
        }

        /// <summary>
        /// A positive x scale is the left-facing orientation.
        /// </summary>
        private void SetDirectionLeft()
        {
            Vector3 ls = Components.transform.localScale;
            ls.x = Mathf.Abs(ls.x);
            Components.transform.localScale = ls;
            Direction = UnitDirection.Left;
            NotifyStrategy(Notification.TurningLeft);
        }
        #endregion

        #region MOVING
        /// <summary>
        /// Engine pitch animation used for the stuck-engine whine and its wind-down.
        /// </summary>
        private AnimatonFloat animPitch = new AnimatonFloat();
        private float movingTargetX;
        /// <summary>
        /// One unit of fuel is burned per second of driving.
        /// </summary>
        private const float fuelConsumption = 1f, fuelConsumptionTime = 1f;
        private float fuelConsumptionLastTime;

        /// <summary>
        /// Pitch is applied before the moving check so a wind-down started by DoReleaseStuckEngine
        /// finishes after the unit has stopped. Driving stops on empty fuel or once x passes the
        /// target in the heading direction, e.g. facing Left with target 200 it stops at x &lt;=
        /// 200. A tilt steeper than ClimbingAngle, with the sign depending on the heading, triggers
        /// EngineStuck. Fuel is charged when more than a second has passed since the last charge,
        /// so the first frame after an idle spell charges immediately.
        /// </summary>
        private void Update_Moving()
        {
            if (animPitch.IsAnimating)
                audioPlayer.Source.pitch = animPitch.Actual;

            if (speedVector == Vector2.zero)
                return;

            if (Fuel.Value <= 0)
            {
                StopMoving();
                return;
            }
            if ((Direction == UnitDirection.Left && transform.localPosition.x <= movingTargetX) ||
                (Direction == UnitDirection.Right && transform.localPosition.x >= movingTargetX))
            {
                StopMoving();
                return;
            }
            float z = transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z;
            if (Direction == UnitDirection.Right && z > ClimbingAngle ||
               (Direction == UnitDirection.Left && z < -ClimbingAngle))
                EngineStuck();

            // The local speed vector is rotated by the tilt so that the unit drives along the
            // slope, not horizontally.
            Vector2 appliedForceInTransformSpace = Quaternion.AngleAxis(transform.eulerAngles.z, Vector3.forward) * speedVector;
            body.velocity = new Vector2(appliedForceInTransformSpace.x, appliedForceInTransformSpace.y);
            ExecuteMoving();
            NotifyStrategy(Notification.Moving);
            if (Time.time - fuelConsumptionLastTime > fuelConsumptionTime)
            {
                AdjustFuel(-fuelConsumption);
                fuelConsumptionLastTime = Time.time;
            }
        }

        /// <summary>
        /// Any direction other than Left, including Turning, gives a positive (rightward) speed.
        /// </summary>
        private void StartMoving()
        {
            if (Direction == UnitDirection.Left)
                speedVector = new Vector2(-UnitDef.Speed, 0);
            else
                speedVector = new Vector2(UnitDef.Speed, 0);
            NotifyStrategy(Notification.StartMoving);
        }

        /// <summary>
        /// Runs every frame while the slope is too steep. It cuts speed to 10, raises the pitch
        /// from 1 to 1.8 over 1 s if not already high, and schedules a single release 5 s later
        /// thanks to the null check.
        /// </summary>
        private void EngineStuck()
        {
            if (Direction == UnitDirection.Turning)
                return;
            if (Direction == UnitDirection.Left)
                speedVector = new Vector2(-10f, 0);
            else
                speedVector = new Vector2(10f, 0);
            NotifyStrategy(Notification.Stuck);
            // Engine stuck sound animation
            if (!animPitch.IsAnimating && audioPlayer.Source.pitch < 1.5f)
                animPitch.StartAnimation(Animaton.AnimType.ConstantTime, 1f, 1.8f, 1);
            // Release ram
            if (crStuckEngine == null)
                crStuckEngine = StartCoroutine(ReleaseStuckEngine());
        }

        private IEnumerator ReleaseStuckEngine()
        {
            yield return new WaitForSeconds(5);
            DoReleaseStuckEngine();
        }

        /// <summary>
        /// Zeroes speed, ramps the pitch from 1.8 back to 1 over 0.5 s if it was raised, stops
        /// moving and shows the steep-hill note. Move calls this directly as well, so interrupting
        /// a stuck climb with a new order also shows the note.
        /// </summary>
        private void DoReleaseStuckEngine()
        {
            speedVector = new Vector2(0, 0);
            animPitch.StopAnimation();
            if (audioPlayer.Source.pitch > 1)
                animPitch.StartAnimation(Animaton.AnimType.ConstantTime, 1.8f, 1f, 0.5f);
            // Stop
            StopMoving();
            crStuckEngine = null;
            QuickNote.Instance.ShowNote("Battle.SteepHill");
        }

        /// <summary>
        /// Clears the speed vector and fades the engine sound out over 1 second.
        /// </summary>
        public void StopMoving()
        {
            speedVector = Vector2.zero;
            audioPlayer.FadeOut(1);
            NotifyStrategy(Notification.StopMoving);
        }

        /// <summary>
        /// Alpha 0 hides and 255 shows; SetColor applies the colour to every sprite in Components
        /// and Wreckage.
        /// </summary>
        private void SetTransparency(byte value)
        {
            Color32 color = GetColor();
            color.a = value;
            SetColor(color);
        }
        #endregion

        #region PERSISTENT STATS
        /// <summary>
        /// Snapshot of consumables taken by StorePersistent at the end of Setup's stat assignment.
        /// </summary>
        private float Persistent_Strength;
        private float Persistent_Armour;
        private float Persistent_Fuel;
        private float Persistent_Parachute;
        private System.Collections.Generic.List<float> Persistent_Weapon;

        /// <summary>
        /// Ammo is stored per weapon index, in the order of Weapons at the time of the call.
        /// </summary>
        private void StorePersistent()
        {
            Persistent_Strength = Strength.Value;
            Persistent_Armour = Armour.Value;
            Persistent_Fuel = Fuel.Value;
            Persistent_Parachute = Parachute.Value;
            Persistent_Weapon = new System.Collections.Generic.List<float>();
            for (int i = 0; i < Weapons.Count; i++)
            {
                Persistent_Weapon.Add(Weapons[i].Ammo.Value);
            }
        }

        /// <summary>
        /// Relies on StorePersistent having run and on Weapons keeping the same count and order,
        /// since ammo is restored by index.
        /// </summary>
        public void ReloadFromPersistent()
        {
            Strength.Value = Persistent_Strength;
            Armour.Value = Persistent_Armour;
            Fuel.Value = Persistent_Fuel;
            Parachute.Value = Persistent_Parachute;
            for (int i = 0; i < Weapons.Count; i++)
            {
                Weapons[i].Ammo.Value = Persistent_Weapon[i];
            }
        }
        #endregion

        #region STRATEGIES
        /// <summary>
        /// The strategy, command and subscriber lists are created only by InitStrategy, i.e. for AI
        /// units. Player units never touch them because Update_Strategy and NotifyStrategy return
        /// early for those units.
        /// </summary>
        System.Collections.Generic.List<Strategy> strategies;
        System.Collections.Generic.List<Command> commandQueue;
        System.Collections.Generic.List<Action> commandUpdateSubscribers;
        /// <summary>
        /// Null means no command is running and the next queued one may start.
        /// </summary>
        Command activeCommand = null;

        /// <summary>
        /// Builds each strategy by reflection from UnitDef.Strategies, e.g. "Patrol" becomes type
        /// Scorched.Units.AI.PatrolStrategy. An unknown name makes Type.GetType return null and
        /// Activator.CreateInstance throw. Each strategy gets this unit and SendCommand as its
        /// output channel.
        /// </summary>
        private void InitStrategy()
        {
            strategies = new System.Collections.Generic.List<Strategy>();
            commandQueue = new System.Collections.Generic.List<Command>();
            commandUpdateSubscribers = new System.Collections.Generic.List<Action>();
            foreach (string strategy in UnitDef.Strategies)
            {
                string typeName = "Scorched.Units.AI." + strategy + "Strategy";
                System.Type objectType = System.Type.GetType(typeName);
                Strategy classInstance = (Strategy)System.Activator.CreateInstance(objectType);
                classInstance.Unit = this;
                classInstance.SendCommand = SendCommand;
                strategies.Add(classInstance);
            }
        }

        /// <summary>
        /// Per frame: every strategy updates, then every subscriber callback runs, then at most one
        /// queued command is taken from the front of the queue, and only while the unit is Active
        /// and idle.
        /// </summary>
        private void Update_Strategy()
        {
            if (IsPlayerControlled)
                return;
            for (int i = 0; i < strategies.Count; i++)
            {
                strategies[i].Update();
            }
            for (int i = 0; i < commandUpdateSubscribers.Count; i++)
            {
                commandUpdateSubscribers[i]();
            }
            if (!IsPlayerControlled && Active && activeCommand == null && commandQueue.Count > 0)
            {
                activeCommand = commandQueue[0];
                commandQueue.Remove(activeCommand);
                StartCoroutine(ExecuteActiveCommand());
            }
        }

        /// <summary>
        /// Hit, kill and box statistics are counted for every unit, including the player's; only AI
        /// units forward the notification to their strategies.
        /// </summary>
        public void NotifyStrategy(Notification notification, Vector3 position = new Vector3())
        {
            if (notification == Notification.HitUnit)
                StatHits++;
            else if (notification == Notification.DestroyedUnit)
                StatKills++;
            else if (notification == Notification.DestroyedBox)
                StatBoxes++;
            
            if (IsPlayerControlled)
                return;
            for (int i = 0; i < strategies.Count; i++)
            {
                strategies[i].Notify(notification, position);
            }
        }

        IEnumerator ExecuteActiveCommand()
        {
            // The one-frame wait lets a command's update subscriptions take effect before it
            // executes; a unit that died meanwhile skips execution.
            yield return null; // Because of subscription delay
            if (Alive)
                activeCommand.Execute();
        }

        /// <summary>
        /// Calls for a command other than the active one are ignored. The slot is freed after 1
        /// second, which spaces out consecutive commands.
        /// </summary>
        public void ClearActiveCommand(Command command)
        {
            if (activeCommand == command)
                StartCoroutine(DoClearActiveCommand());
        }

        IEnumerator DoClearActiveCommand()
        {
            yield return new WaitForSeconds(1);
            activeCommand = null;
        }

        /// <summary>
        /// Binds the command to this unit and appends it to the end of the queue, so commands run
        /// first in, first out.
        /// </summary>
        public void SendCommand(Command command)
        {
            command.Unit = this;
            commandQueue.Add(command);
        }

        /// <summary>
        /// Duplicate subscriptions are ignored, so each callback runs at most once per frame.
        /// </summary>
        public void SubscibeForUpdate(Action action)
        {
            if (!commandUpdateSubscribers.Contains(action))
                commandUpdateSubscribers.Add(action);
        }

        public void UnsubscribeForUpdate(Action action)
        {
            if (commandUpdateSubscribers.Contains(action))
                commandUpdateSubscribers.Remove(action);
        }
        #endregion
    }
}
