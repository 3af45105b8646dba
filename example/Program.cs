// Does the mod loader's and the game's part, and prints what the mod makes of the game's calls.
using DressMySlugcat;
using MarinerMod;
using MarinerMod.ExternalHooks;
using static System.Console;

// Only the mod's own entry has a folder, and atlases and SlugBase data are read only from mods
// with a path. The other two ids just mark SlugBase and DressMySlugcat as active.
ModManager.ActiveMods = [new(Plugin.MOD_ID, Path.Combine(AppContext.BaseDirectory, "mod")), new("slime-cubed.slugbase"), new("dressmyslugcat")];
// Enabling comes first so that the hooks are in place before the game calls below.
new Plugin().OnEnable();
var rainWorld = new RainWorld();
rainWorld.OnModsInit();
// A second call shows the atlases are loaded only once.
rainWorld.OnModsInit();
rainWorld.PostModsInit();
WriteLine("Atlases loaded: " + string.Join(", ", Futile.atlasManager.atlases));
foreach (var c in SpriteDefinitions.SlugcatDefaults)
    WriteLine($"DressMySlugcat default: {c.Slugcat} {c.PlayerNumber} {c.CustomSprites[0].Sprite} {c.CustomSprites[0].SpriteSheetID}");
// In story mode, player numbers 1 to 3 take variants 1 to 3 of the Gills colour slot, while player
// 0 keeps the colour passed in.
for (var number = 0; number < 4; number++) Show(Plugin.SLUGCAT_ID, number);
Show("White", 0);
PlayerHooks.UnsubscribeFromHooks();
WriteLine("After PlayerHooks.UnsubscribeFromHooks():");
Show(Plugin.SLUGCAT_ID, 0);

static void Show(string slugcat, int number) {
    var player = new Player(slugcat, number) { room = new(), pos = new(100f, 50f) };
    WriteLine($"-- {slugcat}, player {number}");
    var (graphics, sLeaser, rCam) = (new PlayerGraphics(player), new RoomCamera.SpriteLeaser(), new RoomCamera());
    graphics.InitiateSprites(sLeaser, rCam);
    graphics.MSCUpdate();
    graphics.DrawSprites(sLeaser, rCam, 0f, new(40f, 10f));
    WriteLine($"sprites: {string.Join(" ", sLeaser.sprites.Select(s => s.element))}");
    if (graphics.gills != null) {
        var gill = sLeaser.sprites[graphics.gills.startSprite];
        WriteLine($"gills from {graphics.gills.startSprite}, in Midground: {gill.container == rCam.ReturnFContainer("Midground")}, at {gill.pos}, turned {graphics.gills.rotation}");
        foreach (var mode in new[] { "story", "arena", "co-op" }) {
            // The arena session stays on this room's game, so the co-op pass also runs inside the
            // competitive arena.
            if (mode == "arena") player.room.game.GetArenaGameSession = new(new(new(new("Competitive"))));
            ModManager.CoopAvailable = mode == "co-op";
            graphics.gills.SetGillColors(new(1f, 1f, 1f), new(0f, 0f, 0f));
            WriteLine($"gill colour in {mode}: {graphics.gills.effectColor}");
        }
        // CoopAvailable is static, so it is cleared before the next Show.
        ModManager.CoopAvailable = false;
    }
    WriteLine($"isRivulet: {player.isRivulet}, takes stuck spear: {player.CanIPickThisUp(new Spear { stuckInWall = true })}, rock: {player.CanIPickThisUp(new())}, bite: {player.DeathByBiteMultiplier()}");
    player.Submersion = 0.9f;
    // Draining 0.05 a tick, a plain player drowns within about 20 of these 30 ticks.
    for (var i = 0; i < 30; i++) player.Update(false);
    var hurt = new Player(slugcat, number) { playerState = { permanentDamageTracking = 0.8 } };
    hurt.Update(false);
    WriteLine($"30 updates under water: air {player.airInLungs:0.00}, dead: {player.dead}; damage 0.8, dead: {hurt.dead}");
    var nut = new WaterNut { grabbedBy = [new(player)] };
    for (var i = 0; i < 3; i++) {
        nut.Update(false);
        WriteLine($"held nut: counter {nut.swellCounter}, swollen: {nut.swollen}");
    }
}
