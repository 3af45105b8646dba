// Stand-in for SlugBase, the custom slugcat library: reads each character's colour slots from the
// slugbase/*.json files of the active mods.
using System.IO;
using System.Linq;
using System.Text.Json;
using SlugBase.DataTypes;
using UnityEngine;

namespace SlugBase.DataTypes {
    public record ColorSlot(string Name, Color[] Variants);

    public class PlayerColor(string name) {
        // The slot's first colour, null when the player's character has no such slot.
        public Color? GetColor(PlayerGraphics pGraphics) =>
            Features.PlayerFeatures.CustomColors.TryGet(pGraphics.player, out var slots) ? slots.FirstOrDefault(s => s.Name == name)?.Variants[0] : null;
    }
}

namespace SlugBase.Features {
    public class PlayerFeature {
        // Each colour slot has an RRGGBB colour a player number.
        record Character(string id, Slot[] custom_colors);
        record Slot(string name, string[] colors);

        public bool TryGet(Player player, out ColorSlot[] slots) {
            slots = ModManager.ActiveMods.Where(m => Directory.Exists(Path.Combine(m.path ?? "", "slugbase")))
                .SelectMany(m => Directory.GetFiles(Path.Combine(m.path, "slugbase"), "*.json"))
                .Select(f => JsonSerializer.Deserialize<Character>(File.ReadAllText(f)))
                .Where(c => c.id == player.SlugCatClass.value)
                .Select(c => c.custom_colors.Select(s => new ColorSlot(s.name, [.. s.colors.Select(Parse)])).ToArray()).FirstOrDefault();
            return slots != null;
        }

        static Color Parse(string hex) => new(Hex(hex, 0), Hex(hex, 2), Hex(hex, 4));
        static float Hex(string hex, int at) => System.Convert.ToInt32(hex.Substring(at, 2), 16) / 255f;
    }

    public static class PlayerFeatures {
        public static readonly PlayerFeature CustomColors = new();
    }
}
