using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace Jewels
{
    /// <summary>
    /// The class encapsulates functionality for loading and saving high scores, and also
    /// sorting and comparing the highscore instances to each other.
    /// </summary>
    public class HighscoreManager
    {
        public const int      NUMBER_OF_RECORDS = 16;
        public static readonly string[] HISCORE_FILES = { "jewels.scores", "jewels-timed.scores" };

        private string currentFile;
        public string CurrentFile
        {
            get { return currentFile; }
        }

        /// <summary>
        /// The capacity is only a hint. Code that indexes records assumes Load has filled exactly
        /// NUMBER_OF_RECORDS entries.
        /// </summary>
        public readonly List<HighscoreRecord> records = new List<HighscoreRecord>(NUMBER_OF_RECORDS);

        public HighscoreManager()
        {
            // Any construction reads the first file. If that file is missing or corrupt, it is
            // rewritten with defaults.
            Load(HISCORE_FILES[0]);
        }

        /// <summary>
        /// Checks whether given score is high enough to be added to the high score list
        /// </summary>
        /// <param name="score">the score to test against the smallest available high score value</param>
        /// <returns>true if the given score is high enough to be a high score value</returns>
        public bool IsGoodEnough(long score)
        {
            // Index 15 is the lowest entry because the table is kept sorted best-first. A tie with
            // that score is not good enough.
            return (score > records[NUMBER_OF_RECORDS-1].Score);
        }

        /// <summary>
        /// Updates a single high score high score value.
        /// </summary>
        /// <param name="place">the place (0-15) to update</param>
        /// <param name="record">the value to store</param>
        public void UpdateRecord(int place, HighscoreRecord record)
        {
            // No re-sort happens here. The caller must keep the table ordered, or IsGoodEnough and
            // AddEntry will read the wrong entries.
            records[place] = record;
        }

        /// <summary>
        /// Adds a new record to the end of the highscore table and sorts the table.
        /// </summary>
        /// <param name="name">player's name</param>
        /// <param name="score">gameplay score value the player achieved</param>
        /// <param name="jewels">the number of jewels the player removed</param>
        /// <param name="level">the level the player was when the game ended</param>
        /// <param name="chain">the number of jewels in the biggest chain. i.e. when jewels fall down and get removed this value counts the number of jewels that all that fall down and combine and get removed.</param>
        /// <returns>The new highscore entry's index, or -1 if the new entry is not found.</returns>
        public int AddEntry(string name, long score, int jewels, int level, int chain)
        {
            // Make a new highscore record instance:
            HighscoreRecord newRecord = new HighscoreRecord(name, score, level, jewels, chain);

            // put the new record on the low end of the highscores and sort the values:
            records[NUMBER_OF_RECORDS - 1] = newRecord;
            // The new record overwrites the previous lowest entry before sorting. The table
            // therefore stays at 16 entries, and that old lowest score is dropped.
            records.Sort();

            // find the new item:
            for (int i = 0; i < NUMBER_OF_RECORDS; ++i)
            {
                // Equals is reference equality here, so this finds this exact instance even when
                // another entry has the same name and score.
                if (records[i].Equals(newRecord))
                    return i;
            }

            // A record just added by this method is always found after the sort.
            return -1;
        }

        /// <summary>
        /// Saves the high score table to the specified file. The file is in compressed format.
        /// </summary>
        /// <param name="file"></param>
        public void Save(string file)
        {
            // try to write highscores to scores file
            using (StreamWriter writer = new StreamWriter(new DeflateStream(new FileStream(file, FileMode.Create),
                                                                  System.IO.Compression.CompressionMode.Compress)))
            {

                // Each record takes five lines: name, score, level, jewels removed, longest chain.
                // Load reads them back in this same order.
                foreach (HighscoreRecord record in records)
                {
                    writer.WriteLine(record.Name);
                    writer.WriteLine(record.Score);
                    writer.WriteLine(record.LevelNumber);
                    writer.WriteLine(record.JewelsRemoved);
                    writer.WriteLine(record.LongestChain);
                }
                // The using block would also dispose the writer. The writer must be closed before
                // the DeflateStream can flush its final compressed block.
                writer.Close();
            }           
            // currentFile is only updated after a successful write. An exception leaves the
            // previous file name in place.
            currentFile = file;
        }

        /// <summary>
        /// Saves the high score table to previously specified file. If the previous file was loaded from
        /// somewhere else, the data is written to that file.
        /// </summary>
        public void Save()
        {
            Save(currentFile);
        }

        /// <summary>
        /// Loads the data from the specified file.
        /// </summary>
        /// <param name="file">the file to load high scores from. The file must be in compressed format.</param>
        /// <returns>false if the file could not be loaded, true otherwise. In the failure case default entries will be created.</returns>
        public bool Load(string file)
        {
            // A failed read can leave a partial list. The catch block clears it again before
            // filling in defaults.
            records.Clear();
            StreamReader reader = null;
            try
            {
                // Decompress the file and try to read the high score values:
                reader = new StreamReader(new DeflateStream(new FileStream(file, FileMode.Open),
                                                              System.IO.Compression.CompressionMode.Decompress));

                for (int i = 0; i < NUMBER_OF_RECORDS; ++i)
                {
                    // Read data from the file. If something goes wrong we have to create
                    // default data.
                    string name = reader.ReadLine();
                    // A missing line returns null, and Parse throws on null. A short or truncated
                    // file therefore falls through to the defaults.
                    long score  = Int64.Parse(reader.ReadLine());
                    int level   = Int32.Parse(reader.ReadLine());
                    int jewels  = Int32.Parse(reader.ReadLine());
                    int chain   = Int32.Parse(reader.ReadLine());
                    records.Add(new HighscoreRecord(name, score, level, jewels, chain));
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Cannot load the highscores from '"+file+"'!");
                // Could not read the file, create default records and save them to the file:
                Console.WriteLine("No problem, creating default highscores to '" + file + "'..");

                records.Clear();
                Random rand = new Random();
                for (int i = 0; i < NUMBER_OF_RECORDS; ++i)
                {
                    // Default scores are 10, 20 … 160. The level is 1 + i/4, giving 1 to 4, and
                    // jewels removed are 20 to 320. The chain is random in 1–5 because Next's
                    // upper bound is exclusive.
                    records.Add(new HighscoreRecord("JEWELS", (i + 1) * 10, 1 + (int)(i * 0.25f), (i + 1) * 20, rand.Next(1, 6)));
                }
                // Sorting puts 160 at index 0, which IsGoodEnough and AddEntry rely on.
                records.Sort();
                // The reader still holds the file open, so it is closed before Save writes over it.
                if (null != reader)
                    reader.Close();
                // Save sets currentFile, so Save() and Load() without arguments still work after
                // the fallback.
                Save(file);
                return false;
            }
            finally
            {
                if (null != reader)
                    reader.Close();
            }
            // Only reached on success. The failure path has already set currentFile through Save.
            currentFile = file;
            return true;
        }

        /// <summary>
        /// Loads the later used high score table file to renew the numbers. This is used when
        /// opening a new instance of a game so that the high scores would be up-to-date.
        /// </summary>
        public bool Load()
        {
            return Load(currentFile);
        }

        /// <summary>
        /// A simple debugging method to print the highscores to Console.
        /// </summary>
        public void PrintScores()
        {
            Console.WriteLine("Highscores:");
            for (int i=0; i < NUMBER_OF_RECORDS; ++i)
            {
                Console.WriteLine("["+(i+1)+"] "+records[i].ToString());
            }
        }
    }   // end class HighscoreManager
}
