/*
 * Wraps a resource-loading callback as a RainWorld.OnModsInit hook. The hook runs the game's own
 * init first, then calls the callback at most once, guarded by a static flag, and logs any
 * exception instead of letting it escape.
 */
#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using BepInEx;

internal static class Extras
{
    static bool _initialized;

    public static On.RainWorld.hook_OnModsInit WrapInit(Action<RainWorld> loadResources)
    {
        return delegate (On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            orig(self);

            try
            {
                if (!_initialized)
                {
                    // The flag is set before the callback runs, so a callback that throws is not
                    // retried on later init calls.
                    _initialized = true;
                    loadResources(self);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        };
    }
}
