using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SON
{
    /// <summary>
    /// Keys and their values, a key a line in the file, the key then its values, separated by the
    /// separator.
    /// </summary>
    public class Setting
    {
        private readonly char m_Separator;
        private readonly Dictionary<string, List<string>> m_Values = new Dictionary<string, List<string>>();

        public Setting(char separator)
        {
            m_Separator = separator;
        }

        /// <summary>
        /// Adds the file's keys; a file that can't be read is reported to SON.Debug and leaves the
        /// contents as they were.
        /// </summary>
        public bool Read(string file)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file, Encoding.UTF8);
            }
            catch (Exception exception)
            {
                Debug.Log("Could not read " + file + ": " + exception.Message);
                return false;
            }
            foreach (string line in lines.Where(l => l.Length > 0))
            {
                string[] parts = line.Split(m_Separator);
                m_Values[parts[0]] = parts.Skip(1).ToList();
            }
            return true;
        }

        public void Write(string file)
        {
            File.WriteAllLines(file, m_Values.Select(pair =>
                pair.Key + m_Separator + string.Join(m_Separator.ToString(), pair.Value)), new UTF8Encoding(false));
        }

        public void AddValue(string key, string value)
        {
            m_Values[key] = new List<string> { value };
        }

        /// <summary>
        /// The key's first value, or null when the key is missing.
        /// </summary>
        public string GetValue(string key)
        {
            return GetCollection(key).FirstOrDefault();
        }

        /// <summary>
        /// All of the key's values, empty when the key is missing.
        /// </summary>
        public IList<string> GetCollection(string key)
        {
            List<string> values;
            return m_Values.TryGetValue(key, out values) ? values : new List<string>();
        }
    }
}
