/*
 * Walking the waypoint graph through the navigation buttons (the movement and view controllers,
 * Waypoint, WaypointUISwitch, the walking actions) and the navigation help that makes a button's
 * ButtonHighlighter pulse toward the quest's trigger waypoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYNEDOR.Dorvarel.Animation;
using SYNEDOR.Dorvarel.Audio;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.HelpSystems;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.Quest;
using SYNEDOR.Dorvarel.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Each test builds a small waypoint scene and records the movement events in _events in the
    /// order they fire. xUnit makes a new instance for each test, so the list and the static
    /// subscriptions belong to one test.
    /// </summary>
    public class NavigationTests : WorldFixture, IDisposable
    {
        private readonly List<string> _events = new();

        public NavigationTests()
        {
            WaypointMovementController.OnTargetWaypointReached += Reached;
            WaypointMovementController.OnTargetWaypointChanged += Changed;
        }

        // The static events outlive the test, so its listeners go.
        public new void Dispose()
        {
            WaypointMovementController.OnTargetWaypointReached -= Reached;
            WaypointMovementController.OnTargetWaypointChanged -= Changed;
            base.Dispose();
        }

        /// <summary>
        /// Entries read like "reached Gate", "target Hall" and "walking True", so the tests can
        /// compare whole sequences.
        /// </summary>
        private void Reached(Waypoint waypoint) => _events.Add("reached " + waypoint.WaypointName);

        private void Changed(Waypoint waypoint) => _events.Add("target " + waypoint.WaypointName);

        private Waypoint _gate, _hall, _lab;

        /// <summary>
        /// Yaw 180 makes a waypoint face -z, as the lab does.
        /// </summary>
        private static Waypoint Point(string name, float x, float z, float yaw = 0, bool enforceForward = false)
        {
            var waypoint = new GameObject(name).AddComponent<Waypoint>().Set(("_waypointName", name), ("_enforceForwardVector", enforceForward));
            waypoint.transform.SetPositionAndRotation(new Vector3(x, 0, z), Quaternion.Euler(0, yaw, 0));
            return waypoint;
        }

        /// <summary>
        /// Neighbour order matters: it is the order of the navigation button labels and of
        /// GetNeighbourIndex.
        /// </summary>
        private static void Link(Waypoint waypoint, params Waypoint[] neighbours) => waypoint.Set("_neighborWaypoints", neighbours);

        /// <summary>Gate (0, 0) - Hall (0, 4) - Lab (-4, 4), the lab facing back (-z) with an enforced forward.</summary>
        private void Tour()
        {
            _gate = Point("Gate", 0, 0);
            _hall = Point("Hall", 0, 4);
            _lab = Point("Lab", -4, 4, 180, true);
            Link(_gate, _hall);
            Link(_hall, _gate, _lab);
            Link(_lab, _hall);
        }

        /// <summary>A body on the floor, walking at 2 per second, so 0.5 a frame of 0.25 s.</summary>
        private WaypointMovementController Character(Waypoint start, params PlayerMoveActionController[] actions)
        {
            var body = new GameObject("Max");
            body.AddComponent<NavMeshAgent>().speed = 2;
            var mover = body.AddComponent<WaypointMovementController>().Set(("_startPoint", start), ("_additionalActionControllers", actions));
            // Subscribed before the first frame, so no status change is missed.
            mover.OnMoveStatusChanged += walking => _events.Add("walking " + walking);
            return mover;
        }

        /// <summary>
        /// The switch lives on its own object and toggles the returned panel, whose activeSelf the
        /// tests read; the target may be null.
        /// </summary>
        private static GameObject Switch(Waypoint target, bool defaultState)
        {
            var parent = new GameObject("Panel");
            new GameObject("Switch").AddComponent<WaypointUISwitch>().Set(("_targetWaypoint", target), ("_UIParent", parent), ("_defaultState", defaultState));
            return parent;
        }

        private static void Frames(int count) => Host.RunFrames(count, 0.25f);

        /// <summary>
        /// Each button gets a highlighter that scales over 1 s and a label child, and sits under
        /// canvas, or at the root when canvas is null. A view controller bound to the mover gets
        /// all of them.
        /// </summary>
        private static Button[] View(WaypointMovementController mover, int count, Transform canvas = null)
        {
            var buttons = new Button[count];
            for (int i = 0; i < count; i++)
            {
                buttons[i] = new GameObject("Button " + i).AddComponent<Button>();
                buttons[i].gameObject.AddComponent<ButtonHighlighter>().Set("_scaleTime", 1f);
                buttons[i].transform.SetParent(canvas);
                new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(buttons[i].transform);
            }
            new GameObject("View").AddComponent<WaypointViewController>().Set(("_navigationButtons", buttons), ("_characterMover", mover));
            return buttons;
        }

        /// <summary>
        /// Only active buttons are listed, so buttons beyond a waypoint's neighbours drop out.
        /// </summary>
        private static string[] Labels(Button[] buttons) => buttons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();

        /// <summary>
        /// The state is triggered at one waypoint; given a condition, it gets a transition to next
        /// for when that condition is true.
        /// </summary>
        private static QuestState State(Waypoint trigger, BasicCondition condition = null, QuestState next = null)
        {
            var state = new GameObject("State").AddComponent<QuestState>().Set("_waypointTriggers", new[] { new { Waypoint = trigger } });
            return condition == null ? state : state.Set("_transitions", new[] { new { Condition = condition, RequiredState = true, TargetState = next } });
        }

        // The tour from the gate, two buttons, the quest and the help.
        private Button[] HelpScene(Func<QuestState> start, float perWaypoint, float perQuest, Transform canvas = null)
        {
            // start is a delegate because the tests build states from _lab and the other
            // waypoints, which stay null until Tour runs inside this load.
            return Host.Load(() =>
            {
                Tour();
                new GameObject("Quest").AddComponent<QuestManager>().Set("_startState", start());
                var buttons = View(Character(_gate), 2, canvas);
                new GameObject("Help").AddComponent<NavigationHelpSystem>().Set(("_helpTimePerWaypoint", perWaypoint), ("_helpTimePerQuest", perQuest),
                    ("_navigationButtonHighlighters", buttons.Select(b => b.GetComponent<ButtonHighlighter>()).ToArray()));
                return buttons;
            });
        }

        // The x scales of the buttons, frame after frame.
        private static List<float> Scales(int frames, params Button[] buttons)
        {
            var scales = new List<float>();
            for (int i = 0; i < frames; i++)
            {
                Frames(1);
                scales.AddRange(buttons.Select(b => b.transform.localScale.x));
            }
            return scales;
        }

        /// <summary>
        /// Runs up to 100 frames (25 s) until done holds, then fails the test if it still does not.
        /// </summary>
        private static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Frames(1);
            }
            Assert.True(done());
        }

        [Fact]
        public void ClickingANavigationButtonWalksToItsWaypointAndTheButtonsAndSwitchesFollow()
        {
            Button[] buttons = null;
            WaypointMovementController max = null;
            GameObject atHall = null, atAny = null;
            Host.Load(() =>
            {
                Tour();
                // The gate is raised to y 2 and the body starts at (5, 0, -3) facing back. After
                // the first frame the body is at the origin with the gate's rotation, so it keeps
                // floor height.
                _gate.transform.position = new Vector3(0, 2, 0);
                max = Character(_gate);
                max.transform.SetPositionAndRotation(new Vector3(5, 0, -3), Quaternion.Euler(0, 180, 0));
                buttons = View(max, 3);
                atHall = Switch(_hall, true);
                atAny = Switch(null, false);
            });

            // The body is placed in the first frame without any event; the gate is reported
            // reached only in the second.
            Frames(1);
            Assert.Equal(Vector3.zero, max.transform.position);
            Assert.True(max.transform.rotation == _gate.transform.rotation);
            Assert.Empty(_events);
            Frames(1);
            Assert.Equal(new[] { "reached Gate" }, _events);
            // The gate has one neighbour, so two of the three buttons are hidden.
            Assert.Equal(new[] { "Hall" }, Labels(buttons));
            Assert.True(atHall.activeSelf && atAny.activeSelf);

            // A click reports the new target and the start of walking at once, before any frame
            // runs.
            buttons[0].onClick.Invoke();
            Assert.Equal(new[] { "reached Gate", "target Hall", "walking True" }, _events);
            Assert.False(atAny.activeSelf);
            // At 0.5 a frame the body is at z 3.5 after seven frames and reaches the hall, 4 away,
            // on the eighth.
            Frames(7);
            Assert.Equal(new Vector3(0, 0, 3.5f), max.transform.position);

            Frames(1);
            Assert.Equal(new[] { "reached Hall", "walking False" }, _events.Skip(3));
            // The hall's labels follow its neighbour order. At the hall the hall panel hides and
            // the panel without a target shows again.
            Assert.Equal(new[] { "Gate", "Lab" }, Labels(buttons));
            Assert.True(!atHall.activeSelf && atAny.activeSelf);

            // Leaving the hall for the lab shows the hall panel again and hides the panel without
            // a target.
            buttons[1].onClick.Invoke();
            Assert.Equal("target Lab", _events[5]);
            Assert.True(atHall.activeSelf && !atAny.activeSelf);
        }

        [Fact]
        public void AFarSideTargetStopsTheAgentWhileTheBodyTurnsAndAnEnforcedForwardDelaysTheEnd()
        {
            WaypointMovementController max = Host.Load(() =>
            {
                Tour();
                return Character(_hall);
            });
            var agent = max.GetComponent<NavMeshAgent>();
            // Two frames: the body is placed, then the hall is reported reached.
            Frames(2);

            // 90° to the left: the body turns 7.5° a frame (30°/s) until 40° or less remain.
            max.MoveToPosition(_lab);
            Frames(2);
            // After two frames of turning the agent is still held stopped, at -15°.
            Assert.True(agent.isStopped);
            Assert.True(max.transform.rotation == Quaternion.Euler(0, -15, 0));
            RunUntil(() => !agent.isStopped);
            // Seven turns reach -52.5°, leaving 37.5° of the 90, the first value of 40 or less; by
            // then the body has moved 0.5 along -x.
            Assert.True(max.transform.rotation == Quaternion.Euler(0, -52.5f, 0));
            Assert.Equal(new Vector3(-0.5f, 0, 4), max.transform.position);

            // With an enforced forward the arrival is reported first, and walking ends only after
            // the body has turned to the lab's 180° yaw.
            RunUntil(() => _events.Contains("reached Lab"));
            Assert.Equal("reached Lab", _events.Last());
            RunUntil(() => _events.Last() == "walking False");
            Assert.True(max.transform.rotation == _lab.transform.rotation);
            Assert.False(agent.isStopped);
        }

        [Fact]
        public void AClickDuringTheArrivalTurnEndsTheTurnAndOnlyTheNewWalkReportsItsEnd()
        {
            WaypointMovementController max = Host.Load(() =>
            {
                Tour();
                return Character(_hall);
            });
            Frames(2);
            max.MoveToPosition(_lab);
            // One frame after reaching the lab the body is still in its arrival turn, and the log
            // is cleared there.
            RunUntil(() => _events.Contains("reached Lab"));
            Frames(1);
            _events.Clear();

            max.MoveToPosition(_hall);
            RunUntil(() => _events.Contains("reached Hall"));
            // The interrupted lab walk adds no walking False of its own, so only the new walk's
            // four events appear.
            Assert.Equal(new[] { "target Hall", "walking True", "reached Hall", "walking False" }, _events);
        }

        [Fact]
        public void TheWalkingActionsPlayStepClipsAndSetTheAnimatorWhileWalking()
        {
            MoveAudioAction steps = null;
            Animator animator = null;
            WaypointMovementController max = Host.Load(() =>
            {
                Tour();
                var feet = new GameObject("Feet");
                // A 0.5 s step clip with 0.25 s between clips means, at 0.25 s frames, two frames
                // playing and one silent.
                steps = feet.AddComponent<MoveAudioAction>().Set(("_audioClips", new[] { Clip("step", 0.5f) }), ("_clipDelay", 0.25f));
                var animation = feet.AddComponent<MaxAnimationController>();
                // The Animator is read from the same object as the animation controller.
                animator = feet.GetComponent<Animator>();
                return Character(_gate, steps, animation);
            });
            var source = steps.GetComponent<AudioSource>();
            Frames(2);
            Assert.False(animator.GetBool("walking"));

            max.MoveToPosition(_hall);
            // The walking bool is set as soon as the move starts, before any frame runs.
            Assert.True(animator.GetBool("walking"));
            var playing = new List<bool>();
            for (int i = 0; i < 8; i++)
            {
                Frames(1);
                playing.Add(source.isPlaying);
            }

            // 0.5 s clip, 0.25 s gap, and the clip under way is cut off on arrival (the eighth frame).
            Assert.Equal(new[] { true, true, false, true, true, false, true, false }, playing);
            Assert.False(animator.GetBool("walking"));
        }

        [Fact]
        public void FewerButtonsThanNeighboursShowTheFirstAndWarn()
        {
            Button[] buttons = Host.Load(() =>
            {
                Tour();
                // The hall has two neighbours but only one button.
                return View(Character(_hall), 1);
            });
            Frames(1);

            Assert.Equal(new[] { "Gate" }, Labels(buttons));
            // The warning is matched by a fragment of its text.
            Assert.Contains(Logged(LogType.Warning), w => w.Contains("more than 4 neighbors"));
        }

        [Fact]
        public void FindPathToTargetGivesTheReversedPathOrFalseAndNonNeighboursHaveIndexMinusOne()
        {
            // Tour runs outside Host.Load, since the path search needs only the linked waypoints.
            Tour();

            // Each call gets a fresh empty collection. The path lists the target first and the
            // start last: from the gate to the lab it is lab, hall, gate.
            Assert.True(_gate.FindPathToTarget(_lab, new(), out var path));
            Assert.Equal(new[] { _lab, _hall, _gate }, path);
            Assert.True(_gate.FindPathToTarget(_gate, new(), out path));
            Assert.Equal(new[] { _gate }, path);
            // Lone has no links, so no path exists and path comes back null.
            Assert.False(_gate.FindPathToTarget(Point("Lone", 9, 9), new(), out path));
            Assert.Null(path);

            // Indices follow Link order: the hall lists the gate, then the lab, while the gate
            // does not list the lab.
            Assert.Equal(1, _hall.GetNeighbourIndex(_lab));
            Assert.Equal(-1, _gate.GetNeighbourIndex(_lab));
        }

        [Fact]
        public void AfterIdleTimeTheButtonTowardTheQuestTargetPulsesUntilAWaypointIsReached()
        {
            // Per-waypoint help is due after 2 s and quest help after 100 s, so only the waypoint
            // timer matters; the trigger is the lab, reached through the hall.
            Button[] buttons = HelpScene(() => State(_lab), 2, 100);

            // The gate is reached in frame 2; two seconds later the help lights the way to the hall.
            Assert.All(Scales(9, buttons), s => Assert.Equal(1f, s));
            // The pulse swings the scale between 0.9 and 1.1 on the button to the hall, the gate's
            // only neighbour.
            var pulse = Scales(12, buttons[0]);
            Assert.Equal(1.1f, pulse.Max(), 3);
            Assert.Equal(0.9f, pulse.Min(), 3);

            // Reaching a waypoint resets the pulsing button to scale one and restarts the 2 s.
            // Seven flat frames follow, then the lab button, second in the hall's list, pulses.
            buttons[0].onClick.Invoke();
            RunUntil(() => _events.Contains("reached Hall"));
            Assert.Equal(Vector3.one, buttons[0].transform.localScale);
            Assert.All(Scales(7, buttons), s => Assert.Equal(1f, s));
            Assert.Contains(Scales(2, buttons[1]), s => s != 1f);
        }

        [Fact]
        public void AQuestChangeStopsTheHelpAndRestartsTheQuestTime()
        {
            var talked = Host.Asset<BasicCondition>();
            // Here only the 2 s quest timer matters; the condition leads to a new state with the
            // same lab trigger.
            Button[] buttons = HelpScene(() => State(_lab, talked, State(_lab)), 100, 2);

            Assert.Contains(Scales(10, buttons[0]), s => s != 1f);
            // The state change resets the scale at once and restarts the quest time, so the pulse
            // returns only after seven flat frames.
            talked.SetState(true);
            Assert.Equal(1f, buttons[0].transform.localScale.x);
            Assert.All(Scales(7, buttons), s => Assert.Equal(1f, s));
            Assert.Contains(Scales(3, buttons[0]), s => s != 1f);
        }

        [Fact]
        public void NothingLightsBeforeTheFirstWaypointForTheCurrentOneAnUnreachableOneOrAnInactiveButton()
        {
            BasicCondition toLone = Host.Asset<BasicCondition>(), toLab = Host.Asset<BasicCondition>();
            var canvas = new GameObject("Navigation canvas");
            // Help is due from the first frame, before the start point is reported as reached.
            Button[] buttons = HelpScene(() => State(_gate, toLone, State(Point("Lone", 9, 9), toLab, State(_lab))), 0.25f, 100, canvas.transform);

            // While the trigger is the gate, where the body stands, nothing pulses.
            Assert.All(Scales(8, buttons), s => Assert.Equal(1f, s));
            // Lone is not linked to the tour, so with no path to it nothing pulses.
            toLone.SetState(true);
            Assert.All(Scales(8, buttons), s => Assert.Equal(1f, s));
            // With the canvas off, the buttons are inactive in the hierarchy though their own
            // activeSelf stays true. The lab is reachable now, yet nothing pulses until the canvas
            // is back, and then it starts within two frames.
            canvas.SetActive(false);
            toLab.SetState(true);
            Assert.All(Scales(8, buttons), s => Assert.Equal(1f, s));

            canvas.SetActive(true);
            Assert.Contains(Scales(2, buttons[0]), s => s != 1f);
        }
    }
}
