/*
 * Quest progression (QuestManager, QuestState, TextAudioDistributer), legacy quest tracks
 * (LegacyQuestsManager) and the branching cutscene a waypoint arrival starts
 * (WaypointTriggerManager, TimelineSequenceController, QuestUIController).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Navigation;
using SYNEDOR.Dorvarel.Quest;
using SYNEDOR.Dorvarel.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Drives quest progression and waypoint-triggered cutscenes end to end in a hosted scene: each
    /// test builds its objects inside Host.Load, advances time with frames, then checks the shared
    /// text display, the trigger map read from the WaypointTriggerManager singleton, and the states
    /// of the PlayableDirectors. Display and Quest share _display, _audio and _distributer, and
    /// Quest runs Display before the manager is wired to the distributer. Cutscene fills _nav,
    /// _seq, _buttons, the three directors, _tsc and _done, which the cutscene tests then read and
    /// drive. Condition changes take effect inside SetState, so many asserts follow one with no
    /// frame in between.
    /// </summary>
    public class QuestTests : WorldFixture
    {
        private TextMeshProUGUI _display;
        private AudioSource _audio;
        private TextAudioDistributer _distributer;
        /// <summary>
        /// Navigation and sequence canvases; the UI controller hides the first and shows the second
        /// while a cutscene runs, and swaps them back at its end.
        /// </summary>
        private GameObject _nav, _seq;
        /// <summary>
        /// Two decision buttons, one per choice of the root node; clicking button i selects choice
        /// i.
        /// </summary>
        private GameObject[] _buttons;
        /// <summary>
        /// Directors for the root node and its left and right branches; one that has not been
        /// played reads PlayState.Paused in these tests.
        /// </summary>
        private PlayableDirector _root, _left, _right;
        private TimelineSequenceController _tsc;
        /// <summary>
        /// Completion condition of the sequence: set up true, it reads false while the cutscene
        /// plays and true once the last node finishes.
        /// </summary>
        private BasicCondition _done;

        /// <summary>
        /// Gives every component its own GameObject, so deactivating one (as with S2) affects no
        /// other.
        /// </summary>
        private static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// Builds a TextContainer asset by setting its private _text and _audio fields; leaving the
        /// clip null is what makes PlayAudio warn in the second test.
        /// </summary>
        private static TextContainer Text(string text, AudioClip clip = null) => Host.Asset<TextContainer>(("_text", text), ("_audio", clip));

        /// <summary>
        /// One-element trigger list whose anonymous entry is matched to the serialized entry by
        /// property name; without a controller the waypoint still enters the trigger map, as the
        /// first test shows.
        /// </summary>
        private static object[] Trigger(Waypoint w, TimelineSequenceController c = null) => new object[] { new { Waypoint = w, TimelineController = c } };

        /// <summary>
        /// One transition entry: once Condition reads RequiredState, the state hands over to
        /// TargetState; several entries are joined with Concat and kept in list order.
        /// </summary>
        private static object[] Goes(Condition c, bool required, QuestState target) => new object[] { new { Condition = c, RequiredState = required, TargetState = target } };

        /// <summary>
        /// Legacy form of a transition: the condition is named by ConditionName, matched against
        /// names in QuestConditionManager, and must report State.
        /// </summary>
        private static object[] Goes(string name, bool state, LegacyQuestState target) => new object[] { new { Condition = new { ConditionName = name, State = state }, TargetState = target } };

        /// <summary>
        /// Reads the manager's private map so tests see which waypoints are armed; assertions
        /// compare its key sequence directly.
        /// </summary>
        private static Dictionary<Waypoint, TimelineSequenceController> Triggers => (Dictionary<Waypoint, TimelineSequenceController>)WaypointTriggerManager.Instance.Get("_triggerMap");

        /// <summary>
        /// Text and audio sit on one GameObject and the distributer is wired to both, so one
        /// component writes the quest text and plays its clip.
        /// </summary>
        private void Display()
        {
            var go = new GameObject("QuestText");
            _display = go.AddComponent<TextMeshProUGUI>();
            _audio = go.AddComponent<AudioSource>();
            _distributer = go.AddComponent<TextAudioDistributer>().Set(("_textDisplay", _display), ("_audioSource", _audio));
        }

        /// <summary>
        /// Display runs inside the same Load so _distributer exists before it is assigned to the
        /// manager; the start state is entered on the following frame, as the first test's change
        /// count shows.
        /// </summary>
        private QuestManager Quest(QuestState start) => Host.Load(() =>
        {
            Display();
            return Make<QuestManager>("Quest").Set(("_startState", start), ("_questTextDistributer", _distributer));
        });

        /// <summary>
        /// The label child is needed because the UI writes each choice's text into the button's
        /// child TextMeshProUGUI, which the cutscene test reads back.
        /// </summary>
        private static GameObject Button(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<Button>();
            var label = new GameObject("Label");
            label.transform.SetParent(go.transform);
            label.AddComponent<TextMeshProUGUI>();
            return go;
        }

        /// <summary>
        /// Builds a two-level decision tree: the root plays _root and offers Left and Right, each
        /// leading to a leaf node with its own director and no further choices.
        /// </summary>
        private void Cutscene()
        {
            // Starting true shows that beginning the sequence clears it, since the cutscene test
            // then sees it false.
            _done = Host.Asset<BasicCondition>(("_initialState", true));
            var (left, right) = (Text("Left"), Text("Right"));
            Host.Load(() =>
            {
                (_nav, _seq, _buttons) = (new GameObject("Nav"), new GameObject("Seq"), new[] { Button("B0"), Button("B1") });
                Make<QuestUIController>("UI").Set(("_navigationCanvas", _nav), ("_timelineSequenceCanvas", _seq), ("_decisionButtons", _buttons));
                (_root, _left, _right) = (Make<PlayableDirector>("Root"), Make<PlayableDirector>("L"), Make<PlayableDirector>("R"));
                _tsc = Make<TimelineSequenceController>("Sequence").Set(("_sequenceCompletedDecision", _done), ("_sequence", new
                {
                    Sequence = _root,
                    Choices = new object[] { new { ButtonText = left, NextTreeNode = new { Sequence = _left } }, new { ButtonText = right, NextTreeNode = new { Sequence = _right } } }
                }));
            });
        }

        /// <summary>
        /// Active flags of the buttons in array order; all false means no decision is pending.
        /// </summary>
        private bool[] Shown => _buttons.Select(b => b.activeSelf).ToArray();

        /// <summary>
        /// Each frame advances 0.5 s, so a 1 s clip is still playing after one frame and has ended
        /// after the second.
        /// </summary>
        private static void Frames(int count) => Host.RunFrames(count, 0.5f);

        /// <summary>
        /// The tests expect the move to reach the target and fire its trigger within this single
        /// frame.
        /// </summary>
        private static void Walk(WaypointMovementController walker, Waypoint to)
        {
            walker.MoveToPosition(to);
            Frames(1);
        }

        [Fact]
        public void QuestManagerEntersTheStartStateAndMovesOnWhenATransitionConditionIsMet()
        {
            var c = Host.Asset<BasicCondition>();
            var (t1, t2) = (Text("Find the lab", Clip("lab", 1f)), Text("Open the door"));
            QuestState s1 = null, s2 = null;
            Waypoint w1 = null, w2 = null;
            Host.Load(() =>
            {
                (w1, w2, s1, s2) = (Make<Waypoint>("W1"), Make<Waypoint>("W2"), Make<QuestState>("S1"), Make<QuestState>("S2"));
                s1.Set(("_UIText", t1), ("_waypointTriggers", Trigger(w1)), ("_transitions", Goes(c, true, s2)));
                s2.Set(("_UIText", t2), ("_waypointTriggers", Trigger(w2)));
            });
            var manager = Quest(s1);
            int changes = 0;
            Action count = () => changes++;
            // Subscribed before the first frame, so entering S1 on that frame counts as change 1
            // and the later move to S2 as change 2.
            QuestManager.OnQuestStateChanged += count;

            Frames(1);
            Assert.Equal("Find the lab", _display.text);
            // Only S1's trigger is armed; S2's waypoint is not entered until S2 becomes current.
            Assert.Equal(new[] { w1 }, Triggers.Keys);
            Assert.Equal(1, changes);
            Assert.Same(w1, manager.GetFirstWaypointWithTriggerForCurrentState());
            // T1 carries a 1 s clip, so audio plays through the first 0.5 s frame and stops by the
            // end of the second.
            _distributer.PlayAudio();
            Frames(1);
            Assert.True(_audio.isPlaying);
            Frames(1);
            Assert.False(_audio.isPlaying);

            // The transition runs inside SetState, so text, trigger map and change count are
            // already updated without a frame.
            c.SetState(true);
            // Removed at once because the event is static and would otherwise outlive this test.
            QuestManager.OnQuestStateChanged -= count;
            Assert.Equal("Open the door", _display.text);
            Assert.Equal(new[] { w2 }, Triggers.Keys);
            Assert.Equal(2, changes);
            Assert.Same(w2, manager.GetFirstWaypointWithTriggerForCurrentState());
            // Only the condition's own empty handler is left.
            Assert.Single(((Delegate)c.Get("OnConditionChanged")).GetInvocationList());
        }

        [Fact]
        public void QuestStatesRecheckEveryTransitionKeepSharedTriggersAndTextAndPauseWhileDisabled()
        {
            var (a, b) = (Host.Asset<BasicCondition>(("_initialState", true)), Host.Asset<BasicCondition>());
            var (t1, t3) = (Text("Talk to Max"), Text("Done"));
            QuestState s1 = null, s2 = null, s3 = null;
            Waypoint w1 = null;
            Host.Load(() =>
            {
                (w1, s1, s2, s3) = (Make<Waypoint>("W1"), Make<QuestState>("S1"), Make<QuestState>("S2"), Make<QuestState>("S3"));
                s1.Set(("_UIText", t1), ("_waypointTriggers", Trigger(w1)), ("_transitions", Goes(a, true, s2).Concat(Goes(b, true, s3)).ToArray()));
                s2.Set(("_waypointTriggers", Trigger(w1)), ("_transitions", Goes(a, false, s3)));
                s3.Set("_UIText", t3);
            });
            var manager = Quest(s1);
            Frames(1);
            _distributer.PlayAudio();
            // T1 has no clip, so PlayAudio logs exactly this one warning and leaves the source
            // idle.
            Assert.Equal("Cannot play audio. AudioClip is missing!", Assert.Single(Logged(LogType.Warning)));
            Assert.False(_audio.isPlaying);

            // b's change re-checks every transition; a's, listed first, already holds.
            b.SetState(true);
            Assert.Same(w1, manager.GetFirstWaypointWithTriggerForCurrentState());
            // The move went to S2, which has no UIText, so S1's text stays; its trigger on the
            // same W1 keeps W1 armed.
            Assert.Equal("Talk to Max", _display.text);
            Assert.Equal(new[] { w1 }, Triggers.Keys);

            // While S2's GameObject is inactive, a's change to false is ignored and the quest
            // stays in S2.
            s2.gameObject.SetActive(false);
            a.SetState(false);
            Assert.Same(w1, manager.GetFirstWaypointWithTriggerForCurrentState());
            // Re-enabled, S2 reacts again: setting a true does not match its a-false transition,
            // and setting it false then moves to S3.
            s2.gameObject.SetActive(true);
            a.SetState(true);
            Assert.Same(w1, manager.GetFirstWaypointWithTriggerForCurrentState());
            a.SetState(false);
            Assert.Equal("Done", _display.text);
            // S3 has no triggers, so no waypoint is returned and the map is emptied.
            Assert.Null(manager.GetFirstWaypointWithTriggerForCurrentState());
            Assert.Empty(Triggers);
        }

        [Fact]
        public void LegacyTracksEnterAtStartAndMoveWhenANamedConditionMatches()
        {
            // QuestConditionManager is static; clearing it keeps condition names registered by
            // other tests from matching here.
            QuestConditionManager.UnregisterAll();
            var (ta1, ta2, tb1) = (Text("A1"), Text("A2"), Text("B1"));
            LegacyQuestState a1 = null, a2 = null, a3 = null, b1 = null;
            Waypoint wa1 = null, wa2 = null, wb1 = null;
            Host.Load(() =>
            {
                (wa1, wa2, wb1) = (Make<Waypoint>("WA1"), Make<Waypoint>("WA2"), Make<Waypoint>("WB1"));
                (a1, a2, a3, b1) = (Make<LegacyQuestState>("A1"), Make<LegacyQuestState>("A2"), Make<LegacyQuestState>("A3"), Make<LegacyQuestState>("B1"));
                a1.Set(("_UIText", ta1), ("_waypointTriggers", Trigger(wa1)), ("_transitions", Goes("door", true, a2)));
                a2.Set(("_UIText", ta2), ("_waypointTriggers", Trigger(wa2)), ("_transitions", Goes("door", true, a3)));
                a3.Set("_UIText", Text("A3"));
                b1.Set(("_UIText", tb1), ("_waypointTriggers", Trigger(wb1)), ("_transitions", Goes("lamp", true, a3)));
                Display();
                // Both tracks start together, and each active state is entered on the first frame.
                Make<LegacyQuestsManager>("Legacy").Set(("_activeStates", new[] { a1, b1 }), ("_questTextDistributer", _distributer));
            });
            Frames(1);
            // Both tracks arm their waypoints; the display shows B1, the text of the later track
            // in _activeStates.
            Assert.Equal(new[] { wa1, wb1 }, Triggers.Keys);
            Assert.Equal("B1", _display.text);

            // Registering announces the value; neither a wrong value nor a wrong name matches.
            QuestConditionManager.RegisterCondition("door", false);
            QuestConditionManager.RegisterCondition("lamp", false);
            Assert.Equal("B1", _display.text);

            // One step per change, though A2 waits on the same change.
            QuestConditionManager.UpdateCondition("door", true);
            Assert.Equal("A2", _display.text);
            Assert.Contains(wa2, Triggers.Keys);
        }

        [Fact]
        public void ReachingATriggerWaypointPlaysABranchingCutsceneWhoseEndMovesTheQuest()
        {
            Cutscene();
            Waypoint w1 = null;
            QuestState s1 = null, s2 = null;
            var after = Text("After the cutscene");
            Host.Load(() =>
            {
                (w1, s1, s2) = (Make<Waypoint>("W1"), Make<QuestState>("S1"), Make<QuestState>("S2"));
                // S1 moves on only when _done turns true, which happens when the cutscene's last
                // node finishes.
                s1.Set(("_waypointTriggers", Trigger(w1, _tsc)), ("_transitions", Goes(_done, true, s2)));
                s2.Set("_UIText", after);
                // The player starts on W1, so it arrives there without a MoveToPosition call.
                Make<WaypointMovementController>("Player").Set("_startPoint", w1);
            });
            Quest(s1);

            // Within two frames S1 arms W1 and the arrival fires it: the trigger is removed, the
            // root director plays, the canvases swap and _done is cleared, so S1 stays current.
            Frames(2);
            Assert.False(_done.GetState());
            Assert.Equal(PlayState.Playing, _root.state);
            Assert.Empty(Triggers);
            Assert.False(_nav.activeSelf);
            Assert.True(_seq.activeSelf);
            Assert.Equal(new[] { false, false }, Shown);

            // Finishing the root shows one button per choice, labelled with each choice's
            // ButtonText.
            _tsc.FinishSequence();
            Assert.Equal(new[] { true, true }, Shown);
            Assert.Equal(new[] { "Left", "Right" }, _buttons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
            // Clicking button 1 selects choice 1: the right branch plays, the left is never
            // started and the buttons hide again.
            _buttons[1].GetComponent<Button>().onClick.Invoke();
            Assert.Equal(PlayState.Playing, _right.state);
            Assert.Equal(PlayState.Paused, _left.state);
            Assert.Equal(new[] { false, false }, Shown);

            // The right node has no choices, so finishing it ends the whole sequence: canvases
            // swap back and _done turns true, which moves the quest to S2 in the same call.
            _tsc.FinishSequence();
            Assert.True(_nav.activeSelf);
            Assert.False(_seq.activeSelf);
            Assert.True(_done.GetState());
            Assert.Equal("After the cutscene", _display.text);
        }

        [Fact]
        public void TriggersFireOnceAndResetOrClearedOnesStartNothing()
        {
            Cutscene();
            Waypoint w1 = null, w2 = null;
            WaypointTriggerManager manager = null;
            WaypointMovementController walker = null;
            Host.Load(() =>
            {
                (w1, w2, manager) = (Make<Waypoint>("W1"), Make<Waypoint>("W2"), Make<WaypointTriggerManager>("Triggers"));
                w2.transform.position = new Vector3(1, 0, 0);
                walker = Make<WaypointMovementController>("Player").Set("_startPoint", w1);
            });
            Assert.Same(manager, WaypointTriggerManager.Instance);
            // Arming W1 and then resetting it leaves only W2 armed, so the player standing on W1
            // starts nothing.
            manager.SetWaypointTrigger(w1, _tsc);
            manager.SetWaypointTrigger(w2, _tsc);
            manager.ResetWaypointTrigger(w1);
            Frames(2);
            Assert.Equal(PlayState.Paused, _root.state);

            // W2 is one unit away; arriving there fires its trigger and plays the root.
            Walk(walker, w2);
            Assert.Equal(PlayState.Playing, _root.state);
            // Stopped so that a second firing would show as Playing again.
            _root.Stop();
            // Going back to W1 first makes the next move a fresh arrival at W2, whose trigger the
            // first arrival used up.
            Walk(walker, w1);
            Walk(walker, w2);
            Assert.Equal(PlayState.Paused, _root.state);

            // ClearAllTriggers drops the newly armed W1 trigger too.
            manager.SetWaypointTrigger(w1, _tsc);
            manager.ClearAllTriggers();
            Walk(walker, w1);
            Assert.Equal(PlayState.Paused, _root.state);
        }

        [Fact]
        public void ADecisionOutsideTheChoicesIsRejectedAndASkippedEndKeepsTheSequenceCanvas()
        {
            Cutscene();
            // One frame lets the scene start; the sequence is then driven directly, with no
            // waypoint.
            Frames(1);
            _tsc.StartSequence();
            _tsc.FinishSequence();
            // Only indices 0 and 1 are valid for the two choices; each out-of-range call logs one
            // error and changes nothing, so the decision stays open.
            _tsc.SelectDecision(-1);
            _tsc.SelectDecision(2);
            Assert.Equal(2, Logged(LogType.Error).Count());
            Assert.Equal(new[] { true, true }, Shown);
            Assert.Equal(PlayState.Paused, _left.state);
            Assert.Equal(PlayState.Paused, _right.state);

            // The skip applies to the next sequence end only: this one leaves the sequence canvas
            // up and the navigation canvas hidden, though _done still turns true.
            QuestUIController.Instance.SkipNextNavigationCanvasActivation();
            _tsc.SelectDecision(0);
            _tsc.FinishSequence();
            Assert.True(_done.GetState());
            Assert.True(_seq.activeSelf);
            Assert.False(_nav.activeSelf);

            // Selecting without finishing the root still reaches a leaf; this time the skip is
            // spent, so the canvases swap back.
            _tsc.StartSequence();
            _tsc.SelectDecision(0);
            _tsc.FinishSequence();
            Assert.False(_seq.activeSelf);
            Assert.True(_nav.activeSelf);
        }
    }
}
