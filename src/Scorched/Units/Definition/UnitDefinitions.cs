/*
 * Loads unit definitions from every JSON text asset under the Units resources folder once, when
 * the shared instance is first requested, and looks them up by unit type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Scorched.Units.Definition
{
    public class UnitDefinitions
    {
        /// <summary>
        /// Built lazily by Instance; the constructor is private and reads all definitions, so the
        /// resources are read only once.
        /// </summary>
        static UnitDefinitions instance = null;
        List<UnitInfo> definitions;

        UnitDefinitions()
        {
            ReadDefinitions();
        }

        public static UnitDefinitions Instance
        {
            get
            {
                if( instance == null )
                {
                    instance = new UnitDefinitions();
                }

                return instance;
            }
        }

        void ReadDefinitions()
        {
            definitions = new List<UnitInfo>();

            TextAsset[] texts = Resources.LoadAll<TextAsset>( "Units" );
            foreach( TextAsset text in texts )
            {
                UnitInfo info = JsonConvert.DeserializeObject<UnitInfo>( text.text );
                definitions.Add( info );
            }
        }

        /// <summary>
        /// Returns the first definition whose Type matches, or null if there is none. The cached
        /// object itself is returned, not a copy, so any change made to it is seen by later
        /// callers.
        /// </summary>
        public UnitInfo GetInfo( Core.Battle.UnitType type )
        {
            for( int i = 0; i < definitions.Count; i++ )
            {
                if( definitions[ i ].Type == type )
                {
                    return definitions[ i ];
                }
            }
            return null;
        }
    }
}
