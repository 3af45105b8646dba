// Stand-in for MonoMod's generated On./IL. hook events of the game, written for the hooked
// methods only: adding a handler hooks the method it names, removing it unhooks it.
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace On {
    public static class RainWorld {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public delegate void orig_PostModsInit(global::RainWorld self);
        public delegate void hook_PostModsInit(orig_PostModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_PostModsInit PostModsInit { add => Hook.Add(value); remove => Hook.Remove(value); }
    }

    public static class Player {
        public delegate void orig_Update(global::Player self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
        public delegate bool orig_CanIPickThisUp(global::Player self, global::PhysicalObject obj);
        public delegate bool hook_CanIPickThisUp(orig_CanIPickThisUp orig, global::Player self, global::PhysicalObject obj);
        public delegate float orig_DeathByBiteMultiplier(global::Player self);
        public delegate float hook_DeathByBiteMultiplier(orig_DeathByBiteMultiplier orig, global::Player self);
        public static event hook_Update Update { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_CanIPickThisUp CanIPickThisUp { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_DeathByBiteMultiplier DeathByBiteMultiplier { add => Hook.Add(value); remove => Hook.Remove(value); }
    }

    public static class WaterNut {
        public delegate void orig_Update(global::WaterNut self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::WaterNut self, bool eu);
        public static event hook_Update Update { add => Hook.Add(value); remove => Hook.Remove(value); }
    }

    public static class PlayerGraphics {
        public delegate void orig_ctor(global::PlayerGraphics self, global::PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::PlayerGraphics self, global::PhysicalObject ow);
        public delegate void orig_DrawSprites(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void orig_AddToContainer(global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer);
        public delegate void orig_MSCUpdate(global::PlayerGraphics self);
        public delegate void hook_MSCUpdate(orig_MSCUpdate orig, global::PlayerGraphics self);
        /// <summary>
        /// Here the ctor event hooks the type's first constructor, whereas MonoMod's generated
        /// event names the constructor whose parameters match orig_ctor.
        /// </summary>
        public static event hook_ctor ctor { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_DrawSprites DrawSprites { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_AddToContainer AddToContainer { add => Hook.Add(value); remove => Hook.Remove(value); }
        public static event hook_MSCUpdate MSCUpdate { add => Hook.Add(value); remove => Hook.Remove(value); }

        public static class AxolotlGills {
            public delegate void orig_SetGillColors(global::PlayerGraphics.AxolotlGills self, Color baseCol, Color effectCol);
            public delegate void hook_SetGillColors(orig_SetGillColors orig, global::PlayerGraphics.AxolotlGills self, Color baseCol, Color effectCol);
            public static event hook_SetGillColors SetGillColors { add => Hook.Add(value); remove => Hook.Remove(value); }
        }
    }
}

namespace IL {
    public static class PlayerGraphics {
        public static event ILContext.Manipulator InitiateSprites {
            // Adding or removing a manipulator repatches the method with a Harmony transpiler that
            // replays every kept manipulator, rather than building a MonoMod ILHook.
            add => ILContext.Change(typeof(global::PlayerGraphics).GetMethod(nameof(InitiateSprites)), value, true);
            remove => ILContext.Change(typeof(global::PlayerGraphics).GetMethod(nameof(InitiateSprites)), value, false);
        }
    }
}
