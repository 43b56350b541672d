/*
 * Builds in code the scene objects that the game's classes expect, and returns the board before it
 * has run a frame. Build resets the player loop first. It then creates MonoUtils, Sound and the
 * dialog controller, whose instance fields game code uses, and finally the board. Prefab makes
 * objects flagged isPrefab, which the game clones; Child makes objects parented under another.
 * Several other files read children by index or components by type, so the order in which children
 * and components are added here is part of the contract.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the objects that the game's scene holds, in place of Unity's scene file: MonoUtils with
/// its prefabs, Sound, DialogController with its dialog prefabs, and the board. Sprites and clips
/// are blank placeholders.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Describe walks exactly these slots and reads each slot's children by position.
    /// </summary>
    public const int MISSION_SLOTS = 3;

    public static TileRegion Build()
    {
        PlayerLoop.Reset();
        BuildMonoUtils();
        var sound = new GameObject("Sound").AddComponent<Sound>();
        sound.audioSource = sound.gameObject.AddComponent<AudioSource>();
        // One clip is made per Sound.Others name, in enum order, so Sound.Play's index (int)type
        // finds the clip that carries the matching name.
        sound.others = Enum.GetNames(typeof(Sound.Others)).Select(x => new AudioClip { name = x }).ToArray();
        BuildDialogs();
        return BuildBoard();
    }

    private static void BuildMonoUtils()
    {
        var utils = new GameObject("MonoUtils").AddComponent<MonoUtils>();
        utils.tileBG = Prefab("TileBG", typeof(Image));
        // Four backplane prefabs, where the one at index i has backplaneType i.
        utils.backplanes = Enumerable.Range(0, 4).Select(i =>
        {
            var backplane = TilePrefab<Backplane>("Backplane" + i, Tile.TileType.Backplane);
            backplane.backplaneType = i;
            return (Tile)backplane;
        }).ToArray();
        utils.borderPrefab = Prefab("Border", typeof(Image));
        utils.corners = Enumerable.Range(0, 8).Select(i => Prefab("Corner" + i, typeof(Image))).ToArray();
        var normal = TilePrefab<NormalTile>("TileNormal", Tile.TileType.Normal);
        // Six sprites, so NormalTile.SetType accepts colours 0 to 5.
        normal.sprites = Sprites("tile", 6);
        utils.tileNormal = normal;
        utils.tileHole = TilePrefab<Tile>("TileHole", Tile.TileType.Hole);
        utils.stones = new Tile[] { TilePrefab<Stone>("Stone0", Tile.TileType.Stone), TilePrefab<Stone>("Stone1", Tile.TileType.Stone) };
        // Stars carry starType 1 to 3 and sit at indexes 0 to 2.
        utils.stars = Enumerable.Range(1, 3).Select(i =>
        {
            var star = TilePrefab<Star>("Star" + i, Tile.TileType.Star);
            star.starType = i;
            return (Tile)star;
        }).ToArray();
        utils.lava = TilePrefab<Tile>("Lava", Tile.TileType.Lava);
        var ice = TilePrefab<Ice>("Ice", Tile.TileType.Ice);
        // Three sprites cover iceType 0 to 2, the layers Ice.SetType and Ice.Break step through.
        ice.sprites = Sprites("ice", 3);
        utils.ice = ice;
        utils.box = TilePrefab<Box>("Box", Tile.TileType.Box);
        // The thunder prefab is typed as a normal tile and marked by hasThunder.
        utils.tileThunder = TilePrefab<Thunder>("TileThunder", Tile.TileType.Normal);
        utils.tileThunder.hasThunder = true;
        utils.tileFire = TilePrefab<Tile>("TileFire", Tile.TileType.Normal);
        Child(utils.tileFire.gameObject, "Image", typeof(Image));
        utils.fireSprites = Sprites("fire", 6);
        utils.lockCover = Prefab("LockCover", typeof(Image));
        utils.clock = Prefab("Clock", typeof(Image), typeof(Clock)).GetComponent<Clock>();
        utils.bonusMove = Prefab("BonusMove", typeof(Image));
        utils.score = Prefab("Score", typeof(CScore)).GetComponent<CScore>();
        // CScore.UpdateColor reads the Text on child 0, so this child must come first.
        Child(utils.score.gameObject, "Text", typeof(Text));
        utils.lightning = Prefab("Lightning", typeof(Image));
        utils.manaFlash = Prefab("ManaFlash", typeof(Image));
        // One explosion per colour index 0 to 5. MonoUtils.GetExplosion falls back to
        // otherExplosion for anything higher.
        utils.explosions = Enumerable.Range(0, 6).Select(i => Prefab("Explosion" + i)).ToArray();
        utils.otherExplosion = Prefab("Explosion");
    }

    private static void BuildDialogs()
    {
        var controller = new GameObject("Dialogs").AddComponent<DialogController>();
        // The array has one entry per DialogType. DialogPrefab fills the entry at (int)type, and
        // any type not built here stays null.
        controller.baseDialogs = new Dialog[Enum.GetValues(typeof(DialogType)).Length];
        var endLevel = DialogPrefab<EndLevelDialog>(controller, DialogType.EndLevel);
        endLevel.title = Label(endLevel, "Title");
        endLevel.result = Label(endLevel, "Result");
        // Three star objects, which EndLevelDialog.SetInfo turns on up to the number of stars won.
        endLevel.stars = Enumerable.Range(0, 3).Select(i => Child(endLevel.gameObject, "Star" + i, typeof(Image))).ToArray();
        var buyMove = DialogPrefab<BuyMoveDialog>(controller, DialogType.BuyMoves);
        buyMove.message = Label(buyMove, "Message");
        var yesNo = DialogPrefab<YesNoDialog>(controller, DialogType.YesNo);
        yesNo.title = Label(yesNo, "Title");
        yesNo.content = Label(yesNo, "Content");
        // The shop is a plain Dialog with only a title.
        var shop = DialogPrefab<Dialog>(controller, DialogType.Shop);
        Label(shop, "Title").text = "Shop";
    }

    private static TileRegion BuildBoard()
    {
        var board = new GameObject("TileRegion", typeof(RectTransform));
        var region = board.AddComponent<TileRegion>();
        region.backgroundRegion = Child(board, "Backgrounds").transform;
        region.backplaneRegion = Child(board, "Backplanes").transform;
        region.borderRegion = Child(board, "Borders").transform;
        region.tileRegion = Child(board, "Tiles").transform;
        region.coverRegion = Child(board, "Covers").transform;
        region.flyingRegion = Child(board, "Flying").transform;
        region.scoreRegion = Child(board, "Scores").transform;
        region.selectedImage = Child(board, "Selected", typeof(Image));
        // The selection marker starts hidden.
        region.selectedImage.SetActive(false);

        var header = new GameObject("Header");
        // The header sits at world position (0, 4), above the board.
        header.transform.position = new Vector3(0, 4);
        region.headerRegion = header.transform;
        region.missionRegion = Child(header, "Missions");
        for (int i = 0; i < MISSION_SLOTS; i++)
        {
            // Each slot's children are Image, Text, then Check, at indexes 0, 1 and 2. The check
            // starts hidden until a mission completes.
            var slot = Child(region.missionRegion, "Mission" + i);
            Child(slot, "Image", typeof(Image));
            Child(slot, "Text", typeof(Text));
            Child(slot, "Check").SetActive(false);
        }
        region.missionSprites = Sprites("mission", 4);
        region.timeRegion = Child(header, "Time");
        region.timer = Child(region.timeRegion, "Timer", typeof(Text), typeof(TimerText)).GetComponent<TimerText>();
        region.moveRegion = Child(header, "Moves");
        region.numMove = Child(region.moveRegion, "Number", typeof(Text), typeof(CTextNumber)).GetComponent<CTextNumber>();
        region.progress = Child(header, "Progress", typeof(Image), typeof(CProgress)).GetComponent<CProgress>();
        region.score = Child(header, "Score", typeof(Text), typeof(CTextNumber)).GetComponent<CTextNumber>();
        region.levelText = Child(header, "Level", typeof(Text)).GetComponent<Text>();
        region.noFindMatch = Child(header, "NoFindMatch", typeof(Animator)).GetComponent<Animator>();
        region.finalTry = Child(header, "FinalTry", typeof(Animator)).GetComponent<Animator>();
        region.good = Child(header, "Good", typeof(Animator)).GetComponent<Animator>();
        region.excellent = Child(header, "Excellent", typeof(Animator)).GetComponent<Animator>();
        return region;
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        // The isPrefab flag sets these objects apart from the scene objects that Child creates.
        var prefab = new GameObject(name) { isPrefab = true };
        foreach (var type in components)
        {
            prefab.AddComponent(type);
        }
        return prefab;
    }

    private static T TilePrefab<T>(string name, Tile.TileType type) where T : Tile
    {
        // Every tile gets an Image for its sprite and an Animator, whose "shake" flag Describe
        // reads, before the tile component itself.
        var tile = Prefab(name, typeof(Image), typeof(Animator), typeof(T)).GetComponent<T>();
        tile.type = type;
        return tile;
    }

    private static T DialogPrefab<T>(DialogController controller, DialogType type) where T : Dialog
    {
        // The prefab is named after its DialogType and stored in the controller's slot for that
        // type.
        var dialog = Prefab(type.ToString(), typeof(T)).GetComponent<T>();
        controller.baseDialogs[(int)type] = dialog;
        return dialog;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        foreach (var type in components)
        {
            child.AddComponent(type);
        }
        return child;
    }

    private static Text Label(Dialog dialog, string name)
    {
        return Child(dialog.gameObject, name, typeof(Text)).GetComponent<Text>();
    }

    private static Sprite[] Sprites(string name, int count)
    {
        // Sprite names are the base name followed by the index, so "tile0" to "tile5" for six
        // sprites.
        return Enumerable.Range(0, count).Select(i => new Sprite { name = name + i }).ToArray();
    }
}
