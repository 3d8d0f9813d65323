/*
 * Condition assets (BasicCondition, AndCondition, OrCondition), their scene listener and toggle,
 * and the named quest conditions of QuestConditionManager with ConditionsModifier and the quest
 * ConditionListener.
 */
using System.Collections.Generic;
using System.Linq;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Quest;
using UnityEngine;
using UnityEngine.Events;
using UnityHost;
using Xunit;
using AssetListener = SYNEDOR.Dorvarel.Conditions.ConditionListener;
using QuestListener = SYNEDOR.Dorvarel.Quest.ConditionListener;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Checks condition assets and quest conditions by subscribing recorders and comparing what
    /// they record against a hand trace. Heard collects every bool raised by OnConditionChanged,
    /// and Calls builds a UnityEvent that appends a tag, so listener tests can read the order of
    /// true and false callbacks. QuestConditionManager keeps its conditions and change event
    /// static. Each quest test therefore first calls UnregisterAll and removes its handler in a
    /// finally block, so no test affects another.
    /// </summary>
    public class ConditionTests : WorldFixture
    {
        private static BasicCondition Basic(bool initial) => Host.Asset<BasicCondition>(("_initialState", initial));

        private static List<bool> Heard(Condition condition)
        {
            var heard = new List<bool>();
            // List.Add fits the event's bool signature directly, so every raised value is recorded
            // in order.
            condition.OnConditionChanged += heard.Add;
            return heard;
        }

        private static UnityEvent Calls(List<string> calls, string what)
        {
            var unityEvent = new UnityEvent();
            unityEvent.AddListener(() => calls.Add(what));
            return unityEvent;
        }

        [Fact]
        public void BasicConditionRaisesOnRealChangesToggleAlwaysAndResetReturnsToItsInitialState()
        {
            // Starting from true: SetState(true) raises nothing, SetState(false) raises false, and
            // the two toggles raise true then false. The first reset raises true; the second,
            // already at the initial state, raises nothing.
            var condition = Basic(true);
            var heard = Heard(condition);
            Assert.True(condition.GetState());

            condition.SetState(true);
            condition.SetState(false);
            condition.ToggleState();
            condition.ToggleState();
            condition.ResetState();
            condition.ResetState();

            Assert.Equal(new[] { false, true, false, true }, heard);
            Assert.True(condition.HasState(true));
        }

        [Fact]
        public void AndAndOrConditionsRaiseOnlyWhenTheCombinedResultFlips()
        {
            // Both start false, since b is false and c and d are false. For and: b true raises
            // true, the repeat raises nothing, a false raises false, and b false keeps it false.
            // For or: c true raises true, d true and then c false keep it true, and d false raises
            // false.
            BasicCondition a = Basic(true), b = Basic(false), c = Basic(false), d = Basic(false);
            // An empty slot is skipped, and the entry after it is still heard.
            var and = Host.Asset<AndCondition>(("_AndConditions", new Condition[] { a, null, b }));
            var or = Host.Asset<OrCondition>(("_orConditions", new[] { c, d }));
            // An AndCondition with no entries reports true.
            Assert.True(Host.Asset<AndCondition>().GetState());
            Assert.False(and.GetState());
            Assert.False(or.GetState());
            var heardAnd = Heard(and);
            var heardOr = Heard(or);

            b.SetState(true);
            b.SetState(true);
            a.SetState(false);
            b.SetState(false);
            c.SetState(true);
            d.SetState(true);
            c.SetState(false);
            d.SetState(false);

            Assert.Equal(new[] { true, false }, heardAnd);
            Assert.Equal(new[] { true, false }, heardOr);
            Assert.False(and.GetState());
            Assert.False(or.GetState());
        }

        [Fact]
        public void ConditionListenerCallsItsEventsOnEachChangeWhileEnabledAndOnceAtEnableWhenAsked()
        {
            var condition = Basic(true);
            var calls = new List<string>();
            AssetListener Listener(bool onEnable, string tag) => Host.Add<AssetListener>(new GameObject(tag),
                ("_condition", condition), ("_invokeEventOnEnable", onEnable),
                ("OnConditionTrue", Calls(calls, tag + "true")), ("OnConditionFalse", Calls(calls, tag + "false")));
            // Only the listener asked to fire on enable calls its true event as it is added.
            var eager = Listener(true, "eager ");
            var quiet = Listener(false, "quiet ");
            Assert.Equal(new[] { "eager true" }, calls);

            // Both enabled listeners answer false, in the order they were added. Once quiet is
            // disabled, only eager answers the change back to true.
            condition.SetState(false);
            quiet.enabled = false;
            condition.SetState(true);

            Assert.Equal(new[] { "eager true", "eager false", "quiet false", "eager true" }, calls);
        }

        [Fact]
        public void ConditionsToggleFlipsEachCondition()
        {
            BasicCondition on = Basic(true), off = Basic(false);
            var toggle = Host.Add<ConditionsToggle>(new GameObject("Toggle"), ("_conditions", new[] { on, off }));

            toggle.ToggleConditions();

            Assert.False(on.GetState());
            Assert.True(off.GetState());
        }

        [Fact]
        public void ConditionsModifierRegistersAtStartKeepsStoredValuesAndTogglesThroughTheManager()
        {
            // Clears static state left by other tests, then preregisters key as true so the
            // modifier meets a name that already exists.
            QuestConditionManager.UnregisterAll();
            QuestConditionManager.RegisterCondition("key", true);
            var changes = new List<string>();
            void Changed(string name, bool state) => changes.Add(name + "=" + state);
            QuestConditionManager.OnQuestConditionChanged += Changed;
            try
            {
                var modifier = Host.Add<ConditionsModifier>(new GameObject("Modifier"), ("_initialQuestConditions",
                    new[] { new { ConditionName = "door", State = true }, new { ConditionName = "key", State = false } }));
                // Nothing is registered before the modifier's first frame, and IsConditionMet
                // returns null for an unknown name.
                Assert.Null(QuestConditionManager.IsConditionMet("door", true));
                // After the frame door is registered as true, raising door=True. key keeps its
                // stored true, with no event and no warning for it.
                Host.RunFrames(1, 0.125f);

                // Toggling flips the stored values, door from true to false and key from true to
                // false, not the states listed on the modifier.
                modifier.ToggleConditions();

                Assert.Equal(new[] { "door=True", "door=False", "key=False" }, changes);
                Assert.True(QuestConditionManager.IsConditionMet("key", false));
                Assert.Empty(Logged(LogType.Warning));
            }
            finally
            {
                QuestConditionManager.OnQuestConditionChanged -= Changed;
            }
        }

        [Fact]
        public void QuestConditionListenerFollowsItsNameFromEnableOnAndAnUnknownNameFiresNothing()
        {
            QuestConditionManager.UnregisterAll();
            QuestConditionManager.RegisterCondition("door", true);
            var calls = new List<string>();
            QuestListener Listener(string name) => Host.Add<QuestListener>(new GameObject(name), ("_conditionName", name),
                ("onConditionTrue", Calls(calls, name + " true")), ("onConditionFalse", Calls(calls, name + " false")));
            // The door listener fires its true event on enable from the stored value. The ghost
            // listener's name is not registered, so it fires nothing.
            Listener("door");
            Listener("ghost");

            QuestConditionManager.UpdateCondition("door", false);
            // Registering a different name reaches neither listener.
            QuestConditionManager.RegisterCondition("lamp", true);

            Assert.Equal(new[] { "door true", "door false" }, calls);
        }

        [Fact]
        public void QuestConditionManagerErrorPathsLogAndKeepTheStoredValues()
        {
            QuestConditionManager.UnregisterAll();
            QuestConditionManager.RegisterCondition("door", true);
            int raised = 0;
            void Changed(string name, bool state) => raised++;
            QuestConditionManager.OnQuestConditionChanged += Changed;
            try
            {
                // A repeated registration, an update of an unknown name and an update to the same
                // value together log two warnings and one error, and raise no event.
                QuestConditionManager.RegisterCondition("door", false);
                QuestConditionManager.UpdateCondition("ghost", true);
                QuestConditionManager.UpdateCondition("door", true);

                Assert.Equal(0, raised);
                Assert.Equal(2, Logged(LogType.Warning).Count());
                Assert.Single(Logged(LogType.Error));
                // The first registration's true survives, and the update of the unknown name did
                // not register ghost.
                Assert.True(QuestConditionManager.IsConditionMet("door", true));
                Assert.Null(QuestConditionManager.IsConditionMet("ghost", true));

                QuestConditionManager.UnregisterAll();
                Assert.Null(QuestConditionManager.IsConditionMet("door", true));
            }
            finally
            {
                QuestConditionManager.OnQuestConditionChanged -= Changed;
            }
        }
    }
}
