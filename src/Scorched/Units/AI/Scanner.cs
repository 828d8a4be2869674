/*
 * Lazily creates one shared Scanner whose Environment holds the battle scene's unit collection.
 * The first Instance access must happen while a BattleSceneController is available, and Scanning
 * reads the units into the same Environment again.
 */
using Scorched.Scenes.Battle;
using System;

namespace Scorched.Units.AI
{
    public class Scanner
    {
        private Scanner()
        {
            Environment = new Environment();
            Scanning();
        }

        private Environment Environment { get; set; }

        private static Scanner instance { get; set; }

        public static Scanner Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Scanner();
                }
                return instance;
            }
        }

        public void Scanning()
        {
            Environment.Units = Core.SceneController.Instance<BattleSceneController>().UnitManager.Units;
        }

        public Environment GetEnvironment()
        {
            return Environment;
        }
    }
}
