/*
 * Tests HighscoreManager on its own. xUnit builds a new instance for each test, so each test gets
 * its own temp folder as working directory, where the manager reads and writes its score files;
 * Dispose then restores the old directory and deletes the folder.
 */
using System;
using System.IO;
using Xunit;

namespace Jewels.Tests
{
    /// <summary>
    /// The high-score rules, on HighscoreManager alone, in a fresh working folder.
    /// </summary>
    public class HighscoreTests : IDisposable
    {
        readonly string oldFolder = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), "jewels-scores-" + Guid.NewGuid().ToString("N"));

        public HighscoreTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldFolder;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MissingOrCorruptFileGivesSortedDefaultsAndSavesThem()
        {
            HighscoreManager manager = new HighscoreManager();
            Assert.True(File.Exists("jewels.scores"));
            // The default table runs from 160 at the top down to 10 at index 15.
            Assert.Equal(160, manager.records[0].Score);
            Assert.Equal(10, manager.records[15].Score);

            File.WriteAllText("jewels-timed.scores", "not a compressed table");
            // Load reports failure on the unreadable file but keeps the 16 records. The second
            // manager's successful Load shows the file was replaced with a readable table.
            Assert.False(manager.Load("jewels-timed.scores"));
            Assert.Equal(16, manager.records.Count);
            Assert.True(new HighscoreManager().Load("jewels-timed.scores"));
        }

        [Fact]
        public void NewEntryLandsInSortedPlaceAndATieWithTheLowestIsNotEnough()
        {
            HighscoreManager manager = new HighscoreManager();
            // A tie with the lowest score, 10, does not qualify.
            Assert.False(manager.IsGoodEnough(10));
            Assert.True(manager.IsGoodEnough(11));

            int place = manager.AddEntry("ann", 95, 40, 2, 3);
            // 95 falls between 100 at index 6 and 90 at index 7, so it takes index 7. The 90 moves
            // to index 8, and the old last entry of 10 drops off, leaving 20 at index 15.
            Assert.Equal(7, place);
            Assert.Equal("ann", manager.records[7].Name);
            Assert.Equal(100, manager.records[6].Score);
            Assert.Equal(90, manager.records[8].Score);
            Assert.Equal(20, manager.records[15].Score);
        }

        [Fact]
        public void EachPlayModeKeepsItsOwnFile()
        {
            HighscoreManager manager = new HighscoreManager();
            manager.Load(HighscoreManager.HISCORE_FILES[1]);
            manager.AddEntry("tim", 500, 1, 1, 1);
            manager.Save();

            HighscoreManager reader = new HighscoreManager();
            // A new manager opens the default file, whose top is still 160, so the entry saved to
            // the second file did not reach it.
            Assert.Equal(160, reader.records[0].Score);
            reader.Load(HighscoreManager.HISCORE_FILES[1]);
            Assert.Equal("tim", reader.records[0].Name);
            Assert.Equal(500, reader.records[0].Score);
        }
    }
}
