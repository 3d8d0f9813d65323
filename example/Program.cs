/*
 * The example: it does the host's part, what Unity does for a loaded scene, and no more. It builds
 * one small tour in code through the stand-in's Host API and Unity's API: three waypoints, the
 * character with a NavMeshAgent and a WaypointMovementController, the navigation buttons with a
 * WaypointViewController, a QuestManager with two QuestStates and a TextAudioDistributer, and a
 * TimelineSequenceController with a PlayableDirector and a QuestUIController, triggered at the last
 * waypoint, whose leaf sets the BasicCondition that moves the quest. Then it plays the tour: it
 * prints the quest text and the button labels, clicks the buttons toward the triggered waypoint,
 * runs frames until each arrival, calls FinishSequence as the timeline's end signal would, and
 * prints the new quest text.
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
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityHost;

Waypoint gate = null, hall = null, lab = null;
Button[] buttons = null;
TextMeshProUGUI questText = null;
GameObject navigationCanvas = null;
PlayableDirector director = null;
TimelineSequenceController meeting = null;
QuestManager quest = null;
var metDorvarel = Host.Asset<BasicCondition>();

Host.Load(() =>
{
    gate = Point("Gate", 0, 0);
    hall = Point("Hall", 0, 6);
    lab = Point("Lab", 4, 6);
    gate.Set("_neighborWaypoints", new[] { hall });
    hall.Set("_neighborWaypoints", new[] { gate, lab });
    lab.Set("_neighborWaypoints", new[] { hall });

    var max = new GameObject("Max");
    max.AddComponent<NavMeshAgent>().speed = 2;
    var mover = max.AddComponent<WaypointMovementController>().Set("_startPoint", gate);

    navigationCanvas = new GameObject("Navigation canvas");
    buttons = Enumerable.Range(1, 3).Select(i => NavigationButton("Button " + i, navigationCanvas)).ToArray();
    navigationCanvas.AddComponent<WaypointViewController>().Set(("_navigationButtons", buttons), ("_characterMover", mover));

    var sequenceCanvas = new GameObject("Sequence canvas");
    new GameObject("Quest UI").AddComponent<QuestUIController>().Set(("_navigationCanvas", navigationCanvas), ("_timelineSequenceCanvas", sequenceCanvas));
    director = new GameObject("Meeting timeline").AddComponent<PlayableDirector>();
    meeting = new GameObject("Meeting").AddComponent<TimelineSequenceController>()
        .Set(("_sequence", new { Sequence = director }), ("_sequenceCompletedDecision", metDorvarel));

    var narrator = new GameObject("Narrator");
    questText = new GameObject("Quest text").AddComponent<TextMeshProUGUI>();
    var distributer = narrator.AddComponent<TextAudioDistributer>().Set(("_textDisplay", questText), ("_audioSource", narrator.AddComponent<AudioSource>()));
    var ask = new GameObject("Ask Dorvarel").AddComponent<QuestState>().Set("_UIText", Text("Ask Dorvarel about the pill machine."));
    var find = new GameObject("Find Dorvarel").AddComponent<QuestState>().Set(
        ("_UIText", Text("Find Dorvarel in the lab.")),
        ("_waypointTriggers", new[] { new { Waypoint = lab, TimelineController = meeting } }),
        ("_transitions", new[] { new { Condition = metDorvarel, RequiredState = true, TargetState = ask } }));
    quest = new GameObject("Quest").AddComponent<QuestManager>().Set(("_startState", find), ("_questTextDistributer", distributer));
});

Waypoint reached = null;
WaypointMovementController.OnTargetWaypointReached += waypoint => reached = waypoint;

// Frame 1 runs Start (the quest is entered); the start point is reported reached in frame 2.
Host.RunFrames(2, 0.25f);
Console.WriteLine($"Quest: {questText.text}");

Waypoint target = quest.GetFirstWaypointWithTriggerForCurrentState();
while (reached != target)
{
    Console.WriteLine($"At the {reached.WaypointName}; buttons: {string.Join(", ", Labels())}");
    reached.FindPathToTarget(target, new HashSet<Waypoint>(), out List<Waypoint> path);
    Waypoint next = path[path.Count - 2];
    buttons.First(b => b.gameObject.activeSelf && Label(b) == next.WaypointName).onClick.Invoke();
    int frames = 0;
    for (; reached != next && frames < 1000; frames++)
    {
        Host.RunFrames(1, 0.25f);
    }
    Console.WriteLine($"Clicked \"{next.WaypointName}\": Max walked there in {frames} frames.");
}

Console.WriteLine($"At the {reached.WaypointName} the cutscene starts: director {director.state}, navigation shown: {navigationCanvas.activeSelf}");
// What the timeline's end signal calls when the leaf's director has finished.
meeting.FinishSequence();
Console.WriteLine($"Cutscene over: navigation shown: {navigationCanvas.activeSelf}, buttons: {string.Join(", ", Labels())}");
Console.WriteLine($"Quest: {questText.text}");

static Waypoint Point(string name, float x, float z)
{
    var waypoint = new GameObject(name).AddComponent<Waypoint>().Set("_waypointName", name);
    waypoint.transform.position = new Vector3(x, 0, z);
    return waypoint;
}

static Button NavigationButton(string name, GameObject canvas)
{
    var button = new GameObject(name).AddComponent<Button>();
    button.transform.SetParent(canvas.transform);
    new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform);
    return button;
}

static TextContainer Text(string text) => Host.Asset<TextContainer>(("_text", text));

static string Label(Button button) => button.GetComponentInChildren<TextMeshProUGUI>().text;

IEnumerable<string> Labels() => buttons.Where(b => b.gameObject.activeSelf).Select(Label);
