using System;



namespace Scorched.Core.Player
{
    // Interface class for player properties
    public abstract class Player
    {
        /// <summary>
        /// Abstract with an empty constructor; derived types set their own defaults.
        /// </summary>
        protected Player()
        {
        }

        /// <summary>
        /// Retreives the creation time of the player.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Retreives the player name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Retreives the user key of the player.
        /// </summary>
        public string UserKey { get; set; }
    }
} // namespace Scorched.Core.Player. ------------------------------------------
