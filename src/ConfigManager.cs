using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Jewels
{
    /// <summary>
    /// Keeps the game settings as named values and stores them in a plain text file, one
    /// "key=value" line per setting.
    /// </summary>
    public class ConfigManager
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Reads the settings from the given file.
        /// </summary>
        /// <returns>false if the file could not be read; the settings are then left empty.</returns>
        public bool Load(string file)
        {
            values.Clear();
            if (!File.Exists(file))
                return false;

            foreach (string line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return true;
        }

        public void Save(string file)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                foreach (KeyValuePair<string, string> pair in values)
                    writer.WriteLine("{0}={1}", pair.Key, pair.Value);
            }
        }

        public void SetValue(string key, string value)
        {
            values[key] = value;
        }

        public void SetValue(string key, bool value)
        {
            values[key] = value.ToString();
        }

        public void SetValue(string key, double value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValue(string key, int value)
        {
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public bool GetBooleanValue(string key)
        {
            return bool.Parse(values[key]);
        }

        public int GetIntValue(string key)
        {
            return int.Parse(values[key], CultureInfo.InvariantCulture);
        }

        public double GetDoubleValue(string key)
        {
            return double.Parse(values[key], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits a value such as "800x550" into its width and height.
        /// </summary>
        public void ParseResolution(string key, out int width, out int height)
        {
            string[] parts = values[key].Split('x');
            width = int.Parse(parts[0], CultureInfo.InvariantCulture);
            height = int.Parse(parts[1], CultureInfo.InvariantCulture);
        }
    }
}
