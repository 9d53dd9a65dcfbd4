/*
 * Builds a small on-screen panel that switches the NPC population of a NativeCityCrowd and
 * measures frame timing. Update gathers unscaled frame times every frame. About once a second it
 * computes FPS and the 95th-percentile frame time, then refreshes the labels from the crowd's
 * counters. Compare is a coroutine that steps through four population sizes, lets each one settle,
 * samples frames, and then writes a JSON report to persistent storage and the log. Finish restores
 * the population that was active before the run, and focus loss, pause or disable cancel the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

namespace Garrito.Universe
{
    /// <summary>Small native control panel for the living NPC crowd benchmark.</summary>
    public sealed class NativeCrowdHud : MonoBehaviour
    {
        /// <summary>
        /// Set by NativeCityCrowd; Update returns early while it is null, but Start's buttons and
        /// Compare use it without a check.
        /// </summary>
        public NativeCityCrowd Crowd;
        GameObject panel;
        Text toggle, stats, result;
        Button measure;
        /// <summary>
        /// Frame times in milliseconds since the last refresh; Update sorts them for the percentile
        /// and then clears them.
        /// </summary>
        readonly List<float> samples = new List<float>();
        readonly List<Row> rows = new List<Row>();
        /// <summary>
        /// interval counts all time, including zero-delta frames, and triggers the refresh, while
        /// elapsed sums only positive deltas and is the FPS divisor.
        /// </summary>
        float interval;
        int frames;
        float elapsed;
        Coroutine routine;
        /// <summary>
        /// Population in effect when Compare began, which Finish restores.
        /// </summary>
        int previousCount;

        /// <summary>
        /// One measured population step: visible is the mean visible count per frame, and memory is
        /// Unity's total allocated bytes divided by 1048576.
        /// </summary>
        [Serializable] public class Row
        {
            public int population;
            public float fps; public float p95; public float visible;
            public float unityMemoryMB;
        }
        [Serializable] public class Report
        {
            public string utc;
            public string version;
            public string device;
            public string graphics;
            public int width;
            public int height;
            public int targetFrameRate;
            public Row[] rows;
        }
        public bool PanelOpen => panel != null && panel.activeSelf;
        public bool Benchmarking { get; private set; }
        public float FPS { get; private set; }
        public float P95 { get; private set; }
        public string LastReport { get; private set; }

        void Start()
        {
            var canvas = NativeUI.Content(NativeUI.Canvas(transform));
            var button = NativeUI.Panel(canvas, new Vector2(24, -112), new Vector2(240, 48), new Vector2(0, 1));
            toggle = NativeUI.Button(button, "Жители · N", new Vector2(4, -4), new Vector2(232, 40), Toggle).GetComponentInChildren<Text>();
            var p = NativeUI.Panel(canvas, new Vector2(24, -168), new Vector2(376, 376), new Vector2(0, 1));
            panel = p.gameObject;
            NativeUI.Text(p, "ЖИВОЙ ГОРОД · NPC", new Vector2(16, -12), new Vector2(345, 32), 22);
            for (var i = 0; i < NativeCityCrowd.Counts.Length; i++)
            {
                // The count is declared inside the loop, so each button's lambda keeps its own
                // value; buttons sit 71 px apart, and presses are ignored during a benchmark.
                var count = NativeCityCrowd.Counts[i];
                NativeUI.Button(p, count.ToString(), new Vector2(12 + i * 71, -52), new Vector2(67, 42),
                    () => { if (!Benchmarking) Crowd.SetPopulation(count, true); });
            }
            stats = NativeUI.Text(p, "Загружаем жителей…", new Vector2(16, -105), new Vector2(345, 100), 16);
            measure = NativeUI.Button(p, "Сравнить 50 / 100 / 200 / 300", new Vector2(12, -207), new Vector2(352, 42),
                () => { if (Benchmarking) Cancel(); else routine = StartCoroutine(Compare()); });
            result = NativeUI.Text(p, "Замер в текущем ракурсе: 4 × 8 секунд · B.\nFPS зависит также от города и устройства.\nЭто NPC, не реальные пользователи онлайн.", new Vector2(16, -261), new Vector2(345, 100), 15);
            // The panel starts hidden, and the N key or the toggle button shows it.
            panel.SetActive(false);
        }

        public void Toggle() => panel.SetActive(!panel.activeSelf);

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.N)) Toggle();
            // B starts or stops the comparison only while the panel is visible.
            if (PanelOpen && Input.GetKeyDown(KeyCode.B))
            {
                if (Benchmarking) Cancel();
                else routine = StartCoroutine(Compare());
            }
            if (!Crowd) return;
            var delta = Time.unscaledDeltaTime;
            // Zero-delta frames add no sample, but they still advance interval below.
            if (delta > 0)
            {
                elapsed += delta; frames++; samples.Add(delta * 1000);
            }
            interval += delta;
            if (interval < 1) return;

            // Max prevents a division by zero when no positive delta arrived; for example, 58
            // frames over 1.02 s gives about 56.9 FPS.
            FPS = frames / Mathf.Max(.001f, elapsed);
            samples.Sort();
            // 95th percentile by index: with 60 sorted samples, floor(57) picks the 58th smallest,
            // and Min clamps the index to the last sample.
            P95 = samples.Count > 0 ? samples[Mathf.Min(samples.Count - 1, Mathf.FloorToInt(samples.Count * .95f))] : 0;
            samples.Clear(); frames = 0; elapsed = interval = 0;
            toggle.text = $"Жители {Crowd.Population} · {FPS:0} FPS";
            // The crowd's error text takes precedence over both the loading text and the
            // statistics.
            stats.text = Crowd.Error ?? (!Crowd.Ready ? "Загружаем жителей…" :
                $"В городе: {Crowd.Population} · видно: {Crowd.Visible}\nДетализация: {Crowd.Near} / {Crowd.Medium} / {Crowd.Far}\n{FPS:0.0} FPS · кадр p95: {P95:0.0} мс\nТолпа: {Crowd.Batches} пакетов · {Crowd.Triangles / 1000f:0} тыс. △");
        }

        IEnumerator Compare()
        {
            // Before the crowd is ready, nothing happens and Benchmarking stays false.
            if (!Crowd.Ready) yield break;
            Benchmarking = true;
            previousCount = Crowd.Population;
            rows.Clear();
            measure.GetComponentInChildren<Text>().text = "Остановить замер";
            foreach (var count in new[] { 50, 100, 200, 300 })
            {
                Crowd.SetPopulation(count, false);
                result.text = $"{count} NPC · подготовка…";
                // One real-time second lets the new population settle before sampling, and
                // realtime waits ignore timeScale.
                yield return new WaitForSecondsRealtime(1f);
                // The local frames shadows the field, so Update's per-second counters keep running
                // during the run.
                var time = 0f; var frames = 0; var visible = 0f; var times = new List<float>();
                // Each step samples about 7 s, so a full run takes roughly 4 × 8 s including the
                // settle second.
                while (time < 7f)
                {
                    yield return null;
                    var delta = Time.unscaledDeltaTime; time += delta; frames++;
                    visible += Crowd.Visible; times.Add(delta * 1000);
                    result.text = $"{count} NPC · замер {Mathf.Min(7, time):0}/7 с\nКамера зафиксирована для сравнения";
                }
                times.Sort();
                // time is at least 7 here, so fps cannot divide by zero, and memory is read once
                // at the end of each step.
                rows.Add(new Row
                {
                    population = count,
                    fps = frames / time,
                    p95 = times[Mathf.Min(times.Count - 1, Mathf.FloorToInt(times.Count * .95f))],
                    visible = visible / frames,
                    unityMemoryMB = Profiler.GetTotalAllocatedMemoryLong() / 1048576f
                });
            }
            var report = new Report
            {
                utc = DateTime.UtcNow.ToString("O"),
                version = Application.version,
                device = SystemInfo.deviceModel,
                graphics = SystemInfo.graphicsDeviceName,
                width = Screen.width,
                height = Screen.height,
                targetFrameRate = Application.targetFrameRate,
                rows = rows.ToArray()
            };
            // The pretty-printed JSON is kept in LastReport, overwrites the same file on each run,
            // and is logged behind the CROWD_BENCHMARK prefix.
            LastReport = JsonUtility.ToJson(report, true);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "crowd-benchmark.json"), LastReport);
            Debug.Log("CROWD_BENCHMARK " + LastReport);
            var text = "NPC     видно     FPS     p95 мс\n";
            foreach (var row in rows) text += $"{row.population}       {row.visible:0}        {row.fps:0.0}       {row.p95:0.0}\n";
            result.text = text;
            Finish();
        }

        /// <summary>
        /// Shared by normal completion and Cancel; measure is checked because Cancel can also run
        /// from OnDisable.
        /// </summary>
        void Finish()
        {
            Crowd.SetPopulation(previousCount, false);
            Benchmarking = false;
            routine = null;
            if (measure) measure.GetComponentInChildren<Text>().text = "Сравнить 50 / 100 / 200 / 300";
        }

        public void Cancel()
        {
            if (!Benchmarking) return;
            // StopCoroutine halts Compare at its current yield, so a cancelled run writes no
            // report.
            if (routine != null) StopCoroutine(routine);
            Finish();
            result.text = "Замер остановлен. Можно запустить снова.";
        }

        /// <summary>
        /// Losing focus, pausing or disabling ends any run, so measurements only cover foreground
        /// time.
        /// </summary>
        void OnApplicationFocus(bool value) { if (!value) Cancel(); }
        void OnApplicationPause(bool value) { if (value) Cancel(); }
        void OnDisable() => Cancel();
    }
}
