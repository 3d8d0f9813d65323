/*
 * Rotation and line animation (ContinousRotation, LineRendererAnimator), the timeline line track
 * joined in a PlayableGraph as Timeline joins it, and the experimental PrefabSpawner and
 * TimelineTriggerTest.
 */
using SYNEDOR.Dorvarel.Animation;
using SYNEDOR.Dorvarel.Experimental;
using SYNEDOR.Dorvarel.TimelineExtension;
using UnityEngine;
using UnityEngine.Playables;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Exercises rotation, line animation, the line timeline track, the prefab spawner and the
    /// timeline trigger. Each component is built inside Host.Load with its serialized fields set by
    /// name through Set. The tests then step fixed-length frames with Host.RunFrames and read back
    /// the transforms, line points or director state. Frame lengths are chosen so traced positions
    /// land on exact fractions of a step. The track tests work differently: they wire a
    /// PlayableGraph themselves, set mixer input weights, and call Evaluate and Destroy directly,
    /// so no frames pass.
    /// </summary>
    public class AnimationAndTimelineTests : WorldFixture
    {
        /// <summary>
        /// Unity's Vector3 == already tolerates small float error, so traced values such as 3.25
        /// can be compared after many frame steps without an explicit epsilon.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

        /// <summary>
        /// The actual rotation is normalized first because the quaternion comparison tests a dot
        /// product against one. Euler angles are printed because raw quaternion components are hard
        /// to read.
        /// </summary>
        private static void Near(Quaternion expected, Quaternion actual) => Assert.True(expected == actual.normalized, $"expected {expected.eulerAngles}, got {actual.eulerAngles}");

        private static (ContinousRotation, GameObject) Rotator(bool onAwake, bool hide, float x, float y, float z)
        {
            return Host.Load(() =>
            {
                var target = new GameObject("Target");
                // Field names are passed exactly as serialized, including the z field's spelling.
                // onAwake and hide feed the rotate-on-awake and disable-while-inactive flags that
                // the tests vary.
                var rotator = new GameObject("Rotator").AddComponent<ContinousRotation>().Set(("_targetObject", target), ("_rotateOnAwake", onAwake),
                    ("_disableWhileInactive", hide), ("_xRotationDegreesPerSecond", x), ("_yRotationDegreesPerSecond", y), ("_zRotationDegressPerSecond", z));
                return (rotator, target);
            });
        }

        private static (LineRendererAnimator, LineRenderer) Line(params object[] steps)
        {
            // Each step is an anonymous object with TargetPosition and AnimationTime. The
            // LineRenderer is fetched from the animator's own object, and its point 1 is what the
            // tests watch.
            var animator = Host.Load(() => new GameObject("Line").AddComponent<LineRendererAnimator>().Set("_animationDataSteps", steps));
            return (animator, animator.GetComponent<LineRenderer>());
        }

        [Fact]
        public void RotationTurnsAndHidesItsTargetAndTheLineEndMovesStepByStep()
        {
            // The rotator turns Y at 90 degrees a second. The steps are a zero-time start at the
            // origin, then 1 s to (4,0,0), then 2 s to (4,4,0), traced in frames of 0.375 s.
            var (rotator, target) = Rotator(true, true, 0f, 90f, 0f);
            var (animator, line) = Line(new { TargetPosition = Vector3.zero, AnimationTime = 0f },
                new { TargetPosition = new Vector3(4, 0, 0), AnimationTime = 1f }, new { TargetPosition = new Vector3(4, 4, 0), AnimationTime = 2f });
            animator.StartAnimation();

            // One frame in, point 1 is still at the origin: this frame went to the zero-time first
            // step, and its 0.375 s does not show up in the next segment.
            Host.RunFrames(1, 0.375f);
            Near(Vector3.zero, line.GetPosition(1));
            // Two more frames give 0.75 s of the 1 s segment, and three quarters of 4 is 3.
            Host.RunFrames(2, 0.375f);
            Near(new Vector3(3, 0, 0), line.GetPosition(1));
            // 1.125 s reached the second step; the 0.125 s left over is 1/16 of the 2 s segment.
            Host.RunFrames(1, 0.375f);
            Near(new Vector3(4, 0.25f, 0), line.GetPosition(1));
            // Four frames of 0.375 s are 1.5 s at 90 degrees a second, which is 135 degrees about
            // Y.
            Near(Quaternion.Euler(0, 135, 0), target.transform.rotation);

            // With hide set, stopping deactivates the target, but the line keeps running: 0.125 +
            // 1.5 s is 1.625 of the 2 s segment, and 4 × 0.8125 = 3.25 up.
            rotator.StopRotation();
            Host.RunFrames(4, 0.375f);
            Assert.False(target.activeSelf);
            Near(new Vector3(4, 3.25f, 0), line.GetPosition(1));
            // The last segment ended: the end point stays where the last frame put it.
            Host.RunFrames(4, 0.375f);
            Near(new Vector3(4, 3.25f, 0), line.GetPosition(1));

            // Restarting shows the target again, and rotation resumes from 135 degrees rather than
            // resetting, so one more second gives 225.
            rotator.StartRotation();
            Assert.True(target.activeSelf);
            Host.RunFrames(2, 0.5f);
            Near(Quaternion.Euler(0, 225, 0), target.transform.rotation);
        }

        [Fact]
        public void RotationOffFromAwakeHidesOnlyWhenAskedAndTurnsOnEachAxis()
        {
            // Neither rotator starts on awake. Only the one with hide set starts with its target
            // inactive; the other keeps its identity rotation through a second of frames.
            var (hidden, hiddenTarget) = Rotator(false, true, 90f, 0f, 0f);
            var (shown, shownTarget) = Rotator(false, false, 0f, 0f, 90f);
            Assert.False(hiddenTarget.activeSelf);
            Host.RunFrames(2, 0.5f);
            Near(Quaternion.identity, shownTarget.transform.rotation);

            hidden.StartRotation();
            shown.StartRotation();
            Host.RunFrames(2, 0.5f);
            // One second at 90 degrees a second, each about its own axis.
            Near(Quaternion.Euler(90, 0, 0), hiddenTarget.transform.rotation);
            Near(Quaternion.Euler(0, 0, 90), shownTarget.transform.rotation);

            // Without the hide flag, stopping leaves the target active.
            shown.StopRotation();
            Assert.True(shownTarget.activeSelf);
        }

        [Fact]
        public void LineAnimatorWaitsForStartStopsOnStopHoldsOneStepAndWarnsWithNone()
        {
            var (two, twoLine) = Line(new { TargetPosition = Vector3.zero, AnimationTime = 0f }, new { TargetPosition = new Vector3(4, 0, 0), AnimationTime = 1f });
            // Before StartAnimation nothing moves, so point 1 keeps LineRenderer's default second
            // point, (0,0,1).
            Host.RunFrames(2, 0.25f);
            Near(Vector3.forward, twoLine.GetPosition(1));
            two.StartAnimation();
            // The first frame goes to the zero-time step and the second covers 0.25 of the 1 s
            // segment. Point 1 reaches (1,0,0) and stays there after StopAnimation.
            Host.RunFrames(2, 0.25f);
            two.StopAnimation();
            Host.RunFrames(2, 0.25f);
            Near(new Vector3(1, 0, 0), twoLine.GetPosition(1));

            var (one, oneLine) = Line(new { TargetPosition = new Vector3(1, 2, 3), AnimationTime = 1f });
            one.StartAnimation();
            // With a single step the end point is held on it: overwritten to zero long after the
            // step's 1 s, it is put back on the next frame.
            Host.RunFrames(8, 0.25f);
            oneLine.SetPosition(1, Vector3.zero);
            Host.RunFrames(1, 0.25f);
            Near(new Vector3(1, 2, 3), oneLine.GetPosition(1));

            // With no steps at all, starting logs a warning instead of animating.
            var (none, _) = Line();
            none.StartAnimation();
            Host.RunFrames(1, 0.25f);
            Assert.Contains(Logged(LogType.Warning), w => w.Contains("no animation data"));
        }

        /// <summary>
        /// Wires the graph the way a timeline would: a track mixer with one input per asset, each
        /// asset's playable connected to its own input, and a script output fed by the mixer with
        /// the bound LineRenderer as user data. Clip playables come back typed so tests can edit
        /// their behaviours; the graph and output come back so tests can evaluate, rebind and
        /// destroy.
        /// </summary>
        private static (PlayableGraph, ScriptPlayableOutput, Playable, ScriptPlayable<LineRendererAnimationPlayableBehavior>[]) Track(LineRenderer bound, params LineRendererAnimationPlayableAsset[] assets)
        {
            var graph = PlayableGraph.Create();
            // null is passed as the owner GameObject both here and in CreatePlayable.
            var mixer = Host.Asset<LineRendererAnimationTrack>().CreateTrackMixer(graph, null, assets.Length);
            var clips = new ScriptPlayable<LineRendererAnimationPlayableBehavior>[assets.Length];
            for (int i = 0; i < assets.Length; i++)
            {
                clips[i] = (ScriptPlayable<LineRendererAnimationPlayableBehavior>)assets[i].CreatePlayable(graph, null);
                graph.Connect(clips[i], 0, mixer, i);
            }
            var output = ScriptPlayableOutput.Create(graph, "line");
            output.SetSourcePlayable(mixer);
            output.SetUserData(bound);
            return (graph, output, mixer, clips);
        }

        /// <summary>
        /// The asset's template behaviour holds the position its clip blends point 1 toward.
        /// </summary>
        private static LineRendererAnimationPlayableAsset Clip(Vector3 position) => Host.Asset<LineRendererAnimationPlayableAsset>(("template", new { position }));

        private static LineRenderer Renderer(params Vector3[] points)
        {
            var line = Host.Load(() => new GameObject("Line").AddComponent<LineRenderer>());
            // positionCount is set before SetPositions so every given point is kept.
            line.positionCount = points.Length;
            line.SetPositions(points);
            return line;
        }

        [Fact]
        public void LineTrackWeighsItsClipsIntoPointOneAndPutsItBackWhenDestroyed()
        {
            var line = Renderer(Vector3.zero, Vector3.one, new Vector3(2, 2, 2));
            var (graph, _, mixer, _) = Track(line, Clip(Vector3.zero), Clip(new Vector3(4, 0, 0)));
            // Weights of 0.25 and 0.75 on (0,0,0) and (4,0,0) sum to (3,0,0) in point 1.
            mixer.SetInputWeight(0, 0.25f);
            mixer.SetInputWeight(1, 0.75f);

            graph.Evaluate();
            // Evaluation also cuts the three points down to two.
            Assert.Equal(2, line.positionCount);
            Near(new Vector3(3, 0, 0), line.GetPosition(1));

            // Destroying the graph restores point 1 to its value from before evaluation.
            graph.Destroy();
            Near(Vector3.one, line.GetPosition(1));
        }

        [Fact]
        public void LineTrackClipsEditTheirOwnCopyAndARebindingRestoresTheOldLine()
        {
            var asset = Clip(new Vector3(4, 0, 0));
            var first = Renderer(Vector3.zero, Vector3.one);
            var second = Renderer(Vector3.zero, Vector3.up);
            // The same asset backs both clips.
            var (graph, output, mixer, clips) = Track(first, asset, asset);
            mixer.SetInputWeight(0, 0.5f);
            mixer.SetInputWeight(1, 0.5f);

            // Editing the second clip's behaviour touches neither the first clip nor the asset. So
            // 0.5 × (4,0,0) + 0.5 × (0,2,0) = (2,1,0), and the template still holds (4,0,0).
            clips[1].GetBehaviour().position = new Vector3(0, 2, 0);
            graph.Evaluate();
            Near(new Vector3(2, 1, 0), first.GetPosition(1));
            Near(new Vector3(4, 0, 0), asset.template.position);

            // With both weights at zero, rebinding puts the first line back to (1,1,1) and writes
            // the zero weighted sum into the second line. Destroying then restores the second
            // line's original up vector.
            mixer.SetInputWeight(0, 0f);
            mixer.SetInputWeight(1, 0f);
            output.SetUserData(second);
            graph.Evaluate();
            Near(Vector3.one, first.GetPosition(1));
            Near(Vector3.zero, second.GetPosition(1));
            graph.Destroy();
            Near(Vector3.up, second.GetPosition(1));
        }

        private static PrefabSpawner Spawner()
        {
            var prefab = Host.Prefab("Ball", root => root.AddComponent<Rigidbody>());
            return Host.Load(() =>
            {
                // The spawner sits at (1,2,3), turned 90 degrees about Y, with a 0.25 rise, so a
                // spawn lands at (1,2.25,3).
                var spawner = new GameObject("Spawner").AddComponent<PrefabSpawner>().Set(("_prefab", prefab), ("_yOffset", 0.25f));
                spawner.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
                return spawner;
            });
        }

        [Fact]
        public void SpawnerMakesOneCopyAndLaterPutsItBackStill()
        {
            var spawner = Spawner();
            spawner.Spawn();
            var body = Object.FindObjectOfType<Rigidbody>();
            Assert.Equal("Ball(Clone)", body.name);
            Near(new Vector3(1, 2.25f, 3), body.transform.position);
            Near(Quaternion.Euler(0, 90, 0), body.transform.rotation);

            body.velocity = new Vector3(5, 0, 0);
            body.Move(new Vector3(9, 0, 0), Quaternion.Euler(30, 0, 0));
            spawner.Spawn();
            // FindObjectsOfTypeAll also counts inactive objects, so a single clone shows the
            // second Spawn reused the first copy rather than making another.
            Assert.Single(Resources.FindObjectsOfTypeAll<Rigidbody>(), b => b.name == "Ball(Clone)");
            // The reused copy loses its velocity and returns to the spawn point. Its rotation
            // comes back as identity, not the spawner's 90 degrees.
            Near(Vector3.zero, body.velocity);
            Near(new Vector3(1, 2.25f, 3), body.transform.position);
            Near(Quaternion.identity, body.transform.rotation);
        }

        [Fact]
        public void SpawnerMakesANewCopyWhenTheOldOneWasDestroyed()
        {
            var spawner = Spawner();
            spawner.Spawn();
            // Destroy takes effect at the end of the frame, hence the frame before spawning again.
            // The new copy gets the spawner's rotation, unlike a reused one.
            Object.Destroy(Object.FindObjectOfType<Rigidbody>().gameObject);
            Host.RunFrames(1, 0.25f);
            spawner.Spawn();
            var body = Object.FindObjectOfType<Rigidbody>();
            Assert.NotNull(body);
            Near(Quaternion.Euler(0, 90, 0), body.transform.rotation);
        }

        [Fact]
        public void TriggerTestPlaysAndPausesOnPStopsOnSAndPlaysOnEntry()
        {
            var director = Host.Load(() => new GameObject("Director").AddComponent<PlayableDirector>());
            // The trigger's director field is set by its name, pd. One frame runs before any key
            // is pressed.
            var trigger = Host.Load(() => new GameObject("Trigger").AddComponent<TimelineTriggerTest>().Set("pd", director));
            var visitor = Host.Load(() => new GameObject("Visitor").AddComponent<Collider>());
            Host.RunFrames(1, 0.25f);

            // Each press is followed by one frame so the key is read before the state is checked.
            void Press(KeyCode key, PlayState expected)
            {
                Host.PressKey(key);
                Host.RunFrames(1, 0.25f);
                Assert.Equal(expected, director.state);
            }

            Press(KeyCode.P, PlayState.Playing);
            Press(KeyCode.P, PlayState.Paused);
            // SendMessage calls OnTriggerEnter at once, so the director is playing without a frame
            // passing.
            trigger.SendMessage("OnTriggerEnter", visitor);
            Assert.Equal(PlayState.Playing, director.state);
            // The entry counts as playing: the next P pauses.
            Press(KeyCode.P, PlayState.Paused);
            trigger.SendMessage("OnTriggerEnter", visitor);
            // Two frames after the second entry the director time has advanced. S then stops it,
            // leaving the state Paused with time back at zero, and P plays again.
            Host.RunFrames(2, 0.25f);
            Assert.True(director.time > 0);
            Press(KeyCode.S, PlayState.Paused);
            Assert.Equal(0, director.time);
            Press(KeyCode.P, PlayState.Playing);
        }
    }
}
