/*
 * Checks a release feed once after Build and, if the feed lists a newer valid macOS package, shows
 * a button that downloads, verifies and installs it. Check fetches the feed with a 5 s timeout,
 * rejects oversized or malformed responses, validates the package and compares versions before
 * revealing the panel. The accepted package is held in available for DownloadAndInstall. The
 * download goes to a fresh temporary folder, and its size and SHA-256 are compared with the feed's
 * values. A shell script is then launched and the app quits so the script can swap the .app
 * bundle, while busy and interactable block repeat presses until Failure resets them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Garrito.Universe
{
    public sealed class NativeDesktopUpdater : MonoBehaviour
    {
        const string FeedUrl = "https://updates.example/desktop-releases/stable.json";
        const string FeedHost = "updates.example";
        const string AppName = "Garrito Universe Desktop.app";
        /// <summary>
        /// Feed entry: version string, download URL, hex SHA-256 digest and expected byte count.
        /// </summary>
        [Serializable] sealed class Package { public string version, url, sha256; public long bytes; }
        [Serializable] sealed class Feed { public int schema; public Package mac; }
        Button updateButton;
        Text label;
        Package available;
        bool busy;

        /// <summary>
        /// Call once with a canvas; the panel stays hidden until Check finds an update.
        /// </summary>
        public void Build(Transform canvas)
        {
            var panel = NativeUI.Panel(canvas, new Vector2(130, -25), new Vector2(285, 54),
                new Vector2(.5f, 1), null);
            updateButton = NativeUI.Button(panel, "Проверяем обновления…", new Vector2(5, -5), new Vector2(275, 44),
                () => { if (!busy && available != null) StartCoroutine(DownloadAndInstall()); });
            label = updateButton.GetComponentInChildren<Text>();
            panel.gameObject.SetActive(false);
            StartCoroutine(Check(panel.gameObject));
        }

        IEnumerator Check(GameObject panel)
        {
            using (var request = UnityWebRequest.Get(FeedUrl))
            {
                request.timeout = 5;
                yield return request.SendWebRequest();
                // A failed request or a body over 16384 characters ends the check silently, and
                // the panel never appears.
                if (request.result != UnityWebRequest.Result.Success || request.downloadHandler.text.Length > 16384) yield break;
                Feed data;
                try { data = JsonUtility.FromJson<Feed>(request.downloadHandler.text); }
                catch { yield break; }
                // Only schema 1 with a mac entry that passes Valid is accepted.
                if (data == null || data.schema != 1 || data.mac == null || !Valid(data.mac)) yield break;
                // Both versions must parse as System.Version and the remote one must be strictly
                // newer, compared numerically (1.2.10 > 1.2.9); a non-numeric Application.version
                // stops the check.
                if (!Version.TryParse(data.mac.version, out var remote) ||
                    !Version.TryParse(Application.version, out var current) || remote <= current) yield break;
                available = data.mac;
                label.text = "Обновить до " + data.mac.version;
                panel.SetActive(true);
            }
        }

        /// <summary>
        /// Accepts only an absolute https URL on the feed host, a size from 1,000,000 to
        /// 3,000,000,000 bytes, and a 64-character hexadecimal digest, which is the length of
        /// SHA-256 in hex.
        /// </summary>
        static bool Valid(Package package)
        {
            if (!Uri.TryCreate(package.url, UriKind.Absolute, out var uri) || uri.Scheme != "https" ||
                !string.Equals(uri.Host, FeedHost, StringComparison.OrdinalIgnoreCase)) return false;
            if (package.bytes < 1_000_000L || package.bytes > 3_000_000_000L ||
                string.IsNullOrEmpty(package.sha256) || package.sha256.Length != 64) return false;
            foreach (var c in package.sha256) if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        IEnumerator DownloadAndInstall()
        {
            busy = true; updateButton.interactable = false;
            // The Guid in N format gives each attempt its own folder, so files from earlier
            // attempts cannot collide.
            var work = Path.Combine(Application.temporaryCachePath, "garrito-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            var zip = Path.Combine(work, "release.zip");
            using (var request = new UnityWebRequest(available.url, UnityWebRequest.kHttpVerbGET))
            {
                // DownloadHandlerFile writes the archive straight to the zip path on disk.
                request.downloadHandler = new DownloadHandlerFile(zip);
                var operation = request.SendWebRequest();
                // Progress is polled each frame, so a downloadProgress of 0.42 shows 42%.
                while (!operation.isDone)
                {
                    label.text = "Обновление · " + Mathf.RoundToInt(request.downloadProgress * 100) + "%";
                    yield return null;
                }
                if (request.result != UnityWebRequest.Result.Success)
                { Failure("Ошибка загрузки. Повторите позже.", work); yield break; }
            }
            label.text = "Проверяем файл…";
            // Yields one frame so the checking label is drawn before the synchronous hashing
            // below.
            yield return null;
            var valid = false;
            try
            {
                // Size is checked first, and a mismatch skips hashing and leaves valid false.
                if (new FileInfo(zip).Length == available.bytes)
                {
                    // BitConverter gives dash-separated uppercase hex, so dashes are removed and
                    // the comparison ignores case to match the feed digest.
                    using (var stream = File.OpenRead(zip)) using (var sha = SHA256.Create())
                        valid = string.Equals(BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", ""),
                            available.sha256, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception e) { Debug.LogWarning("Garrito update verification failed: " + e.Message); }
            if (!valid) { Failure("Файл обновления не прошёл проверку.", work); yield break; }

            // The parent of dataPath must be an existing .app bundle; anything else aborts before
            // the install script is written.
            var appPath = Directory.GetParent(Application.dataPath)?.FullName;
            if (string.IsNullOrEmpty(appPath) || !appPath.EndsWith(".app", StringComparison.OrdinalIgnoreCase) || !Directory.Exists(appPath))
            { Failure("Не удалось найти установленное приложение.", work); yield break; }
            var script = Path.Combine(work, "install.sh");
            var log = Path.Combine(work, "install.log");
            try
            {
                // Written as UTF-8 without a byte-order mark so the shebang begins the file.
                File.WriteAllText(script, Script(appPath, zip, work, log, Process.GetCurrentProcess().Id), new UTF8Encoding(false));
                // The script path is passed to /bin/sh in double quotes, with backslashes and
                // quotes escaped.
                Process.Start(new ProcessStartInfo("/bin/sh", "\"" + script.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
                { UseShellExecute = false, CreateNoWindow = true });
                label.text = "Устанавливаем обновление…";
                // Quitting lets the script's wait loop see this process exit.
                Application.Quit();
            }
            catch (Exception e) { Debug.LogWarning("Garrito update install failed: " + e.Message); Failure("Не удалось запустить установку.", work); }
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' so the shell
        /// reads it literally; for example, it's becomes 'it'\''s'.
        /// </summary>
        static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";
        /// <summary>
        /// The script logs to install.log and waits up to 120 one-second polls for this process id
        /// to exit. It then extracts the archive and requires Contents/MacOS in the new bundle. The
        /// old app is moved aside as a rollback copy, the new one is moved in and opened, and the
        /// old bundle is restored if that move fails; set -eu stops at the first failing command.
        /// </summary>
        static string Script(string app, string zip, string work, string log, int pid)
        {
            return "#!/bin/sh\nset -eu\nexec >" + Quote(log) + " 2>&1\n" +
                   "APP=" + Quote(app) + "\nZIP=" + Quote(zip) + "\nWORK=" + Quote(work) + "\nPID=" + pid + "\n" +
                   "i=0\nwhile /bin/kill -0 \"$PID\" 2>/dev/null; do i=$((i+1)); [ \"$i\" -lt 120 ] || exit 1; /bin/sleep 1; done\n" +
                   "/usr/bin/ditto -x -k \"$ZIP\" \"$WORK/extracted\"\nNEW=\"$WORK/extracted/Garrito Universe Desktop.app\"\n" +
                   "[ -d \"$NEW/Contents/MacOS\" ] || exit 1\nNEXT=\"$APP.garrito-next\"\nPREV=\"$APP.garrito-rollback\"\n" +
                   "/bin/rm -rf \"$NEXT\" \"$PREV\"\n/bin/mv \"$NEW\" \"$NEXT\"\n/bin/mv \"$APP\" \"$PREV\"\n" +
                   "if /bin/mv \"$NEXT\" \"$APP\"; then /usr/bin/open \"$APP\"; else /bin/mv \"$PREV\" \"$APP\"; exit 1; fi\n";
        }

        /// <summary>
        /// Re-enables the button so the user can try again, and removes the failed attempt's folder.
        /// </summary>
        void Failure(string message, string work)
        {
            label.text = message;
            updateButton.interactable = true;
            busy = false;
            Directory.Delete(work, true);
        }
    }
}
