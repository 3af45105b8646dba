// Does the mod loader's and the game's part: enables the plugin, fires the game's init, then drives
// the hooked game calls and prints what the mod makes of them.
using DressMySlugcat;
using MarinerMod;
using MarinerMod.ExternalHooks;
using UnityEngine;

ModManager.ActiveMods = [new(Plugin.MOD_ID, Path.Combine(AppContext.BaseDirectory, "mod")), new("slime-cubed.slugbase"), new("dressmyslugcat")];
new Plugin().OnEnable();
var rainWorld = new RainWorld();
rainWorld.OnModsInit();
rainWorld.OnModsInit();
rainWorld.PostModsInit();
Console.WriteLine("Atlases loaded: " + string.Join(", ", Futile.atlasManager.atlases));
foreach (var c in SpriteDefinitions.SlugcatDefaults)
    Console.WriteLine($"DressMySlugcat default: {c.Slugcat} player {c.PlayerNumber}: {c.CustomSprites[0].Sprite} from {c.CustomSprites[0].SpriteSheetID}");

for (var number = 0; number < 4; number++) Show(Plugin.SLUGCAT_ID, number);
Show("White", 0);
PlayerHooks.UnsubscribeFromHooks();
Console.WriteLine("After PlayerHooks.UnsubscribeFromHooks():");
Show(Plugin.SLUGCAT_ID, 0);

static void Show(string slugcat, int number) {
    var player = new Player(slugcat, number) { room = new Room(), pos = new(100f, 50f) };
    Console.WriteLine($"-- {slugcat}, player {number}");
    var graphics = new PlayerGraphics(player);
    var sLeaser = new RoomCamera.SpriteLeaser();
    var rCam = new RoomCamera();
    graphics.InitiateSprites(sLeaser, rCam);
    graphics.MSCUpdate();
    graphics.DrawSprites(sLeaser, rCam, 0f, new Vector2(40f, 10f));
    Console.WriteLine($"sprites: {string.Join(" ", sLeaser.sprites.Select(s => s.element))}");
    if (graphics.gills != null) {
        var gill = sLeaser.sprites[graphics.gills.startSprite];
        Console.WriteLine($"gills from sprite {graphics.gills.startSprite}, in Midground: {gill.container == rCam.ReturnFContainer("Midground")}, drawn at ({gill.x}, {gill.y}) turned {gill.rotation}");
        foreach (var mode in new[] { "story", "arena", "co-op" }) {
            if (mode == "arena") player.room.game.arenaSession = new ArenaGameSession();
            ModManager.CoopAvailable = mode == "co-op";
            graphics.gills.SetGillColors(new Color(1f, 1f, 1f), new Color(0f, 0f, 0f));
            Console.WriteLine($"gill colour in {mode}: {graphics.gills.effectColor}");
        }
        ModManager.CoopAvailable = false;
    }
    Console.WriteLine($"isRivulet: {player.isRivulet}, picks up a stuck spear: {player.CanIPickThisUp(new Spear { stuckInWall = true })}, a rock: {player.CanIPickThisUp(new PhysicalObject())}, bite multiplier: {player.DeathByBiteMultiplier()}");
    player.Submersion = 0.9f;
    for (var i = 0; i < 30; i++) player.Update(false);
    Console.WriteLine($"after 30 updates under water: air {player.airInLungs:0.00}, dead: {player.dead}");
    var hurt = new Player(slugcat, number) { room = player.room };
    hurt.playerState.permanentDamageTracking = 0.8f;
    hurt.Update(false);
    Console.WriteLine($"with damage 0.8: dead: {hurt.dead}");
    var nut = new WaterNut();
    nut.grabbedBy.Add(new Creature.Grasp(player));
    for (var i = 0; i < 4; i++) {
        nut.Update(false);
        Console.WriteLine($"held water nut: counter {nut.swellCounter}, swollen: {nut.swollen}");
    }
}
