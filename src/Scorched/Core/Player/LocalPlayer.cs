using System;



namespace Scorched.Core.Player
{
    /// <summary>
    /// Houses all info about the player. We need to track them in an object different from
    /// the mission specific player, as this holds local data, for all missions.
    /// </summary>
    public class LocalPlayer : Player
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LocalPlayer()
        {
            // Null name and key mean the player is not yet known; Session.UID falls back to the
            // device identifier while the key is null.
            Name = null;
            UserKey = null;
            // Local clock time when the object is built, not when the account was registered.
            Created = DateTime.Now;
            Email = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Email associated with the account
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// The password for this email
        /// </summary>
        public string Password { get; set; }
    }
} // namespace Scorched.Core.Player.
