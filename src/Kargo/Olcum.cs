/*
 * Gathers frame timing over windows of at least 4 unscaled seconds. At the end of each window it
 * publishes average fps, the slowest frame, and mean CPU and GPU frame times in static fields,
 * logs them together with game counters, and clears the sums.
 */
using UnityEngine;

namespace Kargo
{
    public class Olcum : MonoBehaviour
    {
        public static float SonFps, SonEnKotuMs, SonCpu, SonGpu;
        float t, enKotu;
        int kare;
        double cpuTop, gpuTop;
        int zSay;
        readonly FrameTiming[] zaman = new FrameTiming[1];

        private void Update()
        {
            float dt = Time.unscaledDeltaTime;
            t += dt; kare++;
            enKotu = Mathf.Max(enKotu, dt);
            FrameTimingManager.CaptureFrameTimings();
            // Only frames that returned timing data count toward the CPU and GPU averages.
            if (FrameTimingManager.GetLatestTimings(1, zaman) > 0) { cpuTop += zaman[0].cpuFrameTime; gpuTop += zaman[0].gpuFrameTime; zSay++; }
            if (t < 4f) return;
            // For example, 240 frames in 4.02 s gives 59.7 fps. When no timing data arrived in the
            // window, CPU and GPU are reported as -1.
            SonFps = kare / t;
            SonEnKotuMs = enKotu * 1000f;
            SonCpu = zSay > 0 ? (float)(cpuTop / zSay) : -1f;
            SonGpu = zSay > 0 ? (float)(gpuTop / zSay) : -1f;
            Oyun o = Oyun.Ornek;
            Debug.Log($"KK ölçüm: fps {SonFps:0.0}, en kötü kare {SonEnKotuMs:0.0} ms, cpu {SonCpu:0.0} ms, gpu {SonGpu:0.0} ms, ekran {Screen.width}x{Screen.height}, koli {(o ? o.KoliSayisi : -1)}, kalan %{(o ? o.Yuzde : -1)}");
            t = 0f; kare = 0; enKotu = 0f; cpuTop = gpuTop = 0; zSay = 0;
        }
    }
}
