/*
 * Extension methods on Rank: a display name, a sprite loaded from a resource path built from the
 * lowercased enum name, and the next rank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;



namespace Scorched.Core.Player
{
    public static class Extensions
    {
        public static string GetName(this Rank rank)
        {
            // Underscores in enum names become spaces, e.g. Second_Lieutenant becomes
            // "Second Lieutenant".
            return rank.ToString().Replace('_', ' ');
        }

        public static Sprite Sprite(this Rank rank)
        {
            return Resources.Load<Sprite>("Images/Ranks/" + rank.ToString().ToLower());
        }

        public static Rank Promote(this Rank rank)
        {
            Rank[] array = (Rank[])Enum.GetValues(typeof(Rank));
            // Ranks follow the order Enum.GetValues returns them in.
            Int32 i = Array.IndexOf(array, rank) + 1;
            // At the last rank, IndexOf + 1 equals the array length, so that rank is returned
            // unchanged.
            return (array.Length == i) ? rank : array[i];
        }
    }
} // namespace Scorched.Core.Player. --------------------------------------------
