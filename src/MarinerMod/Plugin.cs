/*
 * Registers the Mariner campaign as a BepInEx plugin that requires SlugBase and can use
 * DressMySlugcat. OnEnable attaches hooks that give Mariner's PlayerGraphics axolotl gills: the
 * constructor creates them, an IL patch grows the sprite array and initiates their sprites, and
 * the update, draw, container and color hooks keep them running. It also wraps atlas loading for
 * OnModsInit, subscribes the player behavior hooks and changes water nut swelling. It registers
 * default DressMySlugcat face sprites when that mod is active, both at enable time and once in
 * PostModsInit behind the static IsPostInit flag.
 */
using BepInEx;
using DressMySlugcat;
using IL;
using On;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using UnityEngine;
using static System.Linq.Enumerable;

namespace MarinerMod {
    [BepInDependency("slime-cubed.slugbase", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("dressmyslugcat", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(MOD_ID, "Mariner Custom Campaign", "0.1.8.1")]
    public class Plugin : BaseUnityPlugin {
        /// <summary>
        /// Also serves as the DressMySlugcat sprite sheet ID in SetupDMSSprites.
        /// </summary>
        public const string MOD_ID = "midenor.marinercamp";
        /// <summary>
        /// Compared with SlugCatClass.value in every hook, and it is the slugcat name given to
        /// DressMySlugcat.
        /// </summary>
        public const string SLUGCAT_ID = "Mariner";
        
        /// <summary>
        /// Static, so the PostModsInit setup stays one-time even if the handler fires again.
        /// </summary>
        public static bool IsPostInit;
        public void OnEnable() {
            On.PlayerGraphics.ctor += PlayerGraphics_ctor;
            IL.PlayerGraphics.InitiateSprites += IL_PlayerGraphics_InitiateSprites;
            On.PlayerGraphics.DrawSprites += PlayerGraphics_DrawSprites;
            On.PlayerGraphics.AddToContainer += PlayerGraphics_AddToContainer;
            On.PlayerGraphics.MSCUpdate += PlayerGraphics_MSCUpdate;
            On.PlayerGraphics.AxolotlGills.SetGillColors += AxolotlGills_SetGillColors;
            // Add hook
            On.RainWorld.OnModsInit += Extras.WrapInit(LoadResources);
            On.WaterNut.Update += WaterNutOnUpdate;
            ExternalHooks.PlayerHooks.SubscribeToHooks();
            // The active-mods list is read at enable time; PostModsInit repeats the same check
            // later.
            if(ModManager.ActiveMods.Any(mod => mod.id == "dressmyslugcat")) {
                SetupDMSSprites();
            }
            // A second call may come from here, guarded by IsPostInit so it happens only once.
            On.RainWorld.PostModsInit += RainWorld_PostModsInit;
        }
        // Load any resources, such as sprites or sounds
        private void LoadResources(RainWorld rainWorld) {
            // Runs once, after the game's own OnModsInit, through Extras.WrapInit.
            Futile.atlasManager.LoadAtlas("atlases/icons/Kill_Slugcat_Mariner");
            Futile.atlasManager.LoadAtlas("atlases/icons/Multiplayer_Death_Mariner");

        }

        private void PlayerGraphics_MSCUpdate(On.PlayerGraphics.orig_MSCUpdate orig, PlayerGraphics self) {
            if (self.player.SlugCatClass.value == SLUGCAT_ID) {
                // The gills are advanced before the original MSC update; they exist because the
                // constructor hook made them for this slugcat.
                self.gills.Update();
            }
            orig(self);
        }

        private void PlayerGraphics_DrawSprites(On.PlayerGraphics.orig_DrawSprites orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
            // The original draws first, so the gill sprites are positioned after the body sprites
            // each frame.
            orig(self, sLeaser, rCam, timeStacker, camPos);
            if (self.player.SlugCatClass.value == SLUGCAT_ID) {
                self.gills.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            }
        }
        private void AxolotlGills_SetGillColors(On.PlayerGraphics.AxolotlGills.orig_SetGillColors orig, PlayerGraphics.AxolotlGills self, Color baseCol, Color effectCol) {
            if (self.pGraphics.player.SlugCatClass.value == SLUGCAT_ID) {
                // Player-numbered colors apply only when arena default colors are off and co-op is
                // unavailable; otherwise the SlugBase "Gills" color is used.
                if (!self.pGraphics.player.room.game.setupValues.arenaDefaultColors && !ModManager.CoopAvailable) {
                    SlugBase.DataTypes.ColorSlot[] cols;
                    // Slot 2 of the SlugBase custom colors holds the gill color, and its Variants
                    // are indexed by player number.
                    SlugBase.Features.PlayerFeatures.CustomColors.TryGet(self.pGraphics.player, out cols);

                    // Player 0 is recolored only in a non-Challenge arena; players 1 to 3 always
                    // take their variant, and any other number keeps the incoming effectCol. For
                    // example, player 2 gets cols[2].Variants[2] as RGB, with alpha 1 from
                    // Color(r, g, b).
                    switch (self.pGraphics.player.playerState.playerNumber) {
                        case 0:
                        if (self.pGraphics.player.room.game.IsArenaSession && self.pGraphics.player.room.game.GetArenaGameSession.arenaSitting.gameTypeSetup.gameType != MoreSlugcats.MoreSlugcatsEnums.GameTypeID.Challenge) {
                                effectCol = new Color(cols[2].Variants[0].r, cols[2].Variants[0].g, cols[2].Variants[0].b);
                            }
                        break;

                        case 1:
                            effectCol = new Color(cols[2].Variants[1].r, cols[2].Variants[1].g, cols[2].Variants[1].b);
                        break;
                        case 2:
                            effectCol = new Color(cols[2].Variants[2].r, cols[2].Variants[2].g, cols[2].Variants[2].b);
                        break;

                        case 3:
                            effectCol = new Color(cols[2].Variants[3].r, cols[2].Variants[3].g, cols[2].Variants[3].b);
                        break;
                    }
                }
                else {
                    effectCol = new SlugBase.DataTypes.PlayerColor("Gills").GetColor(self.pGraphics).Value;
                }
                // Mariner's colors are stored directly on the gills and the original SetGillColors
                // is skipped.
                self.baseColor = baseCol;
                self.effectColor = effectCol;
            }
            else orig(self, baseCol, effectCol);
        }

        private static void PlayerGraphics_ctor(On.PlayerGraphics.orig_ctor orig, PlayerGraphics self, PhysicalObject ow) {
            orig(self, ow);
            // Built after orig so the player reference is set; the other gill hooks use self.gills
            // only for this slugcat.
            if (self.player.SlugCatClass.value == SLUGCAT_ID) {
                self.gills = new PlayerGraphics.AxolotlGills(self, 13);
            }
        }

        private static void IL_PlayerGraphics_InitiateSprites(ILContext il) {
            try {
                var c = new ILCursor(il);
                // Inserts code right after the gown's InitiateSprite call; if that call is
                // missing, GotoNext throws, which the catch logs.
                c.GotoNext(MoveType.After, x => x.MatchCallvirt<PlayerGraphics.Gown>("InitiateSprite"));
                // Pushes this, sLeaser and rCam for the delegate's three parameters.
                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Ldarg_1);
                c.Emit(OpCodes.Ldarg_2);
                c.EmitDelegate((PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => {
                    if (self.player.SlugCatClass.value == SLUGCAT_ID) {
                        // The gill sprites are appended at the end of the array. For example, an
                        // array of 12 with 4 gill sprites grows to 16 and startSprite becomes 12.
                        Array.Resize(ref sLeaser.sprites, sLeaser.sprites.Length + self.gills.numberOfSprites);
                        self.gills.startSprite = sLeaser.sprites.Length - self.gills.numberOfSprites;
                        self.gills.InitiateSprites(sLeaser, rCam);
                    }
                });
            }
            catch (Exception e) {
                Debug.LogError(e);
                // Rethrown after logging, so the failure reaches whatever applied the IL hook
                // instead of leaving the patch half done.
                throw;
            }

        }

        private static void PlayerGraphics_AddToContainer(On.PlayerGraphics.orig_AddToContainer orig, PlayerGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer) {
            orig(self, sLeaser, rCam, newContainer);
            if (self.player.SlugCatClass.value == SLUGCAT_ID) {
                // The gills always go into the Midground container, whatever newContainer the
                // caller passed.
                self.gills.AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("Midground"));
            }
        }

        private void RainWorld_PostModsInit(On.RainWorld.orig_PostModsInit orig, RainWorld self) {

            orig(self);
            try {
                // Only the first PostModsInit call gets past this; the flag is set before setup,
                // so a failed setup is not retried.
                if (IsPostInit) return;
                IsPostInit = true;
                if (ModManager.ActiveMods.Any(mod => mod.id == "dressmyslugcat")) {
                    SetupDMSSprites();
                }
                // Logged on the first run even when DressMySlugcat is absent.
                Logger.LogInfo("Setting up Mariner Sprites");
            } catch (Exception ex) {
                Logger.LogError(ex);
            }
        }

        public void SetupDMSSprites() {
            // Four defaults for player numbers 0 to 3, the same range the gill color switch
            // handles.
            for (int i = 0; i < 4; i++) {
                SpriteDefinitions.AddSlugcatDefault(new Customization {
                    Slugcat = Plugin.SLUGCAT_ID,
                    PlayerNumber = i,
                    CustomSprites = [new CustomSprite {
                            // Replaces the FACE sprite with the one from the sprite sheet named by
                            // MOD_ID.
                            Sprite = "FACE",
                            SpriteSheetID = MOD_ID
                    }]
                });
            }
    }

        private void WaterNutOnUpdate(On.WaterNut.orig_Update orig, WaterNut self, bool eu)
        {
            orig(self, eu);
            // A nut that is already swelling and held by a Mariner gains one extra tick per
            // update; break keeps it to one tick even with several Mariner holders.
            for (var i = 0; i < self.grabbedBy.Count; i++)
            {
                if (self.grabbedBy[i].grabber is Player player && player.SlugCatClass.value == SLUGCAT_ID && self.swellCounter > 0)
                {
                    self.swellCounter++;
                    break;
                }
            }

            // This runs for every water nut, held or not. A counter of 0 becomes 1 and Swell is
            // called, so later updates skip this block.
            if (!(self.swellCounter > 0))
            {
                self.swellCounter++;
                self.Swell();
            }
        }
    }
}
