// Stand-in for DressMySlugcat, the sprite customisation add-on: keeps the default customisation of
// each slugcat and player number.
using System.Collections.Generic;

namespace DressMySlugcat {
    public class CustomSprite {
        public string Sprite, SpriteSheetID;
    }

    public class Customization {
        public string Slugcat;
        public int PlayerNumber;
        public List<CustomSprite> CustomSprites = [];
    }

    public static class SpriteDefinitions {
        public static readonly List<Customization> SlugcatDefaults = [];

        // A later default for the same slugcat and player number replaces the earlier one.
        public static void AddSlugcatDefault(Customization customization) {
            SlugcatDefaults.RemoveAll(c => c.Slugcat == customization.Slugcat && c.PlayerNumber == customization.PlayerNumber);
            SlugcatDefaults.Add(customization);
        }
    }
}
