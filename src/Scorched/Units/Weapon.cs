/*
 * Describes one weapon. Name, prefab name, unit types, rotation, scale, sound names, ammo and
 * grade are serialized with Newtonsoft.Json, while Power, Price, RequiredRank, ExplosionAnimation
 * and RateOfFire are read from Defaults under Weapons.<PrefabName>.<stat> on every access. Sounds
 * fall back to defaults when no name is set, and firing cadence is tracked with Shot and IsReady
 * against real time.
 */
using Scorched.Audio;
using Scorched.Core;
using Scorched.Core.Battle;
using Scorched.Core.Data;
using Scorched.Core.Player;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scorched.Units
{
    public class Weapon
    {
        [Newtonsoft.Json.JsonIgnore]
        private Sprite sprite;

        public String Name { get; set; }


        public String PrefabName { get; set; }

        public List<UnitType> UnitType { get; set; }

        public float Rotation { get; set; }

        public float Scale { get; set; }

        public String ShootSoundName { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Sound ShootSound
        {
            get
            {
                // Enum.Parse is case-sensitive and throws for a name that is not a Sound member.
                return ShootSoundName == null ? Sound.tank_shoot : (Sound)Enum.Parse(typeof(Sound), ShootSoundName);
            }
        }

        public String HitSoundName { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Sound HitSound
        {
            get
            {
                return HitSoundName == null ? Sound.explosion : (Sound)Enum.Parse(typeof(Sound), HitSoundName);
            }
        }

        public float Power
        {
            get
            {
                return Defaults.Get<float>("Weapons." + PrefabName + ".Power");
            }
        }


        public float Price
        {
            get
            {
                return Defaults.Get<float>("Weapons." + PrefabName + ".Price");
            }
        }
        public Rank RequiredRank
        {
            get
            {
                return Defaults.Get<Rank>("Weapons." + PrefabName + ".RequiredRank");
            }
        }

        public string ExplosionAnimation
        {
            get
            {
                return Defaults.Get<String>("Weapons." + PrefabName + ".ExplosionAnimation");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Sprite Sprite
        {
            get
            {
                // A successful load is cached; a null PrefabName returns null without caching, and
                // a failed load is tried again on the next read.
                if (sprite == null)
                {
                    if (PrefabName == null)
                    {
                        return null;
                    }
                    sprite = Resources.Load<Sprite>("Images/Weapons/" + PrefabName.ToLower());
                }
                return sprite;
            }
        }

        public Amount Ammo { get; set; }

        public int Grade { get; set; }

        public float RateOfFire
        {
            get
            {
                return Defaults.Get<float>("Weapons." + PrefabName + ".RateOfFire");
            }
        }

        /// <summary>
        /// Starts at 0, so a new or cloned weapon is ready once real time passes the two rate
        /// values.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private float LastShoot { get; set; }

        public bool IsReady(Unit unit)
        {
            // realtimeSinceStartup ignores time scale; with LastShoot 10, RateOfFire 1.5 and a
            // unit rate of 0.5, the weapon is ready from 12.
            return (LastShoot + RateOfFire + unit.GetRateOfFire() <= Time.realtimeSinceStartup);
        }


        public void Shot()
        {
            LastShoot = Time.realtimeSinceStartup;
        }


        public Weapon Clone()
        {
            Weapon clone = new Weapon();
            clone.Name = Name;
            clone.PrefabName = PrefabName;
            // UnitType is copied into a new list so it is independent of this one; Ammo is cloned
            // too and must be set, and LastShoot is not carried over.
            if (UnitType != null)
            {
                clone.UnitType = new List<UnitType>();
                for (int i = 0; i < UnitType.Count; i++)
                {
                    clone.UnitType.Add(UnitType[i]);
                }
            }
            clone.Rotation = Rotation;
            clone.Scale = Scale;
            clone.ShootSoundName = ShootSoundName;
            clone.HitSoundName = HitSoundName;
            clone.sprite = sprite;
            clone.Ammo = Ammo.Clone();
            clone.Grade = Grade;
            return clone;
        }

        public static Weapon GetDefault()
        {
            // Placeholder weapon with a localized label, empty Ammo and grade 1; with no
            // PrefabName its Sprite is null, and null sound names give the default sounds.
            return new Weapon()
            {
                Name = LangManager.GetText("UI.LabelNotReady"),
                Ammo = new Amount(),
                Grade = 1
            };
        }
    }
}
