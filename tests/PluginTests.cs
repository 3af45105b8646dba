using System.Reflection;
using DressMySlugcat;
using HarmonyLib;
using MarinerMod;
using MarinerMod.ExternalHooks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Hooks are process-wide: the plugin is enabled once, as the loader does, for every test.
public class PluginTests {
    const string Mariner = Plugin.SLUGCAT_ID;
    /// <summary>
    /// The folder sits next to the test binary; it is the only entry with a path, so atlases and
    /// SlugBase json files are read from it alone.
    /// </summary>
    static readonly ModManager.Mod ModFolder = new(Plugin.MOD_ID, Path.Combine(AppContext.BaseDirectory, "mod"));
    /// <summary>
    /// Counted right after enabling, before PostInitSetsTheFourFaceDefaultsOnce adds
    /// DressMySlugcat, so the count does not depend on test order.
    /// </summary>
    static readonly int defaultsAfterEnable;

    static PluginTests() {
        ModManager.ActiveMods = [ModFolder, new("slime-cubed.slugbase")];
        new Plugin().OnEnable();
        defaultsAfterEnable = SpriteDefinitions.SlugcatDefaults.Count;
    }

    /// <summary>
    /// The player stands at (100, 50) in a room, so drawn positions can be checked against a known
    /// camera offset.
    /// </summary>
    static (PlayerGraphics, RoomCamera.SpriteLeaser, RoomCamera) Graphics(string slugcat, int number = 0) {
        var graphics = new PlayerGraphics(new Player(slugcat, number) { room = new(), pos = new(100f, 50f) });
        var (sLeaser, rCam) = (new RoomCamera.SpriteLeaser(), new RoomCamera());
        graphics.InitiateSprites(sLeaser, rCam);
        return (graphics, sLeaser, rCam);
    }

    [Fact]
    public void EnablingHooksEveryMethodTheModChanges() {
        // Six graphics methods, two inits, the water nut's update and four player methods.
        Assert.Equal(13, Harmony.GetAllPatchedMethods().Count());
        Assert.Equal(0, defaultsAfterEnable); // DressMySlugcat was not active
    }

    [Fact]
    public void ModInitLoadsTheIconsOnceAndLogsAFailedLoad() {
        var rainWorld = new RainWorld();
        rainWorld.OnModsInit();
        rainWorld.OnModsInit();
        Assert.Equal(["atlases/icons/Kill_Slugcat_Mariner", "atlases/icons/Multiplayer_Death_Mariner"], Futile.atlasManager.atlases);

        // Clearing the private guard lets init run again. With the mod folder gone, LoadAtlas
        // throws FileNotFoundException, and two calls must leave exactly one such name in the
        // error log.
        typeof(Plugin).Assembly.GetType("Extras").GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ModManager.ActiveMods.Remove(ModFolder);
        var log = new StringWriter();
        Console.SetError(log);
        rainWorld.OnModsInit();
        rainWorld.OnModsInit();
        // Put back at index 0 so the mod folder stays ahead of the other mods for later tests.
        ModManager.ActiveMods.Insert(0, ModFolder);
        Assert.Single(log.ToString().Split("FileNotFoundException").Skip(1));
    }

    [Fact]
    public void PostInitSetsTheFourFaceDefaultsOnce() {
        ModManager.ActiveMods.Add(new("dressmyslugcat"));
        new RainWorld().PostModsInit();
        var defaults = SpriteDefinitions.SlugcatDefaults.ToList();
        // One default for each player number from 0 to 3.
        Assert.Equal([0, 1, 2, 3], defaults.Select(c => c.PlayerNumber));
        Assert.All(defaults, c => Assert.Equal((Mariner, "FACE", Plugin.MOD_ID), (c.Slugcat, c.CustomSprites.Single().Sprite, c.CustomSprites[0].SpriteSheetID)));
        new RainWorld().PostModsInit();
        // Customization is a class, so an equal list means the same instances: a second call added
        // or replaced nothing.
        Assert.Equal(defaults, SpriteDefinitions.SlugcatDefaults);
    }

    [Fact]
    public void AMarinersGraphicsGetGillsAfterTheBody() {
        var (graphics, sLeaser, rCam) = Graphics(Mariner);
        // The array grows from 12 to 18: the gown stays at 11 and the six gills follow from 12.
        Assert.Equal(["Gown", "Gill0", "Gill1", "Gill2", "Gill3", "Gill4", "Gill5"], sLeaser.sprites[11..].Select(s => s.element));
        Assert.Equal(12, graphics.gills.startSprite);
        graphics.AddToContainer(sLeaser, rCam, rCam.ReturnFContainer("Foreground"));
        Assert.Same(rCam.ReturnFContainer("Foreground"), sLeaser.sprites[0].container);
        // Moving the body to Foreground leaves every gill in Midground.
        Assert.All(sLeaser.sprites[12..], s => Assert.Same(rCam.ReturnFContainer("Midground"), s.container));
        graphics.MSCUpdate();
        graphics.DrawSprites(sLeaser, rCam, 0f, new(40f, 10f));
        // Sprite 17 is the last gill, drawn at (100 - 40, 50 - 10) = (60, 40); one MSCUpdate turns
        // the gills by 1.
        Assert.Equal((new Vector2(60f, 40f), 1f), (sLeaser.sprites[17].pos, graphics.gills.rotation));
        // A vanilla slugcat keeps its twelve sprites and gets no gills.
        Assert.Equal(12, Graphics("White").Item2.sprites.Length);
    }

