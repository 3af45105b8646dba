/*
 * Applies Mariner-specific Player changes with a matching teardown, checking SlugCatClass.value
 * against Plugin.SLUGCAT_ID in each handler and deferring to the original otherwise.
 * SubscribeToHooks attaches three On hooks and a detour on the isRivulet getter kept in a static
 * field. UnsubscribeFromHooks detaches those three and frees and disposes the detour. Mariner
 * counts as Rivulet, refills its lungs while mostly submerged, dies while permanent damage
 * tracking lies between 0.6 and 1, picks up spears with the dislodge option forced on, and takes a
 * 1.3 bite multiplier.
 */
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using static System.Linq.Enumerable;

namespace MarinerMod.ExternalHooks {
    public static class PlayerHooks {
        public delegate bool orig_isRivulet(Player self);
        public delegate float orig_DeathByBiteMultiplier(Player self);
        /// <summary>
        /// Public instance lookup for isRivulet; if nothing matches, GetProperty returns null and
        /// the ?. passes a null getter to Hook.
        /// </summary>
        public const BindingFlags IsRivuletPropertyFlags = BindingFlags.Instance | BindingFlags.Public;
        /// <summary>
        /// Kept so UnsubscribeFromHooks can release it; it stays null until SubscribeToHooks runs,
        /// hence the ?. calls during teardown.
        /// </summary>
        static Hook PlayerRivuletHook;
        public static void SubscribeToHooks() {
            On.Player.Update += Player_Update;
            On.Player.CanIPickThisUp += Player_CanIPickThisUp;
            On.Player.DeathByBiteMultiplier += Player_DeathByBiteMultiplier;
            // The method group becomes the detour target; its first parameter receives the
            // original getter as orig_isRivulet.
            PlayerRivuletHook = new Hook(typeof(Player).GetProperty("isRivulet", IsRivuletPropertyFlags)?.GetGetMethod(), Player_isRivulet_Get);
            PlayerRivuletHook.Apply();
        }

        public static void UnsubscribeFromHooks() {
            On.Player.Update -= Player_Update;
            On.Player.CanIPickThisUp -= Player_CanIPickThisUp;
            On.Player.DeathByBiteMultiplier -= Player_DeathByBiteMultiplier;
            // Free undoes the detour, then Dispose releases the Hook object.
            PlayerRivuletHook?.Free();
            PlayerRivuletHook?.Dispose();
        }

        // In Rivulet's tunnels, you swim faster
        public static bool Player_isRivulet_Get(orig_isRivulet orig, Player self) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) return true;
            return orig(self);
        }
        private static bool Player_CanIPickThisUp(On.Player.orig_CanIPickThisUp orig, Player self, PhysicalObject obj) {
            // For other slugcats, or when the dislodge option is already on, the original decides.
            if (self.SlugCatClass.value != Plugin.SLUGCAT_ID || 
                MoreSlugcats.MMF.cfgDislodgeSpears.Value == true) return orig(self, obj);
            var returnValue = false;
            // Only spears take the forced-option path; every other object goes straight to the
            // original check.
            if (obj is Spear) {
                // The option is on only during the original call and returns to false, its value
                // on entry to this branch.
                MoreSlugcats.MMF.cfgDislodgeSpears.Value = true;
                returnValue = orig(self, obj);
                MoreSlugcats.MMF.cfgDislodgeSpears.Value = false;
            }
            else return orig(self, obj);
            return returnValue;
        }

        private static float Player_DeathByBiteMultiplier(On.Player.orig_DeathByBiteMultiplier orig, Player self) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) {
                return 1.3f;
            }
            return orig(self);
        }
        // Whether to lose breath under water.
        private static void Player_Update(On.Player.orig_Update orig, Player self, bool eu) {
            if (self.SlugCatClass.value == Plugin.SLUGCAT_ID) {
                // Strict bounds on both sides: 0.6 or less, or exactly 1, leaves the player alive,
                // while 0.65 kills. The check repeats every update, so death follows in the first
                // frame the value lands in that range.
                if (self.playerState.permanentDamageTracking > 0.6 && self.playerState.permanentDamageTracking < 1) {
                    self.Die();
                }
                // Set before orig, so above 0.7 submersion the original update starts each frame
                // with full lungs.
                if (self.Submersion > 0.7f) {
                    self.airInLungs = 1f;
                }
            }
            orig(self, eu);
        }
    }
}
