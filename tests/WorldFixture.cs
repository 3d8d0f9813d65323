/*
 * The base of every test: starts from an empty world and collects what the scripts log, failing a
 * test whose scripts threw inside a message or a coroutine (which the stand-in logs, as Unity does).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorvarel.Tests
{
    public abstract class WorldFixture : IDisposable
    {
        protected readonly List<(string Text, LogType Type)> Log = new();

        protected WorldFixture()
        {
            Host.Reset();
            UnityEngine.Random.InitState(1234);
            Application.logMessageReceived += (text, stack, type) => Log.Add((text, type));
        }

        protected IEnumerable<string> Logged(LogType type) => Log.Where(l => l.Type == type).Select(l => l.Text);

        protected static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        public void Dispose()
        {
            Assert.Empty(Logged(LogType.Exception));
        }
    }
}