    // The effect colour: a variant of the Gills slot (the third), or the black passed in (-1).
    [Theory]
    [InlineData(Mariner, 1, null, 0, 1)]
    [InlineData(Mariner, 2, null, 0, 2)]
    [InlineData(Mariner, 3, null, 0, 3)]
    [InlineData(Mariner, 0, null, 0, -1)]
    [InlineData(Mariner, 0, "Competitive", 0, 0)]
    [InlineData(Mariner, 0, "Challenge", 0, -1)]
    [InlineData(Mariner, 2, null, 1, 0)] // co-op
    [InlineData(Mariner, 2, null, 2, 0)] // default arena colours
    [InlineData("White", 2, null, 0, -1)]
    public void GillColoursFollowTheGameMode(string slugcat, int number, string arena, int setting, int variant) {
        // setting 0 is plain story, 1 turns co-op on and 2 sets arenaDefaultColors.
        var (graphics, _, _) = Graphics(slugcat, number);
        var game = graphics.player.room.game;
        game.setupValues = new(setting == 2);
        if (arena != null) game.GetArenaGameSession = new(new(new(new(arena))));
        ModManager.CoopAvailable = setting == 1;
        // White has no gills, so plain ones are made to show that its colours stay as passed.
        var gills = graphics.gills ?? new(graphics, 12);
        gills.SetGillColors(new(1f, 1f, 1f), new(0f, 0f, 0f));
        // Reset before the assert, so a failure cannot leave co-op on for other tests.
        ModManager.CoopAvailable = false;
        SlugBase.Features.PlayerFeatures.CustomColors.TryGet(graphics.player, out var slots);
        // For White, slots is null, but variant -1 picks black before slots is indexed.
        Assert.Equal((new Color(1f, 1f, 1f), variant < 0 ? new Color(0f, 0f, 0f) : slots[2].Variants[variant]), (gills.baseColor, gills.effectColor));
    }

    [Fact]
    public void AMarinerCountsAsRivulet() {
        Assert.Equal([true, true, false], new[] { Mariner, "Rivulet", "White" }.Select(s => new Player(s).isRivulet));
    }

    [Fact]
    public void AMarinerPicksUpASpearStuckInAWall() {
        var stuck = new Spear { stuckInWall = true };
        Assert.Equal((true, true), (new Player(Mariner).CanIPickThisUp(stuck), new Player(Mariner).CanIPickThisUp(new())));
        // The option is off, so White's false comes from the game's own rule, not from the
        // setting.
        Assert.False(MoreSlugcats.MMF.cfgDislodgeSpears.Value);
        Assert.False(new Player("White").CanIPickThisUp(stuck));
    }

    [Fact]
    public void AMarinersBiteMultiplierIs1Point3() {
        Assert.Equal((1.3f, 1f), (new Player(Mariner).DeathByBiteMultiplier(), new Player("White").DeathByBiteMultiplier()));
    }

    [Fact]
    public void AMarinerKeepsItsBreathUnderWaterAndDiesOfHeavyDamage() {
        // A Mariner at 0.8 submersion outlasts 30 ticks, but one at 0.6 drowns. White at 0.8
        // drowns, having lost 0.05 of air a tick.
        Player[] players = [new(Mariner) { Submersion = 0.8f }, new(Mariner) { Submersion = 0.6f }, new("White") { Submersion = 0.8f }];
        for (var i = 0; i < 30; i++) foreach (var player in players) player.Update(false);
        Assert.Equal([false, true, true], players.Select(p => p.dead));

        // Damage of 0.6 and 1 leave a Mariner alive, 0.8 kills it, and 0.8 leaves White alive.
        players = [.. new[] { 0.6, 0.8, 1 }.Select(d => new Player(Mariner) { playerState = { permanentDamageTracking = d } }), new("White") { playerState = { permanentDamageTracking = 0.8 } }];
        foreach (var player in players) player.Update(false);
        Assert.Equal([false, true, false, false], players.Select(p => p.dead));
    }

    [Fact]
    public void AWaterNutHeldByAMarinerDoesNotSwell() {
        // The Mariner's nut counter goes from 1 to 2 without swelling. The White-held nut goes
        // from 0 to 1 and swells.
        WaterNut[] nuts = [new() { swellCounter = 1, grabbedBy = [new(new Player(Mariner))] }, new() { swellCounter = 0, grabbedBy = [new(new Player("White"))] }];
        foreach (var nut in nuts) nut.Update(false);
        Assert.Equal([2, 1], nuts.Select(n => n.swellCounter));
        Assert.Equal([false, true], nuts.Select(n => n.swollen));
    }

    [Fact]
    public void UnsubscribingGivesThePlayersJobsBackToTheGame() {
        var stuck = new Spear { stuckInWall = true };
        (float, bool, bool, float) Jobs() {
            // At half air, one unhooked update drains to 0.45; hooked, it rises to 0.95.
            var player = new Player(Mariner) { Submersion = 0.8f, airInLungs = 0.5f };
            player.Update(false);
            return (player.airInLungs, player.CanIPickThisUp(stuck), player.isRivulet, player.DeathByBiteMultiplier());
        }
        PlayerHooks.UnsubscribeFromHooks();
        var unhooked = Jobs();
        // Subscribed again before any assert, so a failure does not leave later tests with
        // unhooked players.
        PlayerHooks.SubscribeToHooks();
        Assert.Equal((0.45f, false, false, 1f), unhooked);
        Assert.Equal((0.95f, true, true, 1.3f), Jobs());
    }
}
