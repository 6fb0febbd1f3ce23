using System;

namespace Jewels
{
    /// <summary>
    /// A simple class for handling a single highscore value, of player's name, score and other information
    /// about how the high score was achieved.
    /// </summary>
    public class HighscoreRecord : IComparable
    {
        /// <summary>
        /// Only the name can change after construction. Score and the other statistics are set
        /// once, in the constructor.
        /// </summary>
        private string name;
        private long score;
        private int levelNumber;
        private int jewelsRemoved;
        private int longestChain;

        /// <summary>
        /// Name of the high scoring player.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Game score the player achieved.
        /// </summary>
        public long Score
        {
            get { return score; }
        }

        /// <summary>
        /// The level number the player was at when finishing the game.
        /// </summary>
        public int LevelNumber
        {
            get { return levelNumber; }
        }

        /// <summary>
        /// How many jewels the player removed.
        /// </summary>
        public int JewelsRemoved
        {
            get { return jewelsRemoved; }
        }

        /// <summary>
        /// The number of jewels the player removed if he did a chain reaction, i.e. when
        /// several jewels fall down and make new ones removed.
        /// </summary>
        public int LongestChain
        {
            get { return longestChain; }
        }

        /// <summary>
        /// Parameter order is (name, score, level, jewels, chain). Callers that hold the values in
        /// another order must map them here.
        /// </summary>
        public HighscoreRecord(string name, long score, int level, int jewels, int chain)
        {
            this.name = name;
            this.score = score;
            this.levelNumber = level;
            this.jewelsRemoved = jewels;
            this.longestChain = chain;
        }

        /// <summary>
        /// Returns a string presentation of the highscore record.
        /// </summary>
        public override string ToString()
        {
            // Example output: "JEWELS: 160 points. Level 4, removed 320 jewels. Longest chain was
            // 3."
            return String.Format("{0}: {1} points. Level {2}, removed {3} jewels. Longest chain was {4}.", Name, Score, LevelNumber, JewelsRemoved, LongestChain);
        }

        /// <summary>
        /// Compares this highscore instance to another highscore instance. The scores are compared and
        /// the higher score is assumed to be bigger. If scores are equal, player's names are compared.
        /// </summary>
        /// <param name="obj">other highscore instance</param>
        /// <returns>positive number if obj is considered to be bigger than this instance.</returns>
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException if obj is not a HighscoreRecord. Higher scores
            // sort first, so List.Sort puts the best score at index 0.
            HighscoreRecord other = (HighscoreRecord)obj;

            // compare score values:
            if (this.Score > other.Score)
                return -1;
            else if (this.Score < other.Score)
                return 1;

            // compare names:
            return this.Name.CompareTo(other.Name);
        }

    }   // end class HighscoreRecord
}
