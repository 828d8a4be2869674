/*
 * Counts the values of Rank, looked up again on each get.
 */
using System;


namespace Scorched.Core.Player
{
    public static class RankUtil
    {
        public static int Count
        {
            get
            {
                return Enum.GetValues(typeof(Rank)).Length;
            }
        }
    }
}
