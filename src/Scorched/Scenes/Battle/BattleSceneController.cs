/*
 * Runs the battle scene. StartScene builds the level world and the turn controller, StartBattle
 * drops units and starts the statistics, and two chained coroutines finish the opening and set
 * Ongoing. From then on, Update routes input each frame and watches the objective result. Aiming
 * on a player unit takes priority over camera panning, and panning over single and double clicks;
 * these handlers share panPosition, activeUnit and the stationary press position and time. Every
 * horizontal camera move goes through CameraPan, which clamps the camera to the ground width and
 * shifts the sun, stars, clouds and landscape by smaller fractions for parallax. When the
 * objective leaves Ongoing, input stops, time slows and evaluation waits on the shop form;
 * InitResultFoil then picks the defeat, promotion, booty or victory screens, while BattleStat
 * gathers named values into a JSON report.
 */
using Newtonsoft.Json.Linq;
using CyviLin.UI;
using CyviLin.Util;
using Scorched.Audio;
using Scorched.Communication;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Evaluate;
using Scorched.Core.Player;
using Scorched.Scenes.Battle.Admin;
using Scorched.Scenes.Battle.Control;
using Scorched.Units;
using Scorched.Units.Armament;
using Scorched.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Scorched.Scenes.Battle
{
    public class BattleSceneController : SceneController
    {
        #region Public Members

        /// <summary>
        /// View object of player
        /// </summary>
        public Camera OverviewCamera = null;

        /// <summary>
        /// Weapon view object of player
        /// </summary>
        public Camera WeaponCamera = null;

        /// <summary>
        /// View Object for sprite generation
        /// </summary>
        public Background Background = null;

        /// <summary>
        /// Draws the landscape onto the screen
        /// </summary>
        public Landscape Landscape = null;

        /// <summary>
        /// Keeps the sprites moving
        /// </summary>
        public Wind Wind = null;

        /// <summary>
        /// The sun moves according to time
        /// </summary>
        public Sun Sun = null;

        /// <summary>
        /// Complete collection of units generated in current battle
        /// </summary>
        public UnitManager UnitManager = null;

        /// <summary>
        /// Controller of clouds spreading in the sky
        /// </summary>
        public CloudManager CloudManager = null;

        /// <summary>
        /// If this is a night level, stars will shine above
        /// </summary>
        public StarManager StarManager = null;

        /// <summary>
        /// Where all special weapons come from, with various consequence. Has several chance of generateing some useful weapon to player.
        /// The boxes fell down randomly interval to generate times later on.
        /// </summary>
        public BoxManager BoxManager = null;

        /// <summary>
        /// Time spent on the battle view, might have limit.
        /// </summary>
        public Timer Timer = null;

        /// <summary>
        /// Dashboard at the bottom of the screen.
        /// </summary>
        public Dashboard Dashboard = null;

        /// <summary>
        /// Change of terrian under the Controlled Mode
        /// </summary>
        public AdminGround AdminGround = null;

        /// <summary>
        /// A white full screen, used mainly to unblock player's touch
        /// </summary>
        public CanvasGroup EndBattleFoil = null;

        /// <summary>
        /// Booty foil, shows booties player gets after the battle
        /// </summary>
        public BootyBoxFoil BootyFoil = null;

        /// <summary>
        /// Initialized with the result and booty in InitResultFoil, and runs the defeat and victory
        /// sequences.
        /// </summary>
        public ResultFoil ResultFoil = null;

        /// <summary>
        /// Shown only on the first battle; StartScene hands StartBattle to its Display call and
        /// clears the one-time flag.
        /// </summary>
        public HelpFoil HelpFoil = null;

        /// <summary>
        /// Forn indicating a promotion
        /// </summary>
        public PromotionForm PromotionForm = null;

        /// <summary>
        /// Its Nagging call gates mission evaluation at battle end, and the evaluation runs as its
        /// callback.
        /// </summary>
        public ShopForm ShopForm = null;

        /// <summary>
        /// Hidden when the battle ends, so no turn can be passed afterwards.
        /// </summary>
        public ImageFader PassTurnButton = null;

        public ChallengeText ChallengeText = null;

        /// <summary>
        /// Handed to Objective.Initialize when the battle starts.
        /// </summary>
        public BattleProgress BattleProgress = null;

        /// <summary>
        /// The order and pace battle goes
        /// </summary>
        public BattleController Controller
        {
            get;
            set;
        }

        /// <summary>
        /// Repots after the battle
        /// </summary>
        public BattleStat BattleStat
        {
            get;
            set;
        }

        #endregion Public Members

        #region Private Member

        /// <summary>
        /// The original origin position of camera, used to restore the camera from aiming zoom
        /// </summary>
        private Vector3 cameraOrigPos;

        /// <summary>
        /// The zooming action during aiming
        /// </summary>
        private AnimatonVector3 animAimZoomPos = new AnimatonVector3();

        /// <summary>
        /// The zooming action during aiming
        /// </summary>
        private AnimatonFloat animAimZoomSize = new AnimatonFloat();

        /// <summary>
        /// Screen position where the current press or touch began; aiming and zoom decisions
        /// measure drift from it rather than from the previous frame.
        /// </summary>
        private Vector2 stationaryPos;

        /// <summary>
        /// Level time of that press, compared with Config.AimZoomStationaryWaiting to decide when a
        /// held press zooms in.
        /// </summary>
        private float stationaryStart;

        /// <summary>
        /// True from the start of an aim zoom until the return animation finishes, so a new zoom
        /// cannot start midway.
        /// </summary>
        private bool animateAimZoom;

        /// <summary>
        /// Duration in seconds of both the zoom-in and the zoom-back animations.
        /// </summary>
        private const float animAimTime = 0.4f;

        /// <summary>
        /// Player unit being aimed, set by a press on it and cleared on release; while it is
        /// non-null an aim gesture is in progress.
        /// </summary>
        private Unit activeUnit;

        /// <summary>
        /// Last screen sample of a drag; Vector3.zero marks that no drag is under way, so the first
        /// sample of a drag only records a position and moves nothing.
        /// </summary>
        private Vector3 panPosition = Vector3.zero;

        /// <summary>
        /// Pending delayed redraw of the admin ground; it is restarted on each drag frame, so
        /// redrawing waits until dragging pauses.
        /// </summary>
        private Coroutine crDraw;

        /// <summary>
        /// Set only after the opening sequence completes and cleared once a result is reached;
        /// Update ignores everything while it is false.
        /// </summary>
        private bool Ongoing
        {
            get;
            set;
        }

        /// <summary>
        /// Click
        /// </summary>
        private bool ClickChecked;

        /// <summary>
        /// Screen position of the press that CheckClick handled, reused by OnDoubleClick.
        /// </summary>
        private Vector3 ClickPosition;

        /// <summary>
        /// Running while the double-click window is open after a background click; a second click
        /// while it is non-null counts as a double click.
        /// </summary>
        private Coroutine crWaitForDoubleClick;

        #endregion Private Member

        #region Initialize and start

        /// <summary>
        /// InitScene and RefreshScene do nothing for this scene; setup happens in SelfInitScene and
        /// StartScene.
        /// </summary>
        public override void InitScene()
        {
        }

        public override void SelfInitScene()
        {
            // Replaces the active mission with the default one, then makes sure it has a unit and
            // a player identity so the scene can start on its own.
            Session.Instance.ActiveMission = CareerMission.Default;
            if (Session.Instance.ActiveMission.Player.Units.Count == 0)
            {
                // A mission with no units gets one tank, so DropUnits and the player's opening
                // zoom have a unit to work with.
                Session.Instance.ActiveMission.Player.Units.Add(UnitManager.PurchaseUnit(UnitType.Tank));
            }

            if (Session.Instance.ActiveMission.Player.Name == null)
            {
                // An unnamed player gets a fixed default name and the Private rank.
                Session.Instance.ActiveMission.Player.Name = "Alex";
                Session.Instance.ActiveMission.Player.Rank = Rank.Private;
            }
        }

        public override void RefreshScene()
        {
        }

        public override void StartScene()
        {
            Events.OpenScene("Battle");
            Events.ReportEvent("Balance", Session.Instance.ActiveMission.Player.Stash);

            // Pooled prefabs are registered first, ahead of all of the level setup below.
            IntroducePrefabs();

            // Update slows time to 0.2 when a battle ends, so the scale is reset to normal here.
            Time.timeScale = 1f;
            EndBattleFoil.gameObject.SetActive(true);
            // The end foil is active but lets touches through until InitResultFoil makes it block
            // them.
            EndBattleFoil.blocksRaycasts = false;
            BootyFoil.gameObject.SetActive(true);
            this.ResultFoil.gameObject.SetActive(true);
            this.HelpFoil.gameObject.SetActive(true);
            ChallengeText.gameObject.SetActive(true);

            // The battle must be initiated on the mission before ActiveLevel is read.
            Session.Instance.ActiveMission.InitiateBattle();
            Level level = Session.Instance.ActiveMission.ActiveLevel;

            // Initialize all
            Ground.Instance.InitGround(level.Ground);
            Background.DrawBackground(level);
            Landscape.Init(level);
            AdminGround.InitGround();
            Wind.Create(level.Wind.MinimumSpeed, level.Wind.MaximumSpeed, level.Wind.Direction);
            CloudManager.StartManager(level.Clouds.Count);
            StarManager.StartManager(level.Stars, Landscape.Width);
            BoxManager.InitManager(level.Boxes);

            // Levels with no star data get daylight; any non-null star data gives night lighting.
            if (level.Stars == null)
            {
                Sun.SetDaylight();
            }
            else
            {
                Sun.SetNightLight();
            }

            // Built here but not started until PlayReporting, after the opening sequence.
            Controller = BattleController.Create(level.Order, level.TurnLength);

            // Rnd is reset after the world is built and before StartBattle drops the units.
            Rnd.ResetSeed();

            // The flag is cleared and saved as soon as the help foil is shown, so it does not
            // appear again even if this battle is left early.
            if (LocalData.Instance.BattleHelpFoilNeeded)
            {
                this.HelpFoil.Display(StartBattle);
                LocalData.Instance.BattleHelpFoilNeeded = false;
                LocalData.Instance.Save(userSpecific: false);
            }
            else
            {
                StartBattle();
            }
        }

        private void StartBattle()
        {
            Level level = Session.Instance.ActiveMission.ActiveLevel;
            // Each battle gets fresh statistics and a fresh start time; the turn length is
            // recorded only for timed battles, where it applies.
            BattleStat = new BattleStat();
            BattleStat.Report("Order", level.Order.ToString());
            BattleStat.Report("Level", Session.Instance.ActiveMission.LevelIndex);
            if (level.Order == BattleOrder.Timed)
            {
                BattleStat.Report("TurnLength", level.TurnLength);
            }

            // The objective must exist before PlayChallenge reads Objective.Instance.
            Objective.Initialize(BattleProgress, Session.Instance.ActiveMission.ChallengeType);

            UnitManager.DropUnits(level);
            // The box manager starts only when the player unit's opening zoom-out invokes its
            // callback.
            UnitManager.PlayerUnit.ZoomOut(50, 3f, () =>
            {
                BoxManager.StartManager();
            });

            // Starts the timed opening: 1 s to the challenge text, then 2.5 s more to the turn
            // controller, about 3.5 s of scaled time in all.
            StartCoroutine(PlayChallenge());
        }

        private IEnumerator PlayChallenge()
        {
            yield return new WaitForSeconds(1f);

            ChallengeText.Animate(Objective.Instance.Challenge.Type);

            // Chained rather than started in parallel, so the reporting delay counts from the
            // moment the challenge text begins.
            StartCoroutine(PlayReporting());
        }

        private IEnumerator PlayReporting()
        {
            yield return new WaitForSeconds(2.5f);

            AudioController.Instance.PlaySound(Sound.voice_hereiam, Sound.voice_okiamhere);

            UnitManager.ActivateParachutes();

            // The turn controller starts only here, after the parachutes are activated.
            Controller.Start();

            Objective.Instance.LevelStarted();

            QuickNote.Instance.ShowNote(Objective.Instance.Challenge.Pitch, 0f);

            // Enables Update's input and result handling; nothing before this point reacts to the
            // player.
            Ongoing = true;
        }

        #endregion Initialize and start

        private void Update()
        {
            // Nothing runs before the opening sequence ends or after the result has been handled.
            if (!Ongoing)
            {
                return;
            }

            // Input is processed even in slow motion, but the result check below runs only at
            // normal speed.
            Update_Interaction();

            // The result is checked only at a time scale of 1, within floating tolerance, so
            // slowed or paused states never end the battle.
            if (!Mathf.Approximately(Time.timeScale, 1f))
            {
                return;
            }

            if (Objective.Instance.Result == Result.Ongoing)
            {
                // Me sit and wait
            }
            else
            {
                // End handling runs once: Ongoing is cleared first, which stops both input and
                // this check on later frames.
                Ongoing = false;
                QuickNote.Instance.Hide(true);
                Time.timeScale = 0.2f;
                PassTurnButton.gameObject.SetActive(false);
                UnitManager.ShutdownAllUnit();
                // Mission evaluation waits until the shop form's nagging step calls back.
                ShopForm.Nagging(() => Session.Instance.ActiveMission.EvaluateBattle());
            }
        }

        /// <summary>
        /// Projectile the camera may follow; aiming, panning or a minimap click turns following
        /// off, and a shot for which Shoot returns false turns it back on.
        /// </summary>
        public Projectile FollowedProjectile
        {
            get;
            set;
        }

        /// <summary>
        /// Main interaction controller for battle
        /// </summary>
        private void Update_Interaction()
        {
            // Priority order: an aim gesture on a player unit wins, then a pan, and only a frame
            // with neither is checked as a click.
            if (!CheckAiming())
            {
                if (CheckPan())
                {
                    StopProjectileFollowing();
                }
                else
                {
                    CheckClick();
                }
            }
            else
            {
                StopProjectileFollowing();
            }

            // While the aim zoom animates, its values override the camera every frame.
            if (animAimZoomSize.IsAnimating)
            {
                Camera.main.orthographicSize = animAimZoomSize.Actual;
            }

            if (animAimZoomPos.IsAnimating)
            {
                var pos = Camera.main.transform.position;
                pos.y = animAimZoomPos.Actual.y;
                Camera.main.transform.position = pos;

                // X goes through CameraPan rather than being set directly, so clamping and the
                // parallax layers stay in step; passing current minus target lands on the target,
                // e.g. camera at 100 and target 40 give delta 60 and a new x of 40.
                CameraPan(pos.x - animAimZoomPos.Actual.x);
            }
        }

        private void CheckClick()
        {
            // A press is handled once: ClickChecked latches on its first frame and resets only
            // when no touch or mouse button is down.
            if (Input.touchCount > 0 || (Input.GetMouseButton(0) && IsMouseInView()))
            {
                if (!ClickChecked)
                {
                    // A press that starts over UI is consumed, so it cannot also act on the world.
                    if (EventSystem.current.IsPointerOverGameObject())
                    {
                        ClickChecked = true;
                        return;
                    }

                    if (Input.touchCount > 0)
                    {
                        ClickPosition = Input.GetTouch(0).position;
                    }
                    else
                    {
                        ClickPosition = Input.mousePosition;
                    }

                    // While any form is open, a press only closes forms when it misses every Form
                    // collider, and never reaches the minimap or the world; panPosition is reset
                    // so the press does not drag from a stale sample.
                    if (IsAnyFormActive)
                    {
                        // Click outside form boundary, close form
                        var hit = RaycastForCollider(ClickPosition, "Form");
                        if (hit == default(RaycastHit2D))
                        {
                            CloseAllForm();
                        }

                        ClickChecked = true;
                        panPosition = Vector3.zero;
                        return;
                    }

                    var thisHit = RaycastForCollider(ClickPosition, "Minimap");
                    if (thisHit != default(RaycastHit2D))
                    {
                        OnClickMinimap();

                        ClickChecked = true;
                        return;
                    }

                    // Background and box hits count toward double clicks; the window coroutine is
                    // started on every such click, so a click within Config.DoubleClickGap of the
                    // previous one triggers OnDoubleClick.
                    thisHit = RaycastForCollider(ClickPosition, "Background", "Box");
                    if (thisHit != default(RaycastHit2D))
                    {
                        if (crWaitForDoubleClick != null)
                        {
                            OnDoubleClick();
                        }

                        crWaitForDoubleClick = StartCoroutine(WaitForDoubleClick());
                        ClickChecked = true;
                        return;
                    }
                }
            }
            else
            {
                ClickChecked = false;
            }
        }

        private IEnumerator WaitForDoubleClick()
        {
            // WaitForSeconds uses scaled time, so the gap stretches while the battle is slowed.
            yield return new WaitForSeconds(Config.DoubleClickGap);

            crWaitForDoubleClick = null;
        }

        private void OnDoubleClick()
        {
            // Subtracting the ground's x gives Move a position relative to the ground; e.g. world
            // x 300 with the ground at -100 gives 400.
            var touchPos = Camera.main.ScreenToWorldPoint(ClickPosition);
            UnitManager.PlayerUnit.Move(touchPos.x - Ground.Instance.transform.position.x);

            crWaitForDoubleClick = null;
        }

        private void OnClickMinimap()
        {
            // A minimap click drops projectile following and moves the camera back to the player
            // unit.
            StopProjectileFollowing();
            UnitManager.PlayerUnit.CameraToUnit();
        }

        public void OnClickPassTurn()
        {
            // Passes the turn by telling the scene's battle controller to move on.
            SceneController.Instance< BattleSceneController>().Controller.Next(true);
        }

        /// <summary>
        /// Check the panning move
        /// </summary>
        private bool CheckPan()
        {
            // Returns false only when both displacement components are zero; otherwise it returns
            // true, and Update_Interaction then skips click handling.
            var panning = false;

            // Camera displacement
            var cameraDisplace = Vector2.zero;

            // Stays default when the keyboard branch runs, which is how the pointer-specific
            // handling below is skipped.
            Vector3 touch = default(Vector3);

            if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                touch = Input.GetTouch(0).position;
                // The first moved frame only records the position; later frames yield the
                // world-space change since the previous frame.
                if (panPosition == Vector3.zero)
                {
                    panPosition = touch;
                }
                else
                {
                    // The delta is taken in world units, so a drag covers the same ground at any
                    // zoom.
                    var delta = Camera.main.ScreenToWorldPoint(touch) - Camera.main.ScreenToWorldPoint(panPosition);
                    cameraDisplace.x = delta.x;
                    cameraDisplace.y = delta.y;
                    panPosition = touch;
                }
            }
            else if (Input.GetMouseButton(0) && IsMouseInView())
            {
                touch = Input.mousePosition;
                if (panPosition == Vector3.zero)
                {
                    panPosition = touch;
                }
                else
                {
                    var delta = Camera.main.ScreenToWorldPoint(touch) - Camera.main.ScreenToWorldPoint(panPosition);
                    cameraDisplace.x = delta.x;
                    cameraDisplace.y = delta.y;
                    panPosition = touch;
                }
            }
            else
            {
                // Keyboard axes: the step scales with orthographicSize, so a zoomed-out camera
                // pans proportionally faster; with no key pressed both components are zero and the
                // method returns false below.
                panning = true;
                panPosition = Vector3.zero;
                cameraDisplace.x = Input.GetAxis("Horizontal") * Camera.main.orthographicSize / Config.CameraSpeedByKey;
                cameraDisplace.y = Input.GetAxis("Vertical") * Camera.main.orthographicSize / Config.CameraSpeedByKey;
            }

            // The weapon roller stops whenever a frame has no vertical movement.
            if (cameraDisplace.y == 0)
            {
                this.Dashboard.WeaponSelector.Rolling = false;
                if (cameraDisplace.x == 0)
                {
                    return false;
                }
            }

            // Only keyboard input pans here; the sign is negated because CameraPan subtracts its
            // delta, so a positive Horizontal axis moves the camera right.
            if (panning)
            {
                CameraPan(-cameraDisplace.x);
                if (cameraDisplace.y != 0)
                {
                    RollerPan(cameraDisplace.y);
                }
            }

            // Pointer drags act on what lies under the pointer: background or box drags the view,
            // the roller spins weapons, and a ground point is moved in admin mode.
            if (touch != default(Vector3))
            {
                var hit = RaycastForCollider(touch, "Background", "Box");
                if (hit != default(RaycastHit2D) && cameraDisplace.x != 0)
                {
                    // Here the delta is passed unnegated so the view follows the finger: dragging
                    // right gives a positive delta and moves the camera left.
                    CameraPan(cameraDisplace.x);
                }

                hit = RaycastForCollider(touch, "Roller");
                if (hit != default(RaycastHit2D) && cameraDisplace.y != 0)
                {
                    RollerPan(cameraDisplace.y);
                }
                else
                {
                    this.Dashboard.WeaponSelector.Rolling = false;
                }

                hit = RaycastForCollider(touch, "GroundPoint");
                if (hit != default(RaycastHit2D))
                {
                    GroundPointPan(hit.collider.gameObject, cameraDisplace);
                }
            }

            return true;
        }

        public bool CameraPan(float delta)
        {
            // No panning while the player unit reports it is zooming out, and callers get false.
            if (this.UnitManager.PlayerUnit.IsZoomingOut)
            {
                return false;
            }

            var camPos = Camera.main.transform.position;

            // All four hold the camera's x before the move; after the move each becomes the
            // distance moved, used for the parallax shifts below.
            float cloudOffset = camPos.x, starOffset = camPos.x, sun = camPos.x, landscape = camPos.x;
            camPos.x -= delta;
            // orthographicSize times aspect is half the visible width, so the camera centre is
            // clamped to keep the view inside the ground; e.g. ground width 4000, size 350 and
            // aspect 16:9 give a half-width of 622 and a range of -1378 to 1378.
            int edge = -Ground.Instance.Width / 2 + (int)(Camera.main.orthographicSize * Camera.main.aspect);
            if (camPos.x < edge)
            {
                camPos.x = edge;
            }
            else if (camPos.x > -edge)
            {
                camPos.x = -edge;
            }

            if (cloudOffset == camPos.x)
            {
                //All sprites will have the same offset, must not move.
                return false;
            }

            cloudOffset -= camPos.x;
            starOffset -= camPos.x;
            landscape -= camPos.x;
            sun -= camPos.x;
            Camera.main.transform.position = camPos;

            // Layers shift by the moved distance divided by 50, 50, 20 and 10, so the landscape
            // shifts most; e.g. a camera move from 0 to -100 shifts sun and stars by 2, clouds by
            // 5 and the landscape by 10.
            camPos = Sun.transform.localPosition;
            camPos.x += sun / 50f;
            Sun.transform.localPosition = camPos;

            camPos = StarManager.transform.localPosition;
            camPos.x += starOffset / 50f;
            StarManager.transform.localPosition = camPos;

            camPos = CloudManager.transform.localPosition;
            camPos.x += cloudOffset / 20f;
            CloudManager.transform.localPosition = camPos;

            camPos = Landscape.transform.localPosition;
            camPos.x += landscape / 10f;
            Landscape.transform.localPosition = camPos;

            return true;
        }

        private void RollerPan(float delta)
        {
            // A positive vertical delta rolls the weapon selector up; Rolling stays on until a
            // frame without vertical movement clears it in CheckPan.
            this.Dashboard.WeaponSelector.Up = delta > 0;
            this.Dashboard.WeaponSelector.Rolling = true;
        }

        /// <summary>
        /// In Admin mode.
        /// </summary>
        private void GroundPointPan(GameObject obj, Vector2 delta)
        {
            // Admin ground editing: the dragged object moves by the pointer's world delta for this
            // frame.
            var pos = obj.transform.localPosition;

            var gp = obj.GetComponent<GroundPoint>();
            if (gp != null)
            {
                // The first and last ground points keep their x and move only vertically, so the
                // ground keeps its full width.
                if (gp.Index != 0 && gp.Index != AdminGround.ControlPointCount - 1)
                {
                    pos.x += delta.x;
                }
            }
            else
            {
                pos.x += delta.x;
            }
            pos.y += delta.y;
            obj.transform.localPosition = pos;

            // Drawing control
            if (gp != null)
            {
                // Restarting the pending redraw each drag frame means the ground is redrawn 0.25 s
                // after dragging pauses, not on every frame.
                if (crDraw != null)
                {
                    StopCoroutine(crDraw);
                }

                crDraw = StartCoroutine(DrawAdminGround());
            }

            var gcp = obj.GetComponent<GroundControlPoint>();
            var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            var ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            // Moving a control handle also moves its sibling, placed from the base point and this
            // handle: Ctrl uses Bezier.LineReflection and no modifier uses Bezier.PointReflection.
            // Ctrl wins when both keys are held, and Shift alone leaves the sibling where it is,
            // so the two handles can be set independently.
            if (gcp != null)
            {
                if (ctrl)
                {
                    gcp.Sibling.transform.position = Bezier.LineReflection(gcp.BasePoint.transform.position, gcp.transform.position);
                }
                else if (!shift)
                {
                    gcp.Sibling.transform.position = Bezier.PointReflection(gcp.BasePoint.transform.position, gcp.transform.position);
                }

                if (crDraw != null)
                {
                    StopCoroutine(crDraw);
                }

                crDraw = StartCoroutine(DrawAdminGround());
            }
        }

        private IEnumerator DrawAdminGround()
        {
            yield return new WaitForSeconds(0.25f);
            AdminGround.DrawGround();
            // Cleared so the next drag knows no redraw is pending.
            crDraw = null;
        }

        /// <summary>
        /// Check aiming for unit
        /// </summary>
        private bool CheckAiming()
        {
            // Touch is checked first; when it reports aiming, mouse aiming is not evaluated that
            // frame.
            return CheckTouchAiming() || CheckClickAiming();
        }

        private bool CheckClickAiming()
        {
            // While the button is held, the first frame hit-tests for a unit, and later frames
            // either zoom in on a still press or aim at the pointer; release fires.
            if (Input.GetMouseButton(0))
            {
                var mousePos = (Vector2)Input.mousePosition;
                if (activeUnit == null)
                {
                    stationaryPos = mousePos;
                    stationaryStart = Time.timeSinceLevelLoad;

                    var pos = (Vector2)Camera.main.ScreenToWorldPoint(mousePos);
                    // A zero direction makes the raycast a point test at the pointer's world
                    // position.
                    var hit = Physics2D.Raycast(pos, Vector2.zero);
                    if (hit.collider != null && hit.transform.tag == "Unit")
                    {
                        activeUnit = hit.transform.GetComponent<Unit>();
                        // Only a living, player-controlled unit starts aiming; anything else
                        // clears activeUnit and leaves the press to panning and clicking.
                        if (activeUnit.IsPlayerControlled && activeUnit.Alive)
                        {
                            return true;
                        }
                    }
                    activeUnit = null;
                    return false;
                }
                // Drift is measured from the press start, not from the last frame: staying within
                // 1 pixel longer than Config.AimZoomStationaryWaiting starts the zoom once, and
                // any farther position aims at the pointer.
                if (Vector2.Distance(mousePos, stationaryPos) <= 1f)
                {
                    if ((Time.timeSinceLevelLoad - stationaryStart > Config.AimZoomStationaryWaiting) && !animateAimZoom)
                    {
                        animateAimZoom = true;
                        cameraOrigPos = Camera.main.transform.position;
                        this.animAimZoomSize.StartAnimation(Animaton.AnimType.ConstantTime, Camera.main.orthographicSize, Config.AimZoomCameraSize, animAimTime, null);
                        this.animAimZoomPos.StartAnimation(Animaton.AnimType.ConstantTime, cameraOrigPos, activeUnit.transform.position, animAimTime, null);
                    }
                }
                else
                {
                    // Aiming stops any running zoom animation where it is, leaving the camera at
                    // its current zoom.
                    activeUnit.Weaponry.Aim(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                    this.animAimZoomSize.StopAnimation();
                    this.animAimZoomPos.StopAnimation();
                }

                return true;
            }
            // Release after aiming fires, with Shift passed to Shoot; if Shoot returns false, the
            // followed projectile gets the camera.
            if (activeUnit != null)
            {
                if (!activeUnit.Weaponry.Shoot(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    if (FollowedProjectile != null)
                    {
                        FollowedProjectile.FollowedByCamera = true;
                    }
                }

                // Returns the camera from any aim zoom to its pre-zoom position.
                StopAimZoomAndReturn();
            }

            activeUnit = null;
            return false;
        }

        private bool CheckTouchAiming()
        {
            if (Input.touchCount <= 0)
            {
                return false;
            }

            var touchPos = Input.GetTouch(0).position;

            // Began performs the same unit hit test as the mouse path and records the drift
            // origin.
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                stationaryPos = touchPos;
                stationaryStart = Time.timeSinceLevelLoad;

                var pos = (Vector2)Camera.main.ScreenToWorldPoint(touchPos);
                var hit = Physics2D.Raycast(pos, Vector2.zero);
                if (hit.collider != null && hit.transform.tag == "Unit")
                {
                    activeUnit = hit.transform.GetComponent<Unit>();
                    // Only a living, player-controlled unit starts aiming, as with the mouse.
                    if (activeUnit.IsPlayerControlled && activeUnit.Alive)
                    {
                        return true;
                    }
                }
                activeUnit = null;
            }

            if (activeUnit != null)
            {
                switch (Input.GetTouch(0).phase)
                {
                    case TouchPhase.Stationary:
                        // Touch allows 10 pixels of drift, not 1, before a hold stops counting as
                        // still.
                        if ((Time.timeSinceLevelLoad - stationaryStart > Config.AimZoomStationaryWaiting) && !animateAimZoom && (Vector2.Distance(touchPos, stationaryPos) <= 10f))
                        {
                            animateAimZoom = true;
                            cameraOrigPos = Camera.main.transform.position;
                            this.animAimZoomSize.StartAnimation(Animaton.AnimType.ConstantTime, Camera.main.orthographicSize, Config.AimZoomCameraSize, animAimTime, null);
                            this.animAimZoomPos.StartAnimation(Animaton.AnimType.ConstantTime, cameraOrigPos, activeUnit.transform.position, animAimTime, null);
                        }
                        return true;

                    case TouchPhase.Moved:
                        // Moves under 10 pixels from the start neither aim nor stop the zoom, so
                        // finger jitter is ignored.
                        if (Vector2.Distance(touchPos, stationaryPos) >= 10f)
                        {
                            activeUnit.Weaponry.Aim(Camera.main.ScreenToWorldPoint(touchPos));
                            this.animAimZoomSize.StopAnimation();
                            this.animAimZoomPos.StopAnimation();
                        }
                        return true;

                    case TouchPhase.Ended:
                        // A second finger down when the first lifts plays the role of Shift in the
                        // mouse path.
                        if (!activeUnit.Weaponry.Shoot(Input.touchCount > 1))
                        {
                            if (FollowedProjectile != null)
                            {
                                FollowedProjectile.FollowedByCamera = true;
                            }
                        }

                        StopAimZoomAndReturn();

                        activeUnit = null;
                        // Falls through to false, so panning and clicking also see the release
                        // frame, as with the mouse.
                        break;
                }
            }

            return false;
        }

        private void StopAimZoomAndReturn()
        {
            if (animateAimZoom)
            {
                // Zooms back to a fixed size of 350, not to the size before zooming;
                // animateAimZoom is cleared only when this animation completes.
                this.animAimZoomSize.StartAnimation(Animaton.AnimType.ConstantTime, Camera.main.orthographicSize, 350f, animAimTime, () =>
                {
                    animateAimZoom = false;
                });
                // The position returns to the camera position saved when the zoom started.
                this.animAimZoomPos.StartAnimation(Animaton.AnimType.ConstantTime, Camera.main.transform.position, cameraOrigPos, animAimTime, null);
            }
        }

        private void StopProjectileFollowing()
        {
            if (FollowedProjectile != null)
            {
                FollowedProjectile.FollowedByCamera = false;
            }
        }

        private static void IntroducePrefabs()
        {
            // Each path is registered with the object pool on every StartScene call.
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/Shell");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/BigShell");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/Rocket");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/BigRocket");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/Multihead");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/Bomb");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/ABomb");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/ARocket");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Projectiles/BigARocket");

            ObjectPool.Instance.Introduce("Prefabs/Battle/Box");

            ObjectPool.Instance.Introduce("Prefabs/Battle/Castle");
            ObjectPool.Instance.Introduce("Prefabs/Battle/CastleRock");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Tracker");
            ObjectPool.Instance.Introduce("Prefabs/Battle/SignAvoid");
            ObjectPool.Instance.Introduce("Prefabs/Battle/SignReach");

            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosion");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosions/WFXMR_Explosion");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosions/WFXMR_Explosion_LandMine");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosions/WFXMR_Explosion_Simple");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosions/WFXMR_Explosion_Small");
            ObjectPool.Instance.Introduce("Prefabs/Battle/Explosions/WFXMR_Nuke");

            ObjectPool.Instance.Introduce("Prefabs/Battle/BootyCard");
        }

        public void InitResultFoil(Result result, Booty booty)
        {
            // Both foils get the booty first; the end foil then blocks input to the battle beneath
            // it.
            this.BootyFoil.Init(booty);
            this.ResultFoil.Init(result, booty);
            this.EndBattleFoil.blocksRaycasts = true;

            // Defeat skips both promotion and booty.
            if (result == Result.Failed)
            {
                ResultFoil.StartDefeatSequence();
            }
            else if (Session.Instance.ActiveMission.ActiveLevelData.Promoting && Session.Instance.ActiveMission.Player.Rank < Session.Instance.ActiveMission.ActiveLevelData.Rank)
            {
                // Promotion applies only on levels marked as promoting and only raises the rank,
                // comparing rank values; the booty step waits for the promotion form's callback.
                Session.Instance.ActiveMission.Player.Rank = Session.Instance.ActiveMission.ActiveLevelData.Rank;
                Events.ReportEvent("Promotion", Session.Instance.ActiveMission.Player.Rank.ToString());
                PromotionForm.Show(Session.Instance.ActiveMission.Player.Rank, () =>
                {
                    CheckBooty(booty);
                });
            }
            else
            {
                CheckBooty(booty);
            }
        }

        private void CheckBooty(Booty booty)
        {
            // Booty boxes take precedence; with none, the victory sequence plays directly.
            if (booty.BootyBoxes > 0)
            {
                this.BootyFoil.StartBootySequence();
            }
            else
            {
                ResultFoil.StartVictorySequence();
            }
        }
    }

    /// <summary>
    /// Collects named battle values in a JSON object for reporting; the start time is taken at
    /// construction.
    /// </summary>
    public class BattleStat
    {
        private JObject stat = new JObject();

        public BattleStat()
        {
            Start = DateTime.Now;
        }

        private DateTime Start
        {
            get;
            set;
        }

        public void Report(string name, JToken value)
        {
            // Adds a new key or overwrites an existing one, so the last report for a name wins.
            if (stat[name] == null)
            {
                stat.Add(name, value);
            }
            else
            {
                stat[name] = value;
            }
        }

        public void ReportAggregated(string name, float value = 1f)
        {
            // Sums into a float: a missing name starts at value and later calls add to it; e.g.
            // three calls with the default give 1, 2 and 3.
            if (stat[name] == null)
            {
                stat.Add(name, value);
            }
            else
            {
                stat[name] = stat[name].ToObject<float>() + value;
            }
        }

        public JObject GetReport()
        {
            // Duration is measured from construction, in seconds rounded to two places; e.g.
            // 83.456 s becomes 83.46.
            var dur = DateTime.Now - Start;

            stat.Add("Duration", Math.Round(dur.TotalSeconds, 2));

            // Returns the live object, so later reports change what callers already hold.
            return stat;
        }
    }
}
