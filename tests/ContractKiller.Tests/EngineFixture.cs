using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContractKiller.Tests
{
    // Every test starts from an empty engine and its own save folder.
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = Path.Combine(Path.GetTempPath(), "ck2-tests-" + Guid.NewGuid().ToString("N"));
            StorageManagerCached.Reload();
        }

        protected static void RunSeconds(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / EngineLoop.FrameStep);
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }
    }
}
