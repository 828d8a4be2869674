/*
 * Maps a ChallengeType to its text, sound, sprite and handler object by building names from the
 * enum name. Multiplayer is treated as Time in every one of these lookups, so it shares Time's
 * assets and handler.
 */
using Scorched.Audio;
using Scorched.Scenes.Battle;
using Scorched.Units.Armament;
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Scorched.Core.Evaluate {
    public static class Extensions {

        public static ChallengeType GetMultiAvoidingType(ChallengeType ctype) {
            return ctype == ChallengeType.Multiplayer ? ChallengeType.Time : ctype;
        }

        public static string Text(this ChallengeType ctype) {
            return LangManager.GetText("Challenge." + GetMultiAvoidingType(ctype));
        }
        public static Sound Sound(this ChallengeType ctype) {
            // Enum.Parse throws if Sound has no member with this name; for example, Ammo needs a
            // member named ch_ammo.
            return (Sound)Enum.Parse(typeof(Sound), "ch_" + GetMultiAvoidingType(ctype).ToString().ToLower());
        }
        public static Sprite Sprite(this ChallengeType ctype) {
            return Resources.Load<Sprite>("Images/Challenge/" + GetMultiAvoidingType(ctype).ToString().ToLower());
        }

        public static Challenge Processor(this ChallengeType ctype, BattleProgress progress) {
            // The handler class is found by its name: Collect resolves
            // Scorched.Core.Evaluate.CollectChallenge. If no such type exists, null is returned.
            Type type = Type.GetType("Scorched.Core.Evaluate." + GetMultiAvoidingType(ctype) + "Challenge");
            if (type == null) {
                return null;
            }
            // The instance is created by deserializing an empty JObject into the type. The
            // progress bar is hidden as each handler is attached.
            Challenge challenge = (Challenge)new JObject().ToObject(type);
            challenge.Progress = progress;
            challenge.Progress.Visible = false;
            return challenge;
        }
    }
}
