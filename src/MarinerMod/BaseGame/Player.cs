/*
 * Changes Player behavior for the Mariner slugcat, found by comparing SlugCatClass.value with
 * Plugin.SLUGCAT_ID; every other slugcat gets the original method. SubscribeToHooks attaches On
 * hooks for Update, pickup checks and bite deaths, and builds a detour on the isRivulet getter
 * through reflection. Mariner counts as Rivulet and has its lungs refilled while mostly submerged.
 * It takes a fixed bite multiplier and can pick up only spears unless the dislodge-spears option
 * is on.
 */
using System.Reflection;
using UnityEngine;
using MonoMod.RuntimeDetour;
using System.Linq.Expressions;
using System.Linq;
using MonoMod.Cil;
using static System.Linq.Enumerable;

namespace MarinerMod.BaseGame {
    public static class Player {
        public static void SubscribeToHooks() {
            On.Player.Update += Player_Update;
            On.Player.CanIPickThisUp += Player_CanIPickThisUp;
            On.Player.DeathByBiteMultiplier += Player_DeathByBiteMultiplier;
            // The replacement is found by its name as a string, so Player_isRivulet_Get must stay
            // public and static with this exact name; if the property lookup fails, the ?. hands
            // Hook a null getter.
            Hook PlayerRivuletHook = new Hook(typeof(global::Player).GetProperty("isRivulet", BindingFlags.Instance | BindingFlags.Public)?.GetGetMethod(), typeof(Player).GetMethod("Player_isRivulet_Get", BindingFlags.Public | BindingFlags.Static));
        }
        /// <summary>
        /// Shape of the original getter as the detour passes it in: the player instance in, a bool
        /// out.
        /// </summary>
        public delegate bool orig_isRivulet(global::Player self);

        // In Rivulet's tunnels, you swim faster
        public static bool Player_isRivulet_Get(orig_isRivulet orig, global::Player self) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) return true;
            return orig(self);
        }
        private static bool Player_CanIPickThisUp(On.Player.orig_CanIPickThisUp orig, global::Player self, PhysicalObject obj) {
            // With the option already on, or for any other slugcat, the original rule decides
            // unchanged.
            if (self.SlugCatClass.value != Plugin.SLUGCAT_ID ||
                MoreSlugcats.MMF.cfgDislodgeSpears.Value == true) return orig(self, obj);
            // Stays false for anything that is not a spear, so with the option off Mariner can
            // grab nothing else.
            var returnValue = false;
            if (obj is Spear) {
                // The option is switched on only for the original call and then set back to false,
                // which matches its state on entry, since this branch runs only when it was off.
                MoreSlugcats.MMF.cfgDislodgeSpears.Value = true;
                returnValue = orig(self, obj);
                MoreSlugcats.MMF.cfgDislodgeSpears.Value = false;
            }
            return returnValue;
        }

        private static float Player_DeathByBiteMultiplier(On.Player.orig_DeathByBiteMultiplier orig, global::Player self) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) {
                // 1.3 replaces the original's value for Mariner.
                return 1.3f;
            }
            return orig(self);
        }
        // Whether to lose breath under water.
        private static void Player_Update(On.Player.orig_Update orig, global::Player self, bool eu) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) {
                // Set before orig runs, so above 0.7 submersion the original update starts from
                // full lungs every frame.
                if (self.Submersion > 0.7f) {
                    self.airInLungs = 1f;
                }
            }
            orig(self, eu);
        }
        public static void UnsubscribeFromHooks() {
            On.Player.Update -= Player_Update;
        }
    }
}
