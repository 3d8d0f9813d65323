/*
 * The pill-catching mini-game: a round of the machine from standby to a prepared patient, the cup
 * following the mouse, and the rules beneath them: wrong pills, stop and power-off, the pill pool.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.MiniGames;
using SYNEDOR.Dorvarel.UI;
using TMPro;
using UnityEngine;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Each test calls Build to wire one pill machine, then drives it through the controller's
    /// public button methods. It reads the results back from screen objects, animator bools, the
    /// count texts and the pill objects themselves.
    /// </summary>
    public class MediTests : WorldFixture
    {
        private MediMiniGameController _game;
        private MediCupController _cup;
        private FunnelController _funnel;
        private PillDestroyer _destroyer;
        private Pill _prefab;
        private Animator _io, _stop, _light, _dorvarel;
        /// <summary>
        /// The tests read these objects' activeSelf; _hidden and _shown are the world object hidden
        /// and the props shown while the mini-game runs.
        /// </summary>
        private GameObject _sleep, _select, _active, _wrong, _post, _subtitles, _inHand, _hidden, _shown;
        /// <summary>
        /// The count texts are kept in small, medium, large order, so a Pill.Type cast to int
        /// indexes them.
        /// </summary>
        private TextMeshProUGUI[] _counts;
        private TextMeshProUGUI _subtitle;
        /// <summary>
        /// The game sets these conditions when a patient's pills are prepared, and the tests read
        /// them with GetState.
        /// </summary>
        private BasicCondition _patient1, _patient2;
        private CinemachineVirtualCamera _camera;
        private AudioSource _hum;

        /// <summary>
        /// Creates a named object at (x, 0, 0). Passing active as false leaves it off until a
        /// controller turns it on, which is how the subtitle canvas, the cup in hand and the play
        /// props start.
        /// </summary>
        private static GameObject Go(string name, float x = 0, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0, 0);
            go.SetActive(active);
            return go;
        }

        private static T On<T>(string name) where T : Component => Go(name).AddComponent<T>();

        /// <summary>
        /// Builds the pill prefab and the machine scene. The defaults make a round predictable:
        /// five pills a patient, a fixed 1 s spawn delay (four 0.25 s frames) and no random pills.
        /// The options are applied after the defaults, so a test can override any of them by field
        /// name.
        /// </summary>
        private void Build(params (string, object)[] options)
        {
            _prefab = Host.Prefab("Pill", root =>
            {
                // Each of the three size children gets a collider; a pill shows one of them, and
                // Enter reaches the trigger through that one's collider.
                var sizes = new[] { "Small", "Medium", "Large" }.Select(n => Go(n)).ToArray();
                foreach (var size in sizes)
                {
                    size.transform.SetParent(root.transform);
                    size.AddComponent<Collider>();
                }
                root.AddComponent<Pill>().Set(("_smallPill", sizes[0]), ("_mediumPill", sizes[1]), ("_largePill", sizes[2]));
            }).GetComponent<Pill>();
            Host.Load(() =>
            {
                _game = Go("Machine").AddComponent<MediMiniGameController>().Set(("_pillsPerPatient", 5), ("_minPillSpawnDelay", 1f),
                    ("_maxPillSpawnDelay", 1f), ("_randomPillPercent", 0f)).Set(options);
                var anim = On<MediMasterAnimationController>("Master").Set(("_IOButtonAnimator", _io = On<Animator>("IO")),
                    ("_stopButtonAnimator", _stop = On<Animator>("Stop")), ("_activeLightAnimator", _light = On<Animator>("Light")));
                _counts = new[] { "S", "M", "L" }.Select(On<TextMeshProUGUI>).ToArray();
                var screen = On<MediMasterUIController>("Screen").Set(("_sleepScreenParent", _sleep = Go("Sleep")),
                    ("_patientSelectionScreenParent", _select = Go("Select")), ("_activeGameScreenParent", _active = Go("Active")),
                    ("_wrongPillCollectedScreenParent", _wrong = Go("Wrong")), ("_postGameScreenParent", _post = Go("Post")),
                    ("_requiredSmallPillsText", _counts[0]), ("_requiredMediumPillsText", _counts[1]),
                    ("_requiredLargePillsText", _counts[2]), ("_wrongPillDisplayDuration", 0.5f));
                var spawn = Go("Spawn");
                // At speed 4 with 0.25 s frames the funnel moves 1 unit a frame between the
                // borders at -2 and 2.
                _funnel = Go("Funnel").AddComponent<FunnelController>().Set(("_boarder0", Go("B0", -2).transform),
                    ("_boarder1", Go("B1", 2).transform), ("_moveSpeed", 4f), ("_restDuration", 0.5f), ("_spawnPoint", spawn.transform),
                    ("_audioSource", _hum = On<AudioSource>("Hum")), ("_movementSound", Clip("hum", 3)));
                // The spawn point is parented only after the funnel is configured; the round test
                // expects a new pill at the funnel's first child.
                spawn.transform.SetParent(_funnel.transform);
                _funnel.GetComponent<PillSpawner>().Set("_pillPrefab", _prefab);
                // The cup moves only over colliders on layer 8. The plane below is on that layer,
                // while the wall at x 15 is on layer 9 and so is ignored.
                _cup = Go("Cup").AddComponent<MediCupController>().Set("_cupMovementPlaneLayer", (LayerMask)(1 << 8));
                _destroyer = Go("Floor").AddComponent<PillDestroyer>();
                _game.Set(("_animationController", anim), ("_uiController", screen), ("_funnelController", _funnel), ("_cupController", _cup),
                    ("_pillsPreparedPatient1", _patient1 = Host.Asset<BasicCondition>()),
                    ("_pillsPreparedPatient2", _patient2 = Host.Asset<BasicCondition>()));
                var audio = _game.GetComponent<MediMiniGameAudioController>().Set(("_audioSource", On<AudioSource>("Voice")),
                    ("_subtitleCanvas", _subtitles = Go("Subtitles", 0, false)), ("_subtitlesText", _subtitle = On<TextMeshProUGUI>("Line")));
                // This is a marker text: the tests expect it back whenever a spoken line has ended
                // or been cut off.
                _subtitle.text = "...";
                // Each spoken line is a TextContainer whose text is its own name and whose clip
                // lasts 2 s, so _subtitle.text names the line that is playing.
                foreach (var line in new[] { "standby", "patientSelection", "pillCollection", "collectionCompleted", "wrongPillCollected", "stopped" })
                {
                    audio.Set("_" + line + "Audio", ScriptableObject.CreateInstance<TextContainer>().Set(("_text", line), ("_audio", Clip(line, 2))));
                }
                _game.GetComponent<MediMiniGameDorvarelController>().Set(("_dorvarelAnimator", _dorvarel = On<Animator>("Dorvarel")),
                    ("_mediCupinHand", _inHand = Go("CupInHand", 0, false)));
                _game.GetComponent<MediMiniGameUIController>().Set(("_disabledDuringPlay", new[] { _hidden = Go("World") }),
                    ("_enabledDuringPlay", new[] { _shown = Go("Props", 0, false) }), ("_minigameCamera", _camera = On<CinemachineVirtualCamera>("Cam")));
                // The camera sits at z -10, facing the plane at z 2, which is scaled 20 in x and y
                // around the origin; at x 15 only the wall lies under the pointer.
                On<Camera>("Main").transform.position = new Vector3(0, 0, -10);
                var plane = On<Collider>("Plane").transform;
                plane.gameObject.layer = 8;
                plane.position = new Vector3(0, 0, 2);
                plane.localScale = new Vector3(20, 20, 1);
                Go("Wall", 15).AddComponent<Collider>().gameObject.layer = 9;
            });
            // One frame runs so the scene starts before a test presses anything.
            Frames(1);
        }

        /// <summary>
        /// Each frame advances 0.25 s, the unit behind every frame count in these tests.
        /// </summary>
        private static void Frames(int count) => Host.RunFrames(count, 0.25f);

        /// <summary>
        /// Parses each count text after its first character; the result is in small, medium, large
        /// order.
        /// </summary>
        private int[] Counts() => _counts.Select(t => int.Parse(t.text.Substring(1))).ToArray();

        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, so pooled pills are counted; only
        /// the prefab is left out.
        /// </summary>
        private IEnumerable<Pill> Spawned() => Resources.FindObjectsOfTypeAll<Pill>().Where(p => p != _prefab);

        /// <summary>
        /// A pill counts as falling while it is active and not yet caught.
        /// </summary>
        private IEnumerable<Pill> Falling() => Spawned().Where(p => p.gameObject.activeSelf && !p.InCup);

        /// <summary>Runs one spawn delay; the pill that began to fall.</summary>
        private Pill Next()
        {
            // The snapshot is taken before the frames, so pills that were already falling are told
            // apart from the new one by reference.
            var before = Falling().ToList();
            Frames(4);
            // Single fails the test unless exactly one pill began to fall during the four frames.
            return Falling().Single(p => !before.Any(b => ReferenceEquals(b, p)));
        }

        /// <summary>
        /// GetComponentInChildren skips inactive objects, so the collider sent is the one on the
        /// visible size child.
        /// </summary>
        private static void Enter(Component volume, Pill pill) => volume.SendMessage("OnTriggerEnter", pill.GetComponentInChildren<Collider>());

        /// <summary>
        /// Powers on, lets one frame pass and picks a patient, which leaves the game collecting
        /// pills.
        /// </summary>
        private void Play(int patient)
        {
            _game.IOButtonPressed();
            Frames(1);
            _game.PatientSelected(patient);
        }

        /// <summary>
        /// True if either the IO button or the light shows on, so !IsOn asserts that both are off.
        /// </summary>
        private bool IsOn => _io.GetBool("isOn") || _light.GetBool("isOn");

        [Fact]
        public void ARoundGoesFromStandbyThroughPatientOneToAPreparedSetAndBack()
        {
            Build();
            // Entering the mini-game raises the camera priority to 200 and swaps the world object
            // for the play props; the machine itself starts in standby.
            _game.GetComponent<MediMiniGameUIController>().StartMediMiniGame();
            Assert.True(_camera.Priority == 200 && !_hidden.activeSelf && _shown.activeSelf);
            Assert.True(_sleep.activeSelf && !_select.activeSelf && !IsOn);

            _game.IOButtonPressed();
            Frames(1);
            Assert.True(_select.activeSelf && !_sleep.activeSelf && _io.GetBool("isOn") && _light.GetBool("isOn"));
            // The funnel starts at x 0 and moves toward the left border, so one frame brings it to
            // -1.
            Assert.Equal(-1f, _funnel.transform.position.x, 4);
            Assert.True(_hum.isPlaying && _hum.loop);
            Assert.True(_subtitles.activeSelf && _subtitle.text == "patientSelection");
            // The 2 s line spans eight 0.25 s frames: the subtitle is still up eight frames after
            // the press and gone on the ninth, with the marker text back.
            Frames(7);
            Assert.True(_subtitles.activeSelf);
            Frames(1);
            Assert.True(!_subtitles.activeSelf && _subtitle.text == "...");

            _game.PatientSelected(1);
            Assert.True(_active.activeSelf && !_select.activeSelf);
            int[] missing = Counts();
            // The five pills are split over three sizes with at least one of each.
            Assert.True(missing.Sum() == 5 && missing.All(n => n >= 1));

            var pill = Next();
            Assert.Equal(_funnel.transform.GetChild(0).position, pill.transform.position);
            // Only the child named after the pill's Type is active, which ties the Type names to
            // the Small, Medium and Large children.
            Assert.Equal(new[] { pill.Type.ToString() }, pill.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name));
            Assert.True(missing[(int)pill.Type] > 0);
            Enter(_cup, pill);
            // The second entry of the same pill must not count again: the needed count drops by
            // one only.
            Enter(_cup, pill);
            Assert.Same(_cup.transform, pill.transform.parent);
            missing[(int)pill.Type]--;
            Assert.Equal(missing, Counts());

            for (int i = 0; i < 4; i++)
            {
                Enter(_cup, Next());
            }
            // The fifth pill completes patient 1 only and moves the screen to post-game.
            Assert.True(_patient1.GetState() && !_patient2.GetState() && _post.activeSelf && !_active.activeSelf);
            // Two more spawn delays pass without a sixth pill, and the completion line plays.
            Frames(8);
            Assert.Equal(5, Spawned().Count());
            Assert.Equal("collectionCompleted", _subtitle.text);

            // Powering off from the post-game screen hands the cup to Dorvarel, restores the
            // camera priority and the world object, and returns every pill to the pool, inactive
            // and no longer under the cup.
            _game.IOButtonPressed();
            Assert.True(_sleep.activeSelf && !IsOn && _dorvarel.GetBool("grabRight") && _inHand.activeSelf);
            Assert.True(_camera.Priority == 10 && _hidden.activeSelf && !_shown.activeSelf);
            Assert.All(Spawned(), p => Assert.True(!p.gameObject.activeSelf && p.transform.parent == null));

            // Five caught pills of three sizes all went back to the pool: the next patient spawns no new one.
            Play(2);
            for (int i = 0; i < 5; i++)
            {
                Next();
            }
            Assert.Equal(5, Spawned().Count());
        }

        [Fact]
        public void TheCupFollowsTheMouseOverTheMaskedPlaneOnlyWhileControlledAndHeld()
        {
            Build();
            var start = _cup.transform.position;
            // The mouse is held before the game starts, so the cup must stay where it is.
            Host.SetMouse(new Vector3(3, 1, 0), true);
            Frames(1);
            Assert.Equal(start, _cup.transform.position);

            Play(1);
            Frames(1);
            // The cup takes x 3 and keeps its y and z.
            Assert.Equal(start + new Vector3(3, 0, 0), _cup.transform.position);
            // With the button released the cup does not move. Held again over x 15, where only the
            // wall outside the mask lies, the cup keeps x 3.
            Host.SetMouse(new Vector3(-4, 1, 0), false);
            Frames(1);
            Host.SetMouse(new Vector3(15, 0, 0), true);
            Frames(1);
            Assert.Equal(3f, _cup.transform.position.x, 4);

            // After stop the cup no longer follows even a held mouse over the plane.
            _game.StopButtonPressed();
            Host.SetMouse(new Vector3(-4, 1, 0), true);
            Frames(1);
            Assert.Equal(3f, _cup.transform.position.x, 4);
        }

        /// <summary>
        /// Draws pills until one repeats the size of an earlier one, then returns the earlier and
        /// the new pill; with three sizes this takes at most four draws. Pills that are not caught
        /// keep falling.
        /// </summary>
        private (Pill, Pill) TwoOfASize()
        {
            var seen = new List<Pill>();
            while (true)
            {
                var pill = Next();
                if (seen.FirstOrDefault(p => p.Type == pill.Type) is Pill twin)
                {
                    return (twin, pill);
                }
                seen.Add(pill);
            }
        }

        [Fact]
        public void AnExtraPillOfASizeStartsTheCountsOverAndLowersTheRandomChanceToNoLessThanZero()
        {
            // These options give three pills, one of each size, and a random chance of 0.15 with a
            // decay of 0.1.
            Build(("_pillsPerPatient", 3), ("_randomPillPercent", 0.15f), ("_randomChanceDecay", 0.1f));
            Play(1);
            // The expected chance after each extra pill: 0.15 - 0.1 = 0.05, then 0.05 - 0.1 is
            // held at 0.
            foreach (float chance in new[] { 0.05f, 0f })
            {
                var (first, extra) = TwoOfASize();
                Enter(_cup, first);
                Assert.Equal(2, Counts().Sum());
                // A second pill of an already caught size resets the counts to 1, 1, 1 and shows
                // the wrong-pill screen over the active one. Both pills return to the pool.
                Enter(_cup, extra);
                Assert.True(_wrong.activeSelf && _active.activeSelf);
                Assert.Equal(new[] { 1, 1, 1 }, Counts());
                Assert.True(!first.gameObject.activeSelf && first.transform.parent == null && !extra.gameObject.activeSelf);
                Assert.Equal(chance, (float)_game.Get("_randomPillPercent"), 4);
                // The wrong-pill screen lasts 0.5 s, so it is still up after one frame and gone
                // after two.
                Frames(1);
                Assert.True(_wrong.activeSelf && _subtitle.text == "wrongPillCollected");
                Frames(1);
                Assert.False(_wrong.activeSelf);
            }

            // A pill dropped on the floor goes back to the pool, and the next spawn reuses that
            // very object, so no new pill is made.
            var dropped = Next();
            int made = Spawned().Count();
            Enter(_destroyer, dropped);
            Assert.False(dropped.gameObject.activeSelf);
            Assert.Same(dropped, Next());
            Assert.Equal(made, Spawned().Count());
        }

        [Fact]
        public void StopAndPowerOffEndTheRoundAndTheNextPatientReusesEachPooledPillOnce()
        {
            Build();
            // At 1 unit a frame the funnel reaches the -2 border in two frames. It is still there
            // four frames after power-off, and the standby line plays.
            _game.IOButtonPressed();
            Frames(2);
            _game.IOButtonPressed();
            Assert.True(_sleep.activeSelf && !IsOn);
            Frames(4);
            Assert.Equal(-2f, _funnel.transform.position.x, 4);
            Assert.Equal("standby", _subtitle.text);

            Play(1);
            var caught = Next();
            Enter(_cup, caught);
            var falling = Next();
            // The power button is ignored during collection: the round stays active and its line
            // keeps playing.
            _game.IOButtonPressed();
            Assert.True(_active.activeSelf && IsOn);
            Assert.Equal("pillCollection", _subtitle.text);

            float x = _funnel.transform.position.x;
            // Stop ends the round at once: the stop animation runs, the machine goes to standby
            // and the subtitle is cleared. Both the caught pill and the falling pill return to the
            // pool.
            _game.StopButtonPressed();
            Assert.True(_stop.GetBool("stopPressed") && !IsOn && _sleep.activeSelf);
            Assert.True(!_subtitles.activeSelf && _subtitle.text == "...");
            Assert.True(!caught.gameObject.activeSelf && caught.transform.parent == null && !falling.gameObject.activeSelf);
            // For two seconds the funnel stays put and no pill spawns, so only the two pills made
            // so far exist; the stopped line is showing by the end.
            Frames(8);
            Assert.Equal(x, _funnel.transform.position.x, 4);
            Assert.Equal(2, Spawned().Count());
            Assert.Equal("stopped", _subtitle.text);

            // The new round starts with all five counts. Its five spawns reuse the two pooled
            // pills and add three, five in all.
            Play(2);
            Assert.Equal(5, Counts().Sum());
            var pills = Enumerable.Range(0, 5).Select(_ => Next()).ToList();
            Assert.Equal(5, Spawned().Count());
            // Where runs lazily, so Counts() is read again after each catch. A pill whose size is
            // already full is skipped instead of resetting the counts.
            foreach (var pill in pills.Where(p => Counts()[(int)p.Type] > 0))
            {
                Enter(_cup, pill);
            }
            // Any size still missing is caught from later spawns, up to ten of them, until the
            // post-game screen shows.
            for (int i = 0; i < 10 && !_post.activeSelf; i++)
            {
                Enter(_cup, Next());
            }
            Assert.True(_patient2.GetState() && !_patient1.GetState());

            // Stop on the post-game screen also hands the cup to Dorvarel.
            _game.StopButtonPressed();
            Assert.True(_sleep.activeSelf && _dorvarel.GetBool("grabRight") && _inHand.activeSelf);
        }
    }
}
