/*
 * The lab path-planning mini-game: playing its levels, its level-design helpers, and the grid,
 * tile and enemy rules they rest on.
 */
using System;
using System.Linq;
using SYNEDOR.Dorvarel.MiniGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Plays the lab mini-game through its controllers and checks its level-design helpers and grid
    /// rules. Layouts are strings with one Codes character per tile; Grid splits them into rows and
    /// maps each character to a LabTileType by its index, so the character order must follow the
    /// enum. Scene builds the controller object with its UI objects, buttons, sound, prefabs and
    /// grid, and keeps references in fields that Entities, Shown and Buttons read back. Time
    /// advances in quarter-second frames, four per second.
    /// </summary>
    public class LabTests : WorldFixture
    {
        // One character a tile type, in enum order: walls, floor, the eight bed pieces.
        private const string Codes = "|CETX.abcdefgh";
        // Walls along the top and left, a bed at (2, 2); row by row.
        private const string LabLayout = "C|||E" + "|...." + "|.h.." + "E....";

        /// <summary>
        /// Each test runs on a new instance, so every test builds its own sprites, one per tile
        /// type in enum order, each named by its code character.
        /// </summary>
        private readonly Sprite[] _sprites;
        private readonly LabTileVisualDefinitions _visuals;
        private GameObject _general, _area, _tutorial, _inputs, _animating, _endMessage;
        private Transform _grid;
        private Button _start, _remove, _clear;
        private AudioSource _audio;
        /// <summary>
        /// Counts calls to OnAllLevelsCompleted.
        /// </summary>
        private int _allCompleted;

        public LabTests()
        {
            _sprites = Codes.Select(c => Host.Sprite(c.ToString())).ToArray();
            // Sprite i is given to type i, so sprites and Codes share one index.
            _visuals = Host.Asset<LabTileVisualDefinitions>(("_tiles", _sprites.Select((s, i) => new { Type = (LabTileType)i, Sprite = s }).ToArray()));
        }

        /// <summary>
        /// Chunk splits the layout into rows of a given number of characters, and each row becomes
        /// one row of tile types.
        /// </summary>
        private static LabDefinition Grid(int columns, string layout) => Host.Asset<LabDefinition>(("_rows", layout.Chunk(columns)
            .Select(row => new { Row = row.Select(c => (LabTileType)Codes.IndexOf(c)).ToArray() }).ToArray()));

        private static LabLevelModel Level(LabDefinition tiles, Vector2Int start, Vector2Int goal, float speed, params LabEnemyBehaviorDefinition[] enemies) => Host.Asset<LabLevelModel>(
            ("LabTiles", tiles), ("EnemyBehaviors", enemies), ("DorvarelSpeed", speed), ("DorvarelStartPosition", start), ("DorvarelGoalPosition", goal));

        private static LabEnemyBehaviorDefinition Enemy(int x, int y, LabEnemyBehaviorType type, params Vector2Int[] offsets) => Host.Asset<LabEnemyBehaviorDefinition>(
            ("StartPosition", new Vector2Int(x, y)), ("MovementOffsets", offsets), ("BehaviorType", type));

        // The mini-game's object with its UI, one sound, prefabs, and the grid at the game area's origin.
        private GameObject Scene(params LabLevelModel[] levels)
        {
            // Robot and Enemy prefabs get a LineRenderer, which Line reads for their drawn paths.
            GameObject Prefab(string name, bool line = false) => Host.Prefab(name, root => { if (line) root.AddComponent<LineRenderer>(); });
            static GameObject New(string name) => new(name);
            // Every tile carries an editor helper holding the same visuals, so tile edits can map
            // between sprites and types in both directions.
            var tile = Host.Prefab("Tile", root => root.AddComponent<LabTileEditorHelper>().Set("_visuals", _visuals));
            return Host.Load(() =>
            {
                (_general, _area, _tutorial, _endMessage, _inputs, _animating) = (New("General"), New("Area"), New("Tutorial"), New("End"), New("Inputs"), New("Animating"));
                // The tutorial and end message start hidden so the tests can see when the game
                // shows them.
                _tutorial.SetActive(false);
                _endMessage.SetActive(false);
                (_start, _remove, _clear) = (New("Start").AddComponent<Button>(), New("Remove").AddComponent<Button>(), New("Clear").AddComponent<Button>());
                var grid = New("Grid").AddComponent<GridLayoutGroup>();
                grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                (_grid = grid.transform).SetParent(_area.transform);
                var lab = New("Lab");
                _audio = lab.AddComponent<AudioSource>();
                var allCompleted = new UnityEvent();
                allCompleted.AddListener(() => _allCompleted++);
                // Only LabGameController is added; the UI, audio, view and level components are
                // then fetched from the same object.
                lab.AddComponent<LabGameController>().Set(("_levels", levels), ("OnAllLevelsCompleted", allCompleted));
                lab.GetComponent<LabGameUIController>().Set(("_disabledDuringGameObjects", new[] { _general }), ("_enabledDuringGameObjects", new[] { _area }),
                    ("_tutorialViewParent", _tutorial), ("_gameAreaObjectsParent", _area), ("_inputButtonsParent", _inputs), ("_animatingMessageParent", _animating),
                    ("_levelEndMessageObject", _endMessage), ("_startMovementButton", _start), ("_removeLastInputButton", _remove), ("_clearPathButton", _clear));
                // One 0.5 s clip serves all three sounds, so any sound plays for two frames.
                var sound = Clip("sound", 0.5f);
                lab.GetComponent<LabAudioController>().Set(("_audioSource", _audio), ("_pathBlockedAudio", sound), ("_collisionAudio", sound), ("_levelCompletedAudio", sound));
                // Warnings show for 0.5 s, two frames. The 500 by 400 area gives 100-unit cells
                // for five columns and four rows, and 200-unit cells for the two by two level, the
                // 400 height over two rows.
                lab.GetComponent<LabLevelView>().Set(("_warningDisplayTime", 0.5f), ("_labGrid", grid), ("_tileVisuals", _visuals), ("_tilePrefab", tile),
                    ("_dorvarelVisualPrefab", Prefab("Robot", true)), ("_dorvarelGoalPrefab", Prefab("Goal")), ("_enemyVisualPrefab", Prefab("Enemy", true)),
                    ("_crashPrefab", Prefab("Crash")), ("_blockedPrefab", Prefab("Blocked")), ("_labAreaWidth", 500f), ("_labAreaHight", 400f));
                // The win message stays 1 s, four frames.
                lab.GetComponent<LabLevelController>().Set("_winMessageDisplayTime", 1f);
                return lab;
            });
        }

        /// <summary>
        /// Spawned markers sit directly under the area, named after their prefab plus (Clone);
        /// Entity expects exactly one.
        /// </summary>
        private Transform[] Entities(string prefab) => _area.transform.Cast<Transform>().Where(t => t.name == prefab + "(Clone)").ToArray();

        private Transform Entity(string prefab) => Entities(prefab).Single();

        /// <summary>
        /// Only active grid children count, so spare tiles hidden after a smaller level are left
        /// out. Order follows the layout's row-by-row order.
        /// </summary>
        private Sprite[] Shown() => _grid.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Image>().sprite).ToArray();

        private Sprite[] SpritesOf(string layout) => layout.Select(c => _sprites[Codes.IndexOf(c)]).ToArray();

        private (bool, bool, bool) Buttons() => (_start.interactable, _remove.interactable, _clear.interactable);

        private static Vector3[] Line(Transform entity)
        {
            var line = entity.GetComponent<LineRenderer>();
            return Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();
        }

        // A cell's world position: from the grid's upper left, rows downward.
        private static Vector3 At(int x, int y, float cell = 100) => new(x * cell, -y * cell, 0);

        private static bool On(Component entity) => entity.gameObject.activeSelf;

        private static void Run(int frames) => Host.RunFrames(frames, 0.25f);

        private static void Steps(params Action[] steps) => Array.ForEach(steps, step => step());

        [Fact]
        public void StartLabMiniGamePlansPlaysCrashesWinsAndEndsAfterTheLastLevel()
        {
            // Level 0 uses the five by four layout, start (1,1), goal (4,3) and speed 1. Its
            // patrol enemy at (3,1) has one offset of Vector2Int.up, which moves it to row 2
            // because rows run downward. Level 1 is a plain two by two floor at speed 2.
            var lab = Scene(Level(Grid(5, LabLayout), new(1, 1), new(4, 3), 1, Enemy(3, 1, LabEnemyBehaviorType.Patrol, Vector2Int.up)), Level(Grid(2, "...."), new(0, 0), new(1, 0), 2));
            var c = lab.GetComponent<LabLevelController>();

            lab.GetComponent<LabGameController>().StartLabMiniGame();
            Assert.Equal((false, true), (_general.activeSelf, _area.activeSelf));
            Assert.Equal(SpritesOf(LabLayout), Shown());
            // Under a wall a straight piece turns upright and an end turns over; the top row stays.
            Assert.True(_grid.GetChild(1).localRotation == Quaternion.identity && _grid.GetChild(5).localRotation == Quaternion.Euler(0, 0, 90));
            Assert.True(_grid.GetChild(15).localRotation == Quaternion.Euler(0, 0, 180));

            // Entities appear only after a frame. The enemy's line runs from cell (3,1) to (3,2)
            // and back, each point 25 left of and 25 below the cell's At position.
            Run(1);
            Transform robot = Entity("Robot"), enemy = Entity("Enemy"), crash = Entity("Crash"), blocked = Entity("Blocked");
            Assert.Equal((At(1, 1), At(4, 3), At(3, 1)), (robot.position, Entity("Goal").position, enemy.position));
            Assert.Equal(new Vector3[] { new(275, -125, 0), new(275, -225, 0), new(275, -125, 0) }, Line(enemy));
            Assert.False(_tutorial.activeSelf);
            // The tutorial waits one more frame, and the game area is hidden while it shows.
            Run(1);
            Assert.Equal((true, false), (_tutorial.activeSelf, _area.activeSelf));
            lab.GetComponent<LabGameUIController>().HideTutorial();
            Assert.Equal((false, true), (_tutorial.activeSelf, _area.activeSelf));

            // Steps into walls: the marker on the edge toward them; the second sound is dropped.
            c.MoveDorvarelUp();
            // From (1,1) at (100,-100), the wall above puts the marker half a cell up, at
            // (100,-50); the wall to the left puts it at (50,-100).
            Assert.Equal(new Vector3(100, -50, 0), blocked.localPosition);
            Assert.True(On(blocked) && _audio.isPlaying);
            Run(1);
            c.MoveDorvarelLeft();
            Assert.Equal(new Vector3(50, -100, 0), blocked.localPosition);
            Run(1);
            // Half a second after the first sound it has ended, so no second sound was started.
            // The marker, shown again by the second block, lasts until 0.5 s after that block.
            Assert.Equal((false, true), (_audio.isPlaying, On(blocked)));
            Run(1);
            Assert.False(On(blocked));

            Assert.Equal((false, false, false), Buttons());
            // Three steps right and two down reach the goal; the drawn path keeps only the start,
            // the turn and the end.
            Steps(c.MoveDorvarelRight, c.MoveDorvarelRight, c.MoveDorvarelRight, c.MoveDorvarelDown, c.MoveDorvarelDown);
            Assert.Equal(new[] { At(1, 1), At(4, 1), At(4, 3) }, Line(robot));
            Assert.Equal((true, true, true), Buttons());
            c.RemoveLastInput();
            Assert.Equal(new[] { At(1, 1), At(4, 1), At(4, 2) }, Line(robot));
            // A plan that ends off the goal disables Start, while Remove and Clear stay usable.
            Assert.Equal((false, true, true), Buttons());
            c.MoveDorvarelDown();

            // The patrol comes back up column 3 as the robot passes it.
            c.StartDorvarelPath();
            Assert.Equal((false, true), (_inputs.activeSelf, _animating.activeSelf));
            // Six frames (1.5 s) pass without a crash. At 1.75 s the robot, 2.75 cells along at
            // one cell a second, meets the patrol, the run stops, and the inputs come back.
            Run(6);
            Assert.False(On(crash));
            Run(1);
            Assert.True(On(crash) && _audio.isPlaying && _inputs.activeSelf && !_animating.activeSelf);
            Assert.True(crash.position == robot.position && robot.position == new Vector3(275, -100, 0));
            // The crash marker lasts 0.5 s. Then both movers return to their starts, and the plan
            // is kept.
            Run(1);
            Assert.True(On(crash));
            Run(1);
            Assert.False(On(crash));
            Assert.Equal((At(1, 1), At(3, 1)), (robot.position, enemy.position));
            Assert.Equal((true, true, true), Buttons());

            c.ClearDorvarelPath();
            Assert.Equal((false, false, false), Buttons());
            Assert.Equal(new[] { At(1, 1) }, Line(robot));
            Steps(c.MoveDorvarelDown, c.MoveDorvarelDown, c.MoveDorvarelRight, c.MoveDorvarelRight, c.MoveDorvarelRight, c.StartDorvarelPath);
            // After 2 s the robot has gone down two rows to (1,3), and the patrol is back at its
            // start.
            Run(8);
            Assert.Equal((At(1, 3), At(3, 1)), (robot.position, enemy.position));
            // The goal counts once the robot's rounded cell is the goal cell.
            Run(9);
            // At 4.25 s the robot is 3.25 cells across, which rounds to 3. At 4.5 s it is 3.5
            // across, rounding to the goal's 4, and the end message and its sound appear.
            Assert.False(_endMessage.activeSelf);
            Run(1);
            Assert.True(_endMessage.activeSelf && _audio.isPlaying);
            // The message stays 1 s, four frames, before the next level loads.
            Run(3);
            Assert.True(_endMessage.activeSelf);
            Run(1);
            Assert.False(_endMessage.activeSelf);

            // Level 1: two by two cells of 200, no enemies, the robot at twice the speed.
            Run(1);
            // In level 1 the cells are 200 units. The enemy object from level 0 is hidden rather
            // than removed.
            Assert.Equal((At(0, 0), At(1, 0, 200)), (robot.position, Entity("Goal").position));
            Assert.False(On(enemy));
            Steps(c.MoveDorvarelRight, c.StartDorvarelPath);
            // Speed 2 covers the single cell in 0.5 s. OnAllLevelsCompleted fires only after the
            // last win message's second, once the starting UI is back.
            Run(2);
            Assert.True(_endMessage.activeSelf);
            Assert.Equal(0, _allCompleted);
            Run(4);
            Assert.Equal((true, false, 1), (_general.activeSelf, _area.activeSelf, _allCompleted));
        }

        [Fact]
        public void TileEditsAreSavedIntoTheLevelAndClearRemovesEverythingTheViewBuilt()
        {
            var level = Level(Grid(5, LabLayout), new(1, 1), new(4, 3), 1, Enemy(3, 1, LabEnemyBehaviorType.Stay));
            var lab = Scene(level);
            var view = lab.GetComponent<LabLevelView>();
            // SetupGameUI readies the view without starting the game.
            lab.GetComponent<LabGameUIController>().SetupGameUI();
            // A bigger level first, so the smaller one leaves ten spare tiles hidden at the grid's end.
            view.ChangeLevel(Level(Grid(6, new string('.', 30)), new(0, 0), new(5, 4), 1));
            Run(1);
            view.ChangeLevel(level);
            Run(1);
            // Tiles are laid out row by row, five to a row.
            LabTileEditorHelper Helper(int x, int y) => _grid.GetChild(x + 5 * y).GetComponent<LabTileEditorHelper>();

            // Floor cycles on to the first bed piece, the last bed piece wraps to the first wall.
            Helper(1, 1).CycleImage();
            Helper(2, 2).CycleImage();
            Helper(4, 1).SetImage(LabTileType.Wall_FourWay);
            // Rotate turns the top-row wall a quarter turn; the Shown check below compares sprites
            // only, so it ignores the rotation.
            Helper(1, 0).Rotate();
            Assert.True(_grid.GetChild(1).localRotation == Quaternion.Euler(0, 0, 90));
            const string edited = "C|||E" + "|a..X" + "|.|.." + "E....";
            Assert.Equal(SpritesOf(edited), Shown());

            // Saving writes the shown types into the asset, indexed [row, column], without a
            // warning, and loading the level again shows the edits.
            view.SaveCurrentLayout();
            Assert.Equal(edited.Select(t => (LabTileType)Codes.IndexOf(t)), Enumerable.Range(0, 20).Select(i => level.LabTiles[i / 5, i % 5]));
            Assert.Empty(Logged(LogType.Warning));
            view.ChangeLevel(level);
            Assert.Equal(SpritesOf(edited), Shown());

            // Clear leaves only the grid itself under the area. Rebuilding gives 20 tiles, and
            // after a frame the area holds six children: the grid, robot, goal, enemy, crash and
            // blocked markers.
            view.Clear();
            Assert.Equal(0, _grid.childCount);
            Assert.Equal(1, _area.transform.childCount);
            view.ChangeLevel(level);
            Assert.Equal(20, _grid.childCount);
            Run(1);
            Assert.Equal((At(1, 1), At(3, 1)), (Entity("Robot").position, Entity("Enemy").position));
            Assert.Equal(6, _area.transform.childCount);
        }

        [Fact]
        public void EnemiesTurnAtTheirPathsEndAsTheirBehaviourSays()
        {
            Vector2Int[] path = { new(2, 0), new(-1, 0) };
            // All three enemies walk two cells right then one left, from column 1 to 3 to 2; they
            // differ only in what they do when the path ends.
            var lab = Scene(Level(Grid(5, new string('.', 20)), new(0, 3), new(4, 3), 1,
                Enemy(1, 0, LabEnemyBehaviorType.Stay, path), Enemy(1, 1, LabEnemyBehaviorType.Patrol, path), Enemy(1, 2, LabEnemyBehaviorType.PingPong, path)));
            lab.GetComponent<LabGameController>().StartLabMiniGame();
            Run(2);
            lab.GetComponent<LabGameUIController>().HideTutorial();
            var enemies = Entities("Enemy");

            // With no plan the robot stays on its start while the enemies walk a cell a second.
            lab.GetComponent<LabLevelController>().StartDorvarelPath();
            Run(16);
            // At 4 s, Stay has halted at (2,0) since its path ended at 3 s. Patrol took one more
            // second back to its start at (1,1). PingPong reversed at 3 s and is back at (3,2).
            Assert.Equal(new[] { At(2, 0), At(1, 1), At(3, 2) }, enemies.Select(e => e.position));
            Run(8);
            // At 6 s, Stay is unchanged, Patrol has repeated its first two cells to (3,1), and
            // PingPong has walked two cells back to (1,2).
            Assert.Equal(new[] { At(2, 0), At(3, 1), At(1, 2) }, enemies.Select(e => e.position));
        }

        [Fact]
        public void GridIndexersThrowOutsideTheGridWhereTheValidityChecksAnswerFalse()
        {
            // Three rows of two: row 0 is wall then floor, row 1 is floor then a bed piece, row 2
            // is corner then floor.
            var level = Level(Grid(2, "|." + ".a" + "C."), new(1, 0), new(0, 1), 1);
            var tiles = level.LabTiles;
            // The int indexer is [row, column], while the Vector2Int indexer takes x as the column
            // and y as the row; both reach the corner.
            Assert.Equal(LabTileType.Wall_Corner, tiles[2, 0]);
            Assert.Equal(LabTileType.Wall_Corner, tiles[new Vector2Int(0, 2)]);
            // GridCoordinatesValid follows the same two conventions: (1,2) as a vector, (2,1) as
            // row then column.
            Assert.True(tiles.GridCoordinatesValid(new Vector2Int(1, 2)) && tiles.GridCoordinatesValid(2, 1));
            // Each point lies outside in one direction, past the 2 columns, past the 3 rows, or
            // below zero, and is also checked in the swapped int form.
            foreach (var outside in new Vector2Int[] { new(2, 0), new(0, 3), new(-1, 0), new(0, -1) })
            {
                Assert.False(tiles.GridCoordinatesValid(outside) || tiles.GridCoordinatesValid(outside.y, outside.x));
                Assert.Throws<IndexOutOfRangeException>(() => tiles[outside]);
                Assert.False(level.IsPositionValid(outside));
            }
            // Only in-grid floor is valid; the wall at (0,0) and the bed piece at (1,1) are not.
            Assert.True(level.IsPositionValid(new Vector2Int(1, 0)));
            Assert.False(level.IsPositionValid(new Vector2Int(0, 0)) || level.IsPositionValid(new Vector2Int(1, 1)));
        }

        [Fact]
        public void OnlyFloorIsWalkableAndOnlyTheFiveWallPiecesAreWalls()
        {
            foreach (LabTileType type in Enum.GetValues(typeof(LabTileType)))
            {
                Assert.Equal(type == LabTileType.Floor, type.IsWalkable());
                Assert.Equal(type.ToString().StartsWith("Wall_"), type.IsWall());
            }
            // An undefined enum value is not a wall.
            Assert.False(((LabTileType)99).IsWall());
        }

        [Fact]
        public void TileVisualsFallBackWithAWarningForATypeWithoutSpritesAndForAnUnknownSprite()
        {
            var fallback = Host.Sprite("fallback");
            // Only Wall_End has a sprite here, and _sprites[0] belongs to no entry in this
            // definition.
            var visuals = Host.Asset<LabTileVisualDefinitions>(("_fallbackSprite", fallback), ("_tiles", new[] { new { Type = LabTileType.Wall_End, Sprite = _sprites[2] } }));
            // A type without a sprite gets the fallback and one warning; an unknown sprite maps to
            // Floor and logs a second warning.
            Assert.Same(fallback, visuals.GetSprite(LabTileType.Floor_Bed_End_b));
            Assert.Single(Logged(LogType.Warning));
            Assert.Equal(LabTileType.Floor, visuals.GetTileTypeFromSprite(_sprites[0]));
            Assert.Equal(2, Logged(LogType.Warning).Count());
        }
    }
}
