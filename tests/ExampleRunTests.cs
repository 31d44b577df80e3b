/*
 * Runs the example as a separate dotnet process in a fresh temporary game folder and checks its
 * standard output and the settings file the run leaves behind. Run writes the given settings text
 * first, passes the arguments through, fails on a non-zero exit code and deletes the folder
 * afterwards. Each test looks for exact fragments of the lines GameScene.Print writes, or of the
 * file.
 */
using System.Diagnostics;
using System.IO;
using Example;
using Xunit;

namespace BigBag.Tests
{
    /// <summary>The example started as a user starts it, in a game folder of its own.</summary>
    public class ExampleRunTests
    {
        private const string ConfigName = "IxtaVex.IslandMarketSimulator.BigBag.cfg";

        /// <summary>Runs the example with the settings file text (null: none); gives its output and the file it leaves.</summary>
        private static (string Output, string Config) Run(string config, params string[] args)
        {
            string game = Directory.CreateTempSubdirectory("bigbag-run-").FullName;
            string configPath = Path.Combine(game, "BepInEx", "config", ConfigName);
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                File.WriteAllText(configPath, config);
            }

            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = game, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // The output is read to the end before waiting, so a full pipe cannot stall the child
            // process while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            // This throws if the run wrote no file, so a run given no settings must create one.
            string written = File.ReadAllText(configPath);
            Directory.Delete(game, true);
            return (output, written);
        }

        [Fact]
        public void StartLoadsThePluginWithDefaultSettings()
        {
            var (output, config) = Run(null, "--bag", "5", "--items", "apple", "--slot", "1");

            Assert.Contains("BigBag 初始化成功！", output);
            Assert.DoesNotContain("错误", output);
            Assert.DoesNotContain("ModConfigManager", output);
            Assert.Contains("Available slots: 6, selected slot: 1, held item: apple", output);
            // With no settings file, the run writes the default values.
            Assert.Contains("SmallBagCapacity = 4", config);
        }

        [Fact]
        public void SettingsAreReadClampedAndWrittenBack()
        {
            var (output, config) = Run("[背包扩容 - Bag Capacity]\nSmallBagCapacity = 999\nSlotsPerRow = 1\n"
                + "[背包高亮 - Bag Highlight]\nBagHighlightColor = red\n", "--bag", "3");

            // A capacity of 999 is clamped to 240, and 1 per row is raised to 2;
            // BagSlot_Expanded_5 is slot 6, column 0 of row 3, which is (0, 375).
            Assert.Contains("Available slots: 240,", output);
            Assert.Contains("BagSlot_Expanded_5   shown  at (0, 375)", output);
            // "red" is rejected by the colour parser, so the arrow keeps the scene's own colour.
            Assert.Contains("Selection arrow at (0, 0), colour #FFCC00FF", output);
            Assert.Contains("SmallBagCapacity = 240", config);
            Assert.Contains("SlotsPerRow = 2", config);
        }

        [Fact]
        public void LanguageFollowsTheGamesChoiceAndFallsBackToEnglish()
        {
            var (japanese, config) = Run(null, "--lang", "ja");
            Assert.Contains("BigBag 初期化に成功しました！", japanese);
            Assert.Contains("## 小型バッグの総スロット数（手持ち枠を含む）", config);

            // A locale without its own texts falls back to English.
            Assert.Contains("BigBag Initialized successfully!", Run(null, "--lang", "fr").Output);
        }

        [Fact]
        public void SettingsManagerReceivesTheRegistration()
        {
            // The registration line appears only when the run is started with --mcm.
            var (output, _) = Run(null, "--mcm");

            Assert.Contains("[ModConfigManager] registered IxtaVex.IslandMarketSimulator.BigBag: 大背包 1.0.1 by IxtaVex", output);
        }
    }
}
