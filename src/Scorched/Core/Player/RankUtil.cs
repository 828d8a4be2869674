using System;


namespace Scorched.Core.Player
{
    public static class RankUtil
    {
        public static int Count
        {
            get
            {
                // Counts every declared Rank member, including any that share a value.
                Array array = Enum.GetValues(typeof(Rank));
                return array.Length;
            }
        }
    }
}
