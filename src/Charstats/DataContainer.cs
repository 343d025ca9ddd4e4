/*
 * Keeps one shared store of values keyed by integer, with separate dictionaries for strings,
 * longs, bools, doubles and ints, so one key can hold a value of each type independently. Create
 * builds the single instance that Instance returns, and Destroy clears every dictionary and drops
 * it, so Instance is null before Create and after Destroy. Getters return null for an absent key
 * instead of throwing, and setters insert or overwrite.
 */
using System;
using System.Collections.Generic;

using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.FileService;
using System.Windows.Forms;

namespace Charstats
{
    class DataContainer
    {
        /// <summary>
        /// Set only by Create and Destroy; calling Create again replaces it and discards all stored
        /// values.
        /// </summary>
        private static DataContainer theDataContainer;
        private Dictionary<Int32, String> m_StringValues = new Dictionary<Int32, String>();
        private Dictionary<Int32, long> m_LongValues = new Dictionary<Int32, long>();
        private Dictionary<Int32, bool> m_BoolValues = new Dictionary<Int32, bool>();
        private Dictionary<Int32, double> m_DoubleValues = new Dictionary<Int32, double>();
        private Dictionary<Int32, Int32> m_IntValues = new Dictionary<Int32, Int32>();

        public static DataContainer Instance
        {
            get
            {
                return theDataContainer;
            }
        }
        /// <summary>
        /// Private so the only instance comes from Create.
        /// </summary>
        private DataContainer()
        {
        }

        /// <summary>
        /// Private and reached only through Destroy, which empties the dictionaries before
        /// releasing the reference.
        /// </summary>
        private void Dispose()
        {
            m_StringValues.Clear();
            m_LongValues.Clear();
            m_BoolValues.Clear();
            m_DoubleValues.Clear();
            m_IntValues.Clear();
        }

        public String GetStringValue(Int32 key)
        {
            // A missing key yields null, which callers cannot tell apart from a stored null
            // string.
            if (m_StringValues.ContainsKey(key)) return m_StringValues[key];
            else return null;
        }
        public void SetStringValue(Int32 key, String value)
        {
            if (m_StringValues.ContainsKey(key)) m_StringValues[key] = value;
            else m_StringValues.Add(key, value);
        }

        /// <summary>
        /// The result is nullable, so GetLongValue(5) before any SetLongValue(5, ...) returns null
        /// rather than 0.
        /// </summary>
        public long? GetLongValue(Int32 key)
        {
            if (m_LongValues.ContainsKey(key)) return m_LongValues[key];
            else return null;
        }
        public void SetLongValue(Int32 key, long value)
        {
            if (m_LongValues.ContainsKey(key)) m_LongValues[key] = value;
            else m_LongValues.Add(key, value);
        }

        public bool? GetBoolValue(Int32 key)
        {
            if (m_BoolValues.ContainsKey(key)) return m_BoolValues[key];
            else return null;
        }
        public void SetBoolValue(Int32 key, bool value)
        {
            if (m_BoolValues.ContainsKey(key)) m_BoolValues[key] = value;
            else m_BoolValues.Add(key, value);
        }

        public double? GetDoubleValue(Int32 key)
        {
            if (m_DoubleValues.ContainsKey(key)) return m_DoubleValues[key];
            else return null;
        }
        public void SetDoubleValue(Int32 key, double value)
        {
            if (m_DoubleValues.ContainsKey(key)) m_DoubleValues[key] = value;
            else m_DoubleValues.Add(key, value);
        }

        public Int32? GetIntValue(Int32 key)
        {
            if (m_IntValues.ContainsKey(key)) return m_IntValues[key];
            else return null;

        }
        public void SetIntValue(Int32 key, Int32 value)
        {
            // Same insert-or-overwrite as the other setters, with the test inverted.
            if (!m_IntValues.ContainsKey(key)) m_IntValues.Add(key, value);
            else m_IntValues[key] = value;
        }

        // -------------------------------------------
        //               STATIC METHODS
        // -------------------------------------------
        public static bool Create()
        {
            theDataContainer = new DataContainer();

            return true;
        }
        public static bool Destroy()
        {
            // Requires a prior Create, since theDataContainer is null here otherwise.
            theDataContainer.Dispose();
            theDataContainer = null;

            return true;
        }
    }
}
