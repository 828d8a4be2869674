/*
 * Loads weapon templates once from JSON text assets, when the shared instance is first requested,
 * and builds per-unit weapon lists from them. ExtendWeapons starts from every template for a unit
 * type and lays saved ammo and grade over them. FillWeapons keeps only the saved weapons that
 * still have a template, and falls back to a default weapon. Lookups return Clone() results rather
 * than the cached list entries.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Scorched.Units.Armament
{
    public class WeaponFactory
    {
        /// <summary>
        /// Created lazily by Instance; the constructor is private, so this is the only instance and
        /// the resources are read once.
        /// </summary>
        static WeaponFactory instance = null;
        List<Weapon> weapons;

        WeaponFactory()
        {
            LoadWeapons();
        }

        public static WeaponFactory Instance
        {
            get
            {
                if( instance == null )
                {
                    instance = new WeaponFactory();
                }

                return instance;
            }
        }

        void LoadWeapons()
        {
            weapons = new List<Weapon>();
            TextAsset[] texts = Resources.LoadAll<TextAsset>( "Weapons" );
            foreach( TextAsset text in texts )
            {
                Weapon weapon = JsonConvert.DeserializeObject<Weapon>( text.text );
                // The prefab name is the asset name after the first underscore, so "3_Cannon"
                // gives "Cannon"; with no underscore, IndexOf returns -1, idx becomes 0 and the
                // whole name is kept.
                int idx = text.name.IndexOf( "_" ) + 1;
                weapon.PrefabName = text.name.Substring( idx );
                weapons.Add( weapon );

                // Replaces any ammo from the JSON, so every template starts empty with a maximum
                // of 25.
                weapon.Ammo = new Amount();
                weapon.Ammo.Maximum = 25.0f;
                weapon.Ammo.Value = 0.0f;
            }
        }

        List<Weapon> GetWeaponsFor( Core.Battle.UnitType type )
        {
            List<Weapon> loaded = new List<Weapon>();
            for( int i = 0; i < weapons.Count; i++ )
            {
                // UnitType is a collection, so one template can be offered to several unit types.
                if( weapons[ i ].UnitType.Contains( type ) )
                {
                    loaded.Add( weapons[ i ].Clone() );
                }
            }
            return loaded;
        }

        public Weapon GetWeapon( string name )
        {
            for( int i = 0; i < weapons.Count; i++ )
            {
                if( weapons[ i ].Name == name )
                {
                    return weapons[ i ].Clone();
                }
            }
            return null;
        }

        public List<Weapon> ExtendWeapons( Core.Battle.UnitType type, List<Weapon> predefinedWeapons, int defaultGrade = 1 )
        {
            List<Weapon> res = GetWeaponsFor( type );
            if( predefinedWeapons != null )
            {
                for( int i = 0; i < res.Count; i++ )
                {
                    for( int j = 0; j < predefinedWeapons.Count; j++ )
                    {
                        // Only the first predefined entry with the same name is applied, and
                        // predefined weapons this type cannot carry are dropped.
                        if( res[ i ].Name == predefinedWeapons[ j ].Name )
                        {
                            res[ i ].Ammo = predefinedWeapons[ j ].Ammo.Clone();
                            res[ i ].Grade = predefinedWeapons[ j ].Grade;
                            break;
                        }
                    }
                }
            }
            for( int i = 0; i < res.Count; i++ )
            {
                // Runs after the overlay, so a predefined grade of 0 also becomes defaultGrade.
                if( res[ i ].Grade == 0 )
                {
                    res[ i ].Grade = defaultGrade;
                }
            }
            return res;
        }

        public List<Weapon> FillWeapons( List<Weapon> predefinedWeapons )
        {
            List<Weapon> res = new List<Weapon>();
            if( predefinedWeapons != null )
            {
                for( int i = 0; i < predefinedWeapons.Count; i++ )
                {
                    // Names with no template give null and are skipped; a name repeated in
                    // predefinedWeapons is added again, in input order.
                    Weapon w = GetWeapon( predefinedWeapons[ i ].Name );
                    if( w != null )
                    {
                        w.Ammo = predefinedWeapons[ i ].Ammo.Clone();
                        w.Grade = predefinedWeapons[ i ].Grade;
                        res.Add( w );
                    }
                }
            }
            // Null or fully unmatched input still yields one weapon, from Weapon.GetDefault().
            if( res.Count == 0 )
            {
                res.Add( Weapon.GetDefault() );
            }
            return res;
        }
    }
}
