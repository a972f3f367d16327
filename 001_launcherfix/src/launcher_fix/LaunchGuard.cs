/*
 * Starts a game client a configured number of times, one after another, and waits for each to
 * settle before starting the next. BeforeLaunch sets a process-wide busy flag and captures the
 * client path and language in a LaunchBatch. It then runs the sequence on a background STA thread,
 * which holds a named local mutex while the batch runs. The sequence first resizes Config.cfg for
 * full screen, then reads the instance count, then polls ini\GUI.ini and the process window to
 * judge readiness. Any failure stops the batch and shows a warning dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PeakyLanguage;

namespace PeakyLauncherFix {
    public static class LaunchGuard {
        /// <summary>
        /// Holds 0 when idle and 1 while a batch thread runs; it is changed only through
        /// Interlocked.
        /// </summary>
        private static int busy;

        public static string FallbackName() {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Peaky.txt"))
                ? "Peaky.txt" : "Conquer.exe";
        }

        public static bool Fits(int running, int requested) {
            return requested > 0;
        }

        public static bool BeforeLaunch(string path) {
            // Swaps 0 to 1 atomically, so a call made while a batch is running returns at once.
            if (Interlocked.CompareExchange(ref busy, 1, 0) != 0) return false;
            // The language is read once here, so every instance in the batch gets the same value.
            LaunchBatch batch = LaunchBatch.Capture(path);
            Thread t = new Thread(delegate() {
                Mutex guard = new Mutex(false, @"Local\PeakySequentialClientLaunch");
                bool owned = false;
                try {
                    // A zero timeout skips the batch if another process holds the mutex, rather
                    // than waiting. An abandoned mutex is still acquired, so it counts as owned.
                    try { owned = guard.WaitOne(0, false); }
                    catch (AbandonedMutexException) { owned = true; }
                    if (!owned) return;
                    string dir = Path.GetDirectoryName(path);
                    string config = Path.Combine(dir, "Config.cfg");
                    EnsureFullScreenConfig(config);
                    int count = ReadCount(config);
                    string gui = Path.Combine(dir, "ini", "GUI.ini");
                    for (int i = 0; i < count; i++) {
                        // The next process starts only after WaitUntilReady returns, so any
                        // exception stops the remaining launches.
                        using (Process p = Process.Start(batch.CreateStartInfo())) {
                            WaitUntilReady(p, gui);
                        }
                    }
                } catch (Exception ex) {
                    LauncherDialogs.Show("MultiLaunch stopped:\n" + ex.Message, "Peaky Blinders",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                } finally {
                    if (owned) guard.ReleaseMutex();
                    guard.Dispose();
                    // Runs on every exit path, including the early return, so a later call can
                    // start a new batch.
                    Interlocked.Exchange(ref busy, 0);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Returns false whether a batch was started or one was already running.
            return false;
        }

        internal static void EnsureFullScreenConfig(string file) {
            if (!File.Exists(file)) return;
            string[] lines = File.ReadAllLines(file);
            bool fullscreen = false;
            foreach (string line in lines) {
                string v = line.Trim();
                // Only the first FullScrType line counts. For example, "FullScrType= 1" yields "1"
                // after trimming. Every Width and Height line is then overwritten.
                if (v.StartsWith("FullScrType=", StringComparison.OrdinalIgnoreCase)) {
                    fullscreen = v.Substring(v.IndexOf('=') + 1).Trim() == "1";
                    break;
                }
            }
            if (!fullscreen) return;
            int width = Screen.PrimaryScreen.Bounds.Width;
            int height = Screen.PrimaryScreen.Bounds.Height;
            for (int i = 0; i < lines.Length; i++) {
                string v = lines[i].Trim();
                if (v.StartsWith("Width=", StringComparison.OrdinalIgnoreCase)) lines[i] = "Width=" + width;
                else if (v.StartsWith("Height=", StringComparison.OrdinalIgnoreCase)) lines[i] = "Height=" + height;
            }
            File.WriteAllLines(file, lines);
        }

        public static int ReadCount(string file) {
            // Defaults to 1 when the file or key is missing. A repeated key is checked each time,
            // and the last valid value wins. A value of 0, a negative number or text throws.
            int n = 1;
            if (!File.Exists(file)) return n;
            foreach (string line in File.ReadAllLines(file)) {
                string v = line.Trim();
                if (v.StartsWith("NumberOfInstances=", StringComparison.OrdinalIgnoreCase))
                    if (!Int32.TryParse(v.Substring(v.IndexOf('=') + 1), out n) || n < 1)
                        throw new InvalidDataException("Invalid MultiLaunch number.");
            }
            return n;
        }

        private static void WaitUntilReady(Process p, string gui) {
            Stopwatch sw = Stopwatch.StartNew();
            // The fingerprint of GUI.ini is its last-write ticks XOR its length. It stays -1 when
            // the file cannot be opened.
            long last = -1;
            int idle = 0;
            while (sw.ElapsedMilliseconds < 60000) {
                Thread.Sleep(500);
                p.Refresh();
                if (p.HasExited) throw new InvalidOperationException("A game window closed before initialization completed.");
                long current = -1;
                try {
                    using (FileStream sample = new FileStream(gui, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        current = File.GetLastWriteTimeUtc(gui).Ticks ^ sample.Length;
                } catch (IOException) { }
                // Counts consecutive 500 ms samples whose readable fingerprint is unchanged; any
                // change or unreadable sample resets it.
                idle = current != -1 && current == last ? idle + 1 : 0;
                last = current;
                // Ready means at least 8 s have passed, a main window exists, four stable samples
                // (about 2 s) have been seen, and the process goes input-idle within 1 s.
                // Otherwise polling continues up to 60 s.
                if (sw.ElapsedMilliseconds >= 8000 && p.MainWindowHandle != IntPtr.Zero && idle >= 4) {
                    try {
                        if (p.WaitForInputIdle(1000)) return;
                    } catch (InvalidOperationException) { }
                }
            }
            throw new TimeoutException("The current game window did not finish initializing. No additional windows were opened.");
        }
    }

    internal sealed class LaunchBatch {
        private readonly string path;
        private readonly string language;

        private LaunchBatch(string clientPath, string selectedLanguage) {
            path = clientPath;
            language = selectedLanguage;
        }

        internal static LaunchBatch Capture(string path) {
            string dir = null;
            // dir stays null for an invalid path and is passed to ReadLanguage as is.
            try { dir = Path.GetDirectoryName(path); } catch (ArgumentException) { }
            catch (NotSupportedException) { } catch (System.Security.SecurityException) { }
            return new LaunchBatch(path, LanguageSettings.ReadLanguage(dir));
        }

        internal ProcessStartInfo CreateStartInfo() {
            // UseShellExecute must be false for EnvironmentVariables to apply. The working
            // directory is the client's folder.
            ProcessStartInfo start = new ProcessStartInfo(path, "Thank_you_my_god") {
                WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false
            };
            start.EnvironmentVariables["PEAKY_UI_LANGUAGE"] = language;
            return start;
        }
    }

}
