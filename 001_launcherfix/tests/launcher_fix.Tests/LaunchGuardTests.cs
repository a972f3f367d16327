/*
 * Exercises LaunchGuard and LaunchBatch against a Config.cfg written into a random temp folder,
 * which each test instance creates and Dispose deletes recursively. The tests pin down how
 * NumberOfInstances is read, that only a full-screen config has its size rewritten, what start
 * info is built for the client, and which fallback client name a Peaky.txt marker selects.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PeakyLauncherFix;
using Xunit;

namespace PeakyLauncherFix.Tests {
    public class LaunchGuardTests : IDisposable {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LaunchGuardTests() {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each call overwrites the same Config.cfg, so a later call replaces earlier lines; the
        /// full path is returned for the methods that take a file.
        /// </summary>
        private string Config(params string[] lines) {
            string file = Path.Combine(dir, "Config.cfg");
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void ReadCountReadsTheNumberOfInstancesAndDefaultsToOne() {
            Assert.Equal(3, LaunchGuard.ReadCount(Config("Width=800", "NumberOfInstances=3")));
            // A missing NumberOfInstances line, or a missing file, counts as 1.
            Assert.Equal(1, LaunchGuard.ReadCount(Config("Width=800")));
            Assert.Equal(1, LaunchGuard.ReadCount(Path.Combine(dir, "Missing.cfg")));
            Assert.True(LaunchGuard.Fits(2, 3));
            Assert.False(LaunchGuard.Fits(0, 0));
        }

        [Theory]
        [InlineData("NumberOfInstances=0")]
        [InlineData("NumberOfInstances=two")]
        public void ReadCountRejectsABadNumber(string line) {
            // Zero and a non-number both throw with the same message, so a value that parses can
            // still be rejected.
            InvalidDataException ex = Assert.Throws<InvalidDataException>(() => LaunchGuard.ReadCount(Config(line)));
            Assert.Equal("Invalid MultiLaunch number.", ex.Message);
        }

        [Fact]
        public void FullScreenConfigTakesTheScreenSize() {
            // With FullScrType=1 only Width and Height change, to the primary screen's size; other
            // lines keep their text and order.
            string file = Config("FullScrType=1", "Width=800", "Height=600", "Language=de");
            LaunchGuard.EnsureFullScreenConfig(file);
            Assert.Equal(new[] {
                "FullScrType=1",
                "Width=" + Screen.PrimaryScreen.Bounds.Width,
                "Height=" + Screen.PrimaryScreen.Bounds.Height,
                "Language=de"
            }, File.ReadAllLines(file));
        }

        [Fact]
        public void WindowedConfigIsLeftAsItWas() {
            string file = Config("FullScrType=0", "Width=800", "Height=600");
            LaunchGuard.EnsureFullScreenConfig(file);
            Assert.Equal(new[] { "FullScrType=0", "Width=800", "Height=600" }, File.ReadAllLines(file));
        }

        [Fact]
        public void StartInfoCarriesTheArgumentFolderAndLanguage() {
            // The padded value " de " must reach the environment variable trimmed.
            Config("NumberOfInstances=2", "Language= de ");
            string client = Path.Combine(dir, "Conquer.exe");
            // The start info runs the given client with a fixed argument in the client's own
            // folder, which is where this Config.cfg sits.
            var start = LaunchBatch.Capture(client).CreateStartInfo();
            Assert.Equal(client, start.FileName);
            Assert.Equal("Thank_you_my_god", start.Arguments);
            Assert.Equal(dir, start.WorkingDirectory);
            Assert.Equal("de", start.EnvironmentVariables["PEAKY_UI_LANGUAGE"]);
        }

        [Fact]
        public void StartInfoFallsBackToEnglish() {
            // A null client path and an empty Language value both give "en".
            Assert.Equal("en", LaunchBatch.Capture(null).CreateStartInfo().EnvironmentVariables["PEAKY_UI_LANGUAGE"]);
            Config("Language=");
            Assert.Equal("en", LaunchBatch.Capture(Path.Combine(dir, "Conquer.exe")).CreateStartInfo().EnvironmentVariables["PEAKY_UI_LANGUAGE"]);
        }

        [Fact]
        public void FallbackNameDependsOnPeakyTxt() {
            // The marker goes in the test binary's base folder, and finally deletes it so the
            // default name holds again; the first assertion expects no marker there at the start.
            string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Peaky.txt");
            Assert.Equal("Conquer.exe", LaunchGuard.FallbackName());
            File.WriteAllText(marker, "");
            try {
                Assert.Equal("Peaky.txt", LaunchGuard.FallbackName());
            } finally {
                File.Delete(marker);
            }
        }
    }
}
