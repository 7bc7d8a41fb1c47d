/*
 * Checks two per-frame animation helpers by running the engine loop for set spans of time. The
 * rotator test sets a slow time scale and checks that the turn still finishes on real-time
 * seconds. The fader test fades a plane in fully, then fades it out and checks that the object has
 * turned itself off.
 */
using UnityEngine;
using Xunit;

namespace ContractKiller.Tests
{
    public class LeafTests : EngineTest
    {
        /// <summary>
        /// Rotator only exposes an Update method, so this component calls it once per frame to
        /// drive it inside the engine loop.
        /// </summary>
        class RotatorDriver : MonoBehaviour
        {
            public Rotator Rotator;

            void Update()
            {
                Rotator.Update();
            }
        }

        [Fact]
        public void RotatorTurnsToItsEndRotationInRealTimeWhateverTheTimeScale()
        {
            GameObject turning = new GameObject("Turning");
            Quaternion end = Quaternion.Euler(0f, 90f, 0f);
            turning.AddComponent<RotatorDriver>().Rotator = new Rotator(turning.transform, Quaternion.identity, end, 1f);
            // A quarter time scale tells real time from scaled time: after half a real second only
            // 0.125 scaled seconds have passed.
            Time.timeScale = 0.25f;

            RunSeconds(0.5f);
            float halfway = Quaternion.Angle(turning.transform.rotation, end);
            RunSeconds(0.6f);

            // With a linear 90-degree turn over one second, half a real second leaves about 45
            // degrees, inside 30 to 60. Scaled time would leave about 79 degrees, and the test
            // would fail.
            Assert.InRange(halfway, 30f, 60f);
            Assert.True(Quaternion.Angle(turning.transform.rotation, end) < 0.01f);
        }

        [Fact]
        public void FaderFadesInThenHidesItselfAfterFadingOut()
        {
            GameObject plane = new GameObject("Fader");
            plane.AddComponent<MeshRenderer>();
            HUD_Fader fader = plane.AddComponent<HUD_Fader>();
            Material material = plane.GetComponent<Renderer>().material;

            fader.FadeIn(0.5f);
            RunSeconds(0.7f);
            Assert.False(fader.InProgress);
            Assert.Equal(1f, material.color.a);

            // FadeOut is given no duration, so the 1.2-second run has to cover whatever length it
            // uses by default.
            fader.FadeOut();
            RunSeconds(1.2f);
            Assert.Equal(0f, material.color.a);
            Assert.False(plane.activeSelf);
        }
    }
}
