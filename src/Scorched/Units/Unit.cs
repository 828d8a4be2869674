/*
 * Core of a battle unit: component wiring and looping engine audio in Awake, configuration from a
 * UnitDef in Setup, and the per-frame Update that drives damage smoke, moving, camera panning and
 * zoom, falling and AI. Setup must run before the first Update because Update reads UnitDef and
 * the consumable Amounts it sets. Damage from crashes, hits and tipping funnels through
 * DamageCalculator, which spends armour before strength and ends in Destroyed when strength runs
 * out. Player-owned units mirror every consumable change to the Dashboard, while AI units receive
 * strategies. Derived unit kinds supply placement, angles, climbing limits and moving visuals
 * through the abstract members.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyviLin.Util;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Audio;
using Scorched.Scenes.Battle;
using Scorched.Units.Armament;
using Scorched.Units.AI;
using Scorched.UI;

namespace Scorched.Units
{
    public abstract partial class Unit : MonoBehaviour, HitHandler
    {
        #region PROPERTIES

        public enum UnitDirection
        {
            Left, Turning, Right
        }
        public int Uid { get; private set; }
        private bool active;
        /// <summary>
        /// Side effects run only when the value is set to true: the overview point pings, and for
        /// the player the voice plays, the dashboard refreshes and the unit is registered as
        /// PlayerUnit. Setting it to false only stores the flag, which is why Awake can set it
        /// before UnitDef exists.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                if (active)
                {
                    OverviewPoint.Ping();
                    if (IsPlayerControlled)
                    {
                        AudioController.Instance.PlaySound(Sound.voice_ready);
                        // The "you're next" note is skipped on the first activation and shown only
                        // while the player's rank is below Lance Corporal.
                        if (!FirstActivate && Session.Instance.ActiveMission.Player.Rank < Core.Player.Rank.Lance_Corporal)
                        {
                            QuickNote.Instance.ShowNote("Battle.YoureNext");
                        }
                        Dashboard.UpdateDashBoard(this);
                        SceneController.Instance<BattleSceneController>().UnitManager.PlayerUnit = this;
                        FirstActivate = false;
                    }
                }
            }
        }
        private bool FirstActivate = true;
        /// <summary>
        /// Turns false inside DamageCalculator once strength is used up; Setup sets it true.
        /// </summary>
        public bool Alive { get; set; }
        /// <summary>
        /// Gates parachute consumption in Falling; Setup starts it false.
        /// </summary>
        public bool ParachuteEnabled { get; set; }
        public Weaponry Weaponry;
        public GameObject Muzzle;
        public ParticleSystem MuzzleSmoke;
        /// <summary>
        /// Components holds the live sprites, which are mirrored for direction and hidden on
        /// destruction, when Wreckage is shown instead.
        /// </summary>
        public GameObject Components;
        public GameObject Wreckage;
        public OverviewPoint OverviewPoint;
        #endregion

        #region STATS

        /// <summary>
        /// StatHits, StatKills and StatBoxes are incremented by NotifyStrategy.
        /// </summary>
        public int StatHits { get; set; }
        public int StatKills { get; set; }
        public int StatBoxes { get; set; }
        public int StatBooty { get; set; }

        #endregion

        #region STATUS

        public UnitDef UnitDef { get; set; }
        private Dashboard Dashboard { get; set; }

        #endregion

        #region VARIABLES

        private AudioPlayer audioPlayer;
        private Rigidbody2D body;

        /// <summary>
        /// Camera pan step applied every frame while non-zero; CameraToUnit sets it to plus or
        /// minus 50 and Update zeroes it when the pan ends.
        /// </summary>
        private float groundMoving = 0;
        /// <summary>
        /// Smoke emission rate at 0% strength; ControlSmoke scales it down linearly to 0 at full
        /// strength.
        /// </summary>
        private const float SmokeDensity = 25f;

        public SmokeControl Smoke;
        /// <summary>
        /// Strength percent captured just before the last damage, used as the starting point of the
        /// post-death smoke fade.
        /// </summary>
        private float strenghtAtDie;

        private AnimatonVector3 animZoomPos = new AnimatonVector3();
        private AnimatonFloat animZoomSize = new AnimatonFloat();
        #endregion

        #region Abstract Methods And Properties
        public abstract Sound EngineSound { get; }
        public abstract bool CanMove { get; }
        public abstract int BaseWidth { get; }
        public abstract float ClimbingAngle { get; }
        public abstract Vector2 WeaponAngleLimits { get; }
        public abstract float ParachuteOpeningSpeed { get; }

        public abstract void InitDerivedUnit();
        public abstract void Place(float x);
        public abstract void SetAngle(float angle);
        public abstract void SetLocalAngle(float angle);
        public abstract float GetLocalAngle();
        public abstract void ExecuteMoving();
        #endregion

        /// <summary>
        /// The body, parachute and dashboard are looked up before InitDerivedUnit so derived code
        /// can use them. The engine audio player loops the unit's EngineSound and is registered
        /// with the AudioController; OnDestroy removes it.
        /// </summary>
        private void Awake()
        {
            Active = false;
            Direction = UnitDirection.Left;
            body = GetComponent<Rigidbody2D>();
            parachute = GetComponentInChildren<Parachute>();
            Dashboard = SceneController.GetGOComponent<Dashboard>("Dashboard");
            Wreckage.SetActive(false);

            audioPlayer = AudioPlayer.CreatePlayer(gameObject);
            audioPlayer.Source.loop = true;
            audioPlayer.Source.clip = AudioController.LoadSound(EngineSound);
            audioPlayer.Volume = AudioController.Instance.SoundVolume;
            audioPlayer.TimeDependant = true;

            audioPlayer.transform.localPosition = Vector3.zero;

            AudioController.Instance.AddExternal(audioPlayer);
            InitDerivedUnit();
        }

        private void OnDestroy()
        {
            AudioController.Instance.RemoveExternal(audioPlayer);
        }

        /// <summary>
        /// Insertion is a percentage of the ground width, e.g. width 2000 and Insertion 25 place
        /// the unit at x 500. Only weapons with Grade above 0 are kept, and a player unit takes
        /// Weapons[0] as active, so it needs at least one. The initial direction is applied without
        /// the turn animation.
        /// </summary>
        public void Setup(UnitDef def)
        {
            Uid = SceneController.GetNextUid;
            
            UnitDef = def;
            Alive = true; ParachuteEnabled = false;
            // Place Unit
            Place(Ground.Instance.Width * UnitDef.Insertion / 100f);
            // Colorize Unit
            SetColor(UnitDef.Color);
            
            Strength = UnitDef.Strength.Clone();
            Armour = UnitDef.Armour;
            Fuel = UnitDef.Fuel;
            Parachute = UnitDef.Parachute;

            // Weapons
            Weapons = new List<Weapon>();
            for (int i = 0; i < UnitDef.Weapons.Count; i++)
            {
                if (UnitDef.Weapons[i].Grade > 0)
                    Weapons.Add(UnitDef.Weapons[i]);
            }
            StorePersistent();
            
            if (IsPlayerControlled)
            {
                ActiveWeapon = Weapons[0];
                Dashboard.UpdateDashBoard(this);
            }
            else
            {
                InitStrategy();
            }

            // Damage
            DamageUpdate();
            // Direction
            if (UnitDef.Direction == UnitDirection.Left)
                SetDirectionLeft();
            else
                SetDirectionRight();
        }

        /// <summary>
        /// Update_Damage and Update_Moving run even after death so the smoke fade and engine stop
        /// can finish; everything else is skipped for dead units. The camera pan stops when
        /// CameraPan reports false or when the camera has passed the unit's x in the direction of
        /// travel.
        /// </summary>
        private void Update()
        {
            Update_Damage();
            Update_Moving();
            if (!Alive)
                return;
            if (animZoomSize.IsAnimating)
                Camera.main.orthographicSize = animZoomSize.Actual;
            if (animZoomPos.IsAnimating)
                Camera.main.transform.position = animZoomPos.Actual;
            if (!Mathf.Approximately(groundMoving, 0))
            {
                if (!SceneController.Instance<BattleSceneController>().CameraPan(groundMoving) ||
                    groundMoving > 0 && Camera.main.transform.position.x - transform.position.x <= 0 ||
                    groundMoving < 0 && Camera.main.transform.position.x - transform.position.x >= 0)
                    groundMoving = 0;
            }
            Update_Falling();

            Update_Strategy();
        }

        #region Colorizing

        /// <summary>
        /// Paints every sprite in both Components and Wreckage so the wreck keeps the unit's colour
        /// until Destroyed greys it.
        /// </summary>
        public void SetColor(Color color)
        {
            SpriteRenderer[] sr;
            sr = Components.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sr.Length; i++)
                sr[i].color = color;
            sr = Wreckage.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i < sr.Length; i++)
                sr[i].color = color;
        }

        /// <summary>
        /// Reads the first sprite in Components as representative of the unit's colour.
        /// </summary>
        public Color32 GetColor()
        {
            return Components.GetComponentInChildren<SpriteRenderer>().color;
        }
        #endregion

        #region Handling Zoom, Focus And Unit Camera Moving
        /// <summary>
        /// Ignored while a pan is in progress; the sign of the 50 step depends on which side of the
        /// unit the camera is.
        /// </summary>
        public void CameraToUnit()
        {
            if (!Mathf.Approximately(groundMoving, 0))
                return;
            // Move to unit
            groundMoving = Camera.main.transform.position.x < transform.position.x ? -50 : 50;
        }

        /// <summary>
        /// Ignored while a zoom is running. Over timeZoomOut seconds the orthographic size animates
        /// from cameraSize to 350 and the camera moves from the unit's position back to its current
        /// position. With a zero duration nothing animates and finished is never invoked.
        /// </summary>
        public void ZoomOut(float cameraSize, float timeZoomOut, Action finished = null)
        {
            if (animZoomSize.IsAnimating)
                return;
            SceneController.Instance<BattleSceneController>().CameraPan(-transform.position.x);
            Vector3 actual = transform.position; actual.z = Camera.main.transform.position.z;
            if (!Mathf.Approximately(timeZoomOut, 0))
            {
                animZoomSize.StartAnimation(Animaton.AnimType.ConstantTime, cameraSize, 350, timeZoomOut, finished);
                animZoomPos.StartAnimation(Animaton.AnimType.ConstantTime,
                    new Vector3(actual.x, actual.y, Camera.main.transform.position.z), Camera.main.transform.position, timeZoomOut);
            }
        }

        /// <summary>
        /// Tracks only the position animation; the size animation runs for the same duration.
        /// </summary>
        public bool IsZoomingOut
        {
            get { return animZoomPos.IsAnimating; }
        }

        public bool IsPlayerControlled
        {
            get { return UnitDef.Owner == Owner.Player; }
        }
        #endregion

        #region Animation
        protected void InitWheels(GameObject[] wheels)
        {
            for (int i = 0; i <= wheels.Length - 1; i++)
            {
                float random = Rnd.Range(0f, 360f);
                wheels[i].transform.eulerAngles = new Vector3(0, 0, random);
            }
        }

        /// <summary>
        /// The angle is negated for right-facing units because their sprites are mirrored, so the
        /// wheels still roll forward.
        /// </summary>
        protected void TurningWheels(GameObject[] wheels, float angle)
        {
            if (Direction == UnitDirection.Right)
                angle *= -1;

            for (int i = 0; i <= wheels.Length - 1; i++)
                wheels[i].transform.eulerAngles += new Vector3(0, 0, angle);
        }
        #endregion

        #region Physics
        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// Ignored once the mission result is decided or the unit is dead. The impact is length
        /// times 200: sinking below y 0 passes 20 for 4000, and a 1.5 s free fall gives 300.
        /// </summary>
        public void Crash(float length)
        {
            if (Core.Evaluate.Objective.Instance.Result != Core.Evaluate.Result.Ongoing)
                return;
            if (!Alive)
                return;
            float damage = length * 200f;
            DamageCalculator(damage);
            SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitCrash");
            if (!Alive)
                Destroyed();
            else
                NotifyStrategy(Notification.UnitCrash);
        }

        /// <summary>
        /// The impact is projectile power times 20 times effectiveness, e.g. power 10 at 0.5 gives
        /// 100. The attacking unit is notified with DestroyedUnit or HitUnit, which raises its
        /// StatKills or StatHits.
        /// </summary>
        public void Hit(Unit unit, Projectile projectile, float effectiveness)
        {
            if (Core.Evaluate.Objective.Instance.Result != Core.Evaluate.Result.Ongoing)
                return;
            if (!Alive)
                return;
            float damage = projectile.GetPower() * 20 * effectiveness;
            DamageCalculator(damage);
            SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitHit");
            if (!Alive)
            {
                // Create Explosion
                Explosion explosion = ObjectPool.Instance.Spawn<Explosion>("WFXMR_Explosion_LandMine", transform);
                explosion.transform.position = transform.position;
                explosion.Ignition(Color.clear);
                unit.NotifyStrategy(Notification.DestroyedUnit, transform.localPosition);
                Destroyed();
            }
            else
            {
                if (IsPlayerControlled)
                    AudioController.Instance.PlaySound(Sound.voice_iamhit, Sound.voice_takingfire);
                unit.NotifyStrategy(Notification.HitUnit, transform.localPosition);
                NotifyStrategy(Notification.UnitHit);
            }
        }

        /// <summary>
        /// A fixed impact of 2, applied every frame while the unit is upside down, so damage
        /// accumulates for as long as it stays flipped.
        /// </summary>
        public void Damage()
        {
            if (Core.Evaluate.Objective.Instance.Result != Core.Evaluate.Result.Ongoing)
                return;
            if (!Alive)
                return;
            float damage = 2;
            DamageCalculator(damage);
            SceneController.Instance<BattleSceneController>().BattleStat.ReportAggregated("UnitDamage");
            if (!Alive)
            {
                // Create Explosion
                Explosion explosion = ObjectPool.Instance.Spawn<Explosion>("WFXMR_Explosion_LandMine", transform);
                explosion.transform.position = transform.position;
                explosion.Ignition(Color.clear);
                AudioController.Instance.PlaySound(Sound.explosion);
                Destroyed();
            }
            else
            {
                NotifyStrategy(Notification.UnitCrash);
            }
        }

        /// <summary>
        /// Armour is treated as at least 1 so the divisions below stay finite. Both losses use the
        /// armour value from before this hit. At armour 5 and above, armour loss is five times the
        /// strength loss. For example, armour 10, modifier 1 and impact 100 give an armour loss of
        /// 50 and a strength loss of 10; since 10 - 50 is not above 1, armour is zeroed. At armour
        /// 2 both losses are 50.
        /// </summary>
        private void DamageCalculator(float impact)
        {
            if (Armour.Value <= 0)
                Armour.Value = 1;

            float armourLoss;
            if (Armour.Value >= 5)
                armourLoss = 5 * impact / (Armour.Value * GetArmourModifier());
            else
                armourLoss = impact / (Armour.Value * GetArmourModifier());

            float strengthLoss = impact / (Armour.Value * GetArmourModifier());

            // Armour
            if (Armour.Value - armourLoss > 1)
            {
                AdjustArmour(-armourLoss);
            }
            else
            {
                AdjustArmour(-Armour.Value);

                if (IsPlayerControlled)
                    Armour.UpdateProgress(Dashboard.Armour);
            }

            // Taken before the strength loss so the post-death smoke fade starts from the pre-hit
            // level.
            strenghtAtDie = Strength.Percent;

            // Strength
            if (Strength.Value - strengthLoss > 0)
            {
                AdjustStrength(-strengthLoss);
            }
            else
            {
                // Alive is cleared before strength is zeroed, so callers check it right after
                // DamageCalculator returns to decide on Destroyed.
                Alive = false;
                AdjustStrength(-Strength.Value);
                OverviewPoint.Die();
            }
            DamageUpdate();
        }

        /// <summary>
        /// Smoke shows only while strength is below maximum, denser the lower the strength.
        /// </summary>
        private void DamageUpdate()
        {
            if (Strength.Value >= Strength.Maximum)
            {
                Smoke.StopSmoke();
            }
            else
            {
                Smoke.StartSmoke();
                ControlSmoke(Strength.Percent);
            }
        }

        /// <summary>
        /// Stops driving, swaps the live sprites for the greyed wreckage and schedules the smoke
        /// fade. If this unit held the turn, play is forced to the next unit before the objective
        /// is told a unit was destroyed.
        /// </summary>
        private void Destroyed()
        {
            StopMoving();
            if (IsPlayerControlled)
                AudioController.Instance.PlaySound(Sound.voice_die);

            Wreckage.SetActive(true);
            Components.SetActive(false);
            SetColor(new Color32(64, 64, 64, 255));
            StartCoroutine(StopSmoke());
            NotifyStrategy(Notification.UnitDestroyed);
            if (Active)
                SceneController.Instance<BattleSceneController>().Controller.Next(forced: true);
            Core.Evaluate.Objective.Instance.UnitDestroyed();
        }

        /// <summary>
        /// After 10 s, animates the smoke percentage from the strength at death up to 100 over 10
        /// s, i.e. emission falls to 0, and then stops the smoke.
        /// </summary>
        private IEnumerator StopSmoke()
        {
            yield return new WaitForSeconds(10);
            animSmoke.StartAnimation(Animaton.AnimType.ConstantTime, strenghtAtDie, 100f, 10, Smoke.StopSmoke);
        }
        #endregion

        private AnimatonFloat animSmoke = new AnimatonFloat();

        private void Update_Damage()
        {
            if (animSmoke.IsAnimating)
                ControlSmoke(animSmoke.Actual);
        }

        /// <summary>
        /// The rate is (100 - percentage) × 25 / 100, e.g. 40% strength gives 15 particles per
        /// second and 100% gives 0.
        /// </summary>
        private void ControlSmoke(float percentage)
        {
            ParticleSystem.EmissionModule em = Smoke.Particles.emission;
            ParticleSystem.MinMaxCurve rate = em.rateOverTime;
            rate.constant = (100f - percentage) * SmokeDensity / 100f;
            em.rateOverTime = rate;
        }

        #region Consumables
        public Amount Armour { get; set; }
        public Amount Strength { get; set; }
        public Amount Fuel { get; set; }
        public Amount Parachute { get; set; }
        public List<Weapon> Weapons { get; set; }
        public Weapon ActiveWeapon { get; set; }

        /// <summary>
        /// The low-armour note appears only when a change crosses 20% downward, e.g. 25 to 18 shows
        /// it and 18 to 10 does not.
        /// </summary>
        public void AdjustArmour(float value)
        {
            float percent = Armour.Percent;
            Armour.Adjust(value);
            if (IsPlayerControlled)
            {
                Armour.UpdateProgress(Dashboard.Armour);
                if (percent > 20 && Armour.Percent <= 20)
                {
                    QuickNote.Instance.ShowNote("Battle.ArmourRunningLow");
                }
            }
        }

        public void AdjustStrength(float value)
        {
            Strength.Adjust(value);
            if (IsPlayerControlled)
                Strength.UpdateProgress(Dashboard.Strength);
        }

        /// <summary>
        /// Units that cannot move never spend fuel; the low-fuel note fires only when fuel crosses
        /// 5% downward.
        /// </summary>
        public void AdjustFuel(float value)
        {
            if (!CanMove)
                return;
            float percent = Fuel.Percent;
            Fuel.Adjust(value);
            if (IsPlayerControlled)
            {
                Fuel.UpdateProgress(Dashboard.Fuel);
                if (percent > 5 && Fuel.Percent <= 5)
                {
                    QuickNote.Instance.ShowNote("Battle.FuelRunningLow");
                }
            }
        }

        /// <summary>
        /// The low-parachute note fires only when the parachute crosses 5% downward.
        /// </summary>
        public void AdjustParachute(float value)
        {
            float percent = Parachute.Percent;
            Parachute.Adjust(value);
            if (IsPlayerControlled)
            {
                Parachute.UpdateProgress(Dashboard.Parachute);
                if (percent > 5 && Parachute.Percent <= 5)
                {
                    QuickNote.Instance.ShowNote("Battle.ParachuteRunningLow");
                }
            }
        }

        /// <summary>
        /// Adds straight to Ammo.Value rather than going through Adjust, then refreshes the
        /// player's weapon selector.
        /// </summary>
        public void AdjustAmmunitionOfActiveWeapon(float value)
        {
            ActiveWeapon.Ammo.Value += value;
            if (IsPlayerControlled)
                Dashboard.WeaponSelector.UpdateAmmo();
        }
        #endregion

        /// <summary>
        /// The per-type modifiers are read from Defaults under keys of the form
        /// "Units.&lt;Type&gt;.&lt;Name&gt;", built from UnitDef.Type.
        /// </summary>
        public float GetProjectilePowerModifier()
        {
            return Defaults.Get<float>("Units." + UnitDef.Type + ".ProjectilePowerModifier");
        }

        public float GetShootPowerModifier()
        {
            return Defaults.Get<float>("Units." + UnitDef.Type + ".ShootPowerModifier");
        }

        public float GetRateOfFire()
        {
            return Defaults.Get<float>("Units." + UnitDef.Type + ".RateOfFire");
        }

        public float GetArmourModifier()
        {
            return Defaults.Get<float>("Units." + UnitDef.Type + ".ArmourModifier");
        }
    }
}
