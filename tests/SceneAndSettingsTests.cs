/*
 * Scene loading through the loading scene (Core.SceneManager), the graphics settings buttons
 * (GrafikSettingsController) and the small UI helpers: OpenURLHelper, Toggle, TMProAndroidFix and
 * TMPShaderManipulation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Debuggig;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.Quest;
using SYNEDOR.Dorvarel.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityHost;
using Xunit;
using Object = UnityEngine.Object;
using Scenes = UnityEngine.SceneManagement.SceneManager;
using SceneLoader = SYNEDOR.Dorvarel.Core.SceneManager;
using Toggle = SYNEDOR.Dorvarel.UI.Toggle;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Checks the game's scene loader, the graphics quality buttons and the small UI scripts in a
    /// hosted world by looking at their visible effects. Each test builds its objects with
    /// Host.Add, whose name and value pairs set the component's underscore-named fields. Time then
    /// advances with Host.RunFrames in fixed 0.125 second steps, so progress values can be checked
    /// frame by frame. The base fixture resets the world before each test.
    /// </summary>
    public class SceneAndSettingsTests : WorldFixture
    {
        /// <summary>
        /// Each call puts a new loader on a new object, so a test can get a fresh one after a scene
        /// change has destroyed the old one.
        /// </summary>
        private static SceneLoader Loader() => Host.Add<SceneLoader>(new GameObject("Scene Manager"));

        [Fact]
        public void SceneManagerResetsSharedStateThenLoadsThroughTheLoadingSceneAndQuits()
        {
            // Shared state is dirtied first: a trigger entry for the waypoint, and a condition
            // moved away from its initial true state. The asserts that follow show that adding a
            // loader alone restores both.
            var waypoint = Host.Add<Waypoint>(new GameObject("Waypoint"));
            WaypointTriggerManager.Instance.SetWaypointTrigger(waypoint, null);
            var condition = Host.Asset<BasicCondition>(("_initialState", true));
            condition.SetState(false);

            var loader = Loader();
            Assert.True(condition.GetState());
            Assert.Empty((Dictionary<Waypoint, TimelineSequenceController>)WaypointTriggerManager.Instance.Get("_triggerMap"));

            // The second scene counted here is the loading scene, opened next to the current one.
            loader.LoadScenario1();
            Assert.Equal(2, Scenes.sceneCount);
            // The slider is added only after the load call, so the progress display must find it
            // during the following frames.
            var slider = Host.Add<Slider>(new GameObject("Progress"));
            Host.RunFrames(2, 0.125f);
            // After 2 frames of 0.125 s (0.25 s) progress reads 0.3, and after 4 frames (0.5 s) it
            // reads 0.9, while the old scene stays active.
            Assert.Equal(0.3f, slider.value, 3);
            Host.RunFrames(2, 0.125f);
            Assert.Equal(0.9f, slider.value, 3);
            Assert.Equal("Scene", Scenes.GetActiveScene().name);

            Host.RunFrames(1, 0.125f);
            Assert.Equal("Scenario1_Scene", Scenes.GetActiveScene().name);
            Assert.Equal(1, Scenes.sceneCount);
            // Unity's overloaded == reports destroyed objects as null, so this proves the scene
            // switch removed every object made earlier.
            Assert.True(slider == null && loader == null && waypoint == null);

            bool quit = false;
            Application.quitting += () => quit = true;
            // The old loader was destroyed with its scene, so a new one is needed to call
            // CloseGame.
            Loader().CloseGame();
            Assert.True(quit);
        }

        [Fact]
        public void MainMenuAndScenario2LoadTheirOwnScenes()
        {
            // Each pair is a load call and the scene name expected after it; five frames (0.625 s)
            // are enough to finish the switch.
            foreach (var (load, scene) in new (Action<SceneLoader>, string)[]
                { (l => l.LoadMainMenu(), "MainMenu"), (l => l.LoadScenario2(), "HospitalStationTwin") })
            {
                load(Loader());
                Host.RunFrames(5, 0.125f);
                Assert.Equal(scene, Scenes.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Builds a button prefab with a text child, lets the controller spawn one copy per quality
        /// level under the parent, and returns the buttons in child order.
        /// </summary>
        private static List<Button> GrafikButtons()
        {
            var prefab = Host.Prefab("Button", root =>
            {
                root.AddComponent<Button>();
                var label = new GameObject("Label");
                label.transform.SetParent(root.transform);
                label.AddComponent<TextMeshProUGUI>();
            });
            var parent = new GameObject("Buttons");
            Host.Add<GrafikSettingsController>(new GameObject("Settings"),
                ("_grafikSettingsButtonPrefab", prefab), ("_grafikSettingsButtonsParent", parent));
            return parent.transform.Cast<Transform>().Select(t => t.GetComponent<Button>()).ToList();
        }

        [Fact]
        public void GrafikSettingsMakesAGermanButtonPerLevelAndAClickSetsThatLevel()
        {
            var buttons = GrafikButtons();
            Assert.Equal(new[] { "Sehr niedrig", "Niedrig", "Mittel", "Hoch", "Sehr hoch", "Ultra" },
                buttons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            int current = QualitySettings.GetQualityLevel();
            // Only the button for the current quality level is disabled.
            Assert.Equal(new[] { current }, Enumerable.Range(0, 6).Where(i => !buttons[i].interactable));

            // Clicking level 1 and then level 3 leaves level 3 set and its button the only one
            // disabled, so each click re-enables the others.
            buttons[1].onClick.Invoke();
            buttons[3].onClick.Invoke();

            Assert.Equal(3, QualitySettings.GetQualityLevel());
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 6).Where(i => !buttons[i].interactable));
        }

        [Fact]
        public void AQualityNameOutsideTheListIsUnknown()
        {
            GrafikButtons();
            var controller = Object.FindAnyObjectByType<GrafikSettingsController>();
            // The name lookup is private, so it is reached by reflection.
            var name = typeof(GrafikSettingsController).GetMethod("GetGermanNameForQuality",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            Assert.Equal("Unbekannt", name.Invoke(controller, new object[] { "Extreme" }));
        }

        [Fact]
        public void UIHelpersOpenTheirUrlToggleTheirTargetAndRaiseTheTextRenderQueue()
        {
            var helper = Host.Add<OpenURLHelper>(new GameObject("Link"), ("_url", "https://example.org/dorvarel"));
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // OpenURL writes the address to the console here, so Console.Out is captured and put
            // back in finally, even if the call throws.
            Console.SetOut(output);
            try
            {
                helper.OpenURL();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("https://example.org/dorvarel", output.ToString());

            var target = new GameObject("Panel");
            // With the start state enforced but not set, one frame is enough to deactivate the
            // target.
            var toggle = Host.Add<Toggle>(new GameObject("Toggle"), ("_targetObject", target), ("_enforceStartState", true));
            // TMPShaderManipulation comes with a text component on its object, and after one frame
            // that text's material render queue is 4000.
            var text = Host.Add<TMPShaderManipulation>(new GameObject("Text")).GetComponent<TextMeshProUGUI>();
            Assert.NotNull(Host.Add<TMProAndroidFix>(new GameObject("Fix")).GetComponent<TextMeshProUGUI>());
            Host.RunFrames(1, 0.125f);
            Assert.False(target.activeSelf);
            Assert.Equal(4000, text.fontMaterial.renderQueue);

            toggle.ToggleState();
            Assert.True(target.activeSelf);
            toggle.ForceDisable();
            Assert.False(target.activeSelf);
            toggle.ForceEnable();
            Assert.True(target.activeSelf);
        }

        [Fact]
        public void ToggleWithoutEnforcedStateKeepsTheTargetsOwnState()
        {
            var target = new GameObject("Panel");
            target.SetActive(false);
            // The start state is true but not enforced, so the target keeps its own inactive
            // state, and ToggleState flips from that state.
            var toggle = Host.Add<Toggle>(new GameObject("Toggle"), ("_targetObject", target), ("_startState", true));
            Host.RunFrames(1, 0.125f);
            Assert.False(target.activeSelf);

            toggle.ToggleState();
            Assert.True(target.activeSelf);
        }
    }
}
