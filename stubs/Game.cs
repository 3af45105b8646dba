// Stand-in for the game (with its Futile sprite library): plain types with only the members the
// mod calls and the least state that lets a run see a result; no physics, no rendering.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class RainWorld : MonoBehaviour {
    public void OnModsInit() { }
    public void PostModsInit() { }
}

public static class ModManager {
    public record Mod(string id, string path = null);
    public static List<Mod> ActiveMods = [];
    public static bool CoopAvailable;
}

public class PhysicalObject {
    public Room room;
    public Vector2 pos;
    public List<Creature.Grasp> grabbedBy = [];
}

public class Creature : PhysicalObject {
    public bool dead;
    public void Die() => dead = true;
    public record Grasp(Creature grabber);
}

public class SlugcatStats {
    public record Name(string value);
}

public class PlayerState {
    public int playerNumber;
    public double permanentDamageTracking;
}

public class Player(string slugcat, int playerNumber = 0) : Creature {
    public SlugcatStats.Name SlugCatClass = new(slugcat);
    public PlayerState playerState = new() { playerNumber = playerNumber };
    public float airInLungs = 1f, Submersion;
    public bool isRivulet => SlugCatClass.value == "Rivulet";

    public void Update(bool eu) {
        // Air and drowning are all this Update does: above 0.5 submersion, air drops by 0.05 a
        // tick, so a full 1 lasts about 20 ticks. The game's Player.Update also moves and animates
        // the player each tick.
        if (Submersion > 0.5f && !dead && (airInLungs -= 0.05f) <= 0f) Die();
    }

    public bool CanIPickThisUp(PhysicalObject obj) => !(obj is Spear { stuckInWall: true } && !MoreSlugcats.MMF.cfgDislodgeSpears.Value);
    public float DeathByBiteMultiplier() => 1f;
}

public class Spear : PhysicalObject {
    public bool stuckInWall;
}

public class WaterNut : PhysicalObject {
    public int swellCounter = 3;
    public bool swollen;
    /// <summary>
    /// The body is empty, so a nut changes only through hooks; the game's WaterNut.Update runs the
    /// nut's own behaviour.
    /// </summary>
    public void Update(bool eu) { }
    public void Swell() => swollen = true;
}

public class Room {
    public RainWorldGame game = new();
}

public class RainWorldGame {
    public record SetupValues(bool arenaDefaultColors = false);
    public SetupValues setupValues = new();
    public ArenaGameSession GetArenaGameSession;
    public bool IsArenaSession => GetArenaGameSession != null;
}

public record ArenaGameSession(ArenaSitting arenaSitting);
public record ArenaSitting(ArenaSetup.GameTypeSetup gameTypeSetup);

public class ArenaSetup {
    public record GameTypeID(string value);
    public record GameTypeSetup(GameTypeID gameType);
}

namespace MoreSlugcats {
    public static class MoreSlugcatsEnums {
        public static class GameTypeID {
            public static readonly ArenaSetup.GameTypeID Challenge = new("Challenge");
        }
    }

    public class Configurable<T>(T value) {
        public T Value = value;
    }

    public static class MMF {
        public static Configurable<bool> cfgDislodgeSpears = new(false);
    }
}

public class RoomCamera {
    readonly Dictionary<string, FContainer> containers = [];
    public FContainer ReturnFContainer(string name) => containers.TryGetValue(name, out var c) ? c : containers[name] = new();

    public class SpriteLeaser {
        public FSprite[] sprites;
    }
}

public class PlayerGraphics {
    public Player player;
    public Gown gown = new();
    public AxolotlGills gills;

    public PlayerGraphics(PhysicalObject ow) => player = (Player)ow;

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) {
        sLeaser.sprites = new FSprite[12];
        for (var i = 0; i < 11; i++) sLeaser.sprites[i] = new("Body" + i);
        gown.InitiateSprite(11, sLeaser, rCam);
        AddToContainer(sLeaser, rCam, null);
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer) {
        newContainer ??= rCam.ReturnFContainer("Midground");
        for (var i = 0; i < 12; i++) newContainer.AddChild(sLeaser.sprites[i]);
    }

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
        for (var i = 0; i < 12; i++) sLeaser.sprites[i].pos = new(player.pos.x - camPos.x, player.pos.y - camPos.y);
    }

    public void MSCUpdate() { }

    public class Gown {
        public void InitiateSprite(int sprite, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => sLeaser.sprites[sprite] = new("Gown");
    }

    public class AxolotlGills(PlayerGraphics pGraphics, int startSprite) {
        public PlayerGraphics pGraphics = pGraphics;
        public int startSprite = startSprite, numberOfSprites = 6;
        public float rotation;
        public Color baseColor, effectColor;

        public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) {
            for (var i = 0; i < numberOfSprites; i++) sLeaser.sprites[startSprite + i] = new("Gill" + i);
        }

        public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer) {
            for (var i = 0; i < numberOfSprites; i++) newContainer.AddChild(sLeaser.sprites[startSprite + i]);
        }

        public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) {
            for (var i = 0; i < numberOfSprites; i++) {
                sLeaser.sprites[startSprite + i].pos = new(pGraphics.player.pos.x - camPos.x, pGraphics.player.pos.y - camPos.y);
                sLeaser.sprites[startSprite + i].color = i < numberOfSprites / 2 ? baseColor : effectColor;
            }
        }

        public void Update() => rotation += 1f;

        public void SetGillColors(Color baseCol, Color effectCol) => (baseColor, effectColor) = (baseCol, effectCol);
    }
}

public class FSprite(string element) {
    public string element = element;
    public Vector2 pos;
    public Color color;
    public FContainer container;
}

public class FContainer {
    /// <summary>
    /// This only records the container. Futile's AddChild also takes the node out of its old
    /// container and adds it to a child list, which this stub does not keep.
    /// </summary>
    public void AddChild(FSprite node) => node.container = this;
}

public class FAtlasManager {
    public List<string> atlases = [];

    public void LoadAtlas(string path) {
        if (!ModManager.ActiveMods.Any(m => m.path != null && File.Exists(Path.Combine(m.path, path + ".png"))))
            throw new FileNotFoundException("No active mod holds the atlas", path + ".png");
        atlases.Add(path);
    }
}

public static class Futile {
    public static FAtlasManager atlasManager = new();
}
