/*
 * Keeps settings in memory as one JSON object that is loaded once when the store is built, and
 * serves every read and write from it under a single lock. Get turns a stored token into the type
 * the caller asks for, and falls back to the caller's default when the key is missing, null or not
 * convertible. Set updates the in-memory object first and then writes the whole object back to
 * disk.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace LANROLIA.MobileClient.ConfigurationManager
{
    /// <summary>
    /// Key/value settings kept in one JSON file. Every change is written through at once (to a
    /// temporary file that then replaces the old one), so a crash never leaves half a file.
    /// </summary>
    internal class SettingsStore
    {
        private readonly string m_path;
        /// <summary>
        /// Guards both the in-memory object and the file write, so two Set calls never interleave
        /// their temporary files.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly JObject m_values;

        private static ILogger ClassLog { get; } = Log.ForContext<SettingsStore>();

        public SettingsStore(string path)
        {
            m_path = path;
            m_values = Read(path);
        }

        private static JObject Read(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    return JObject.Parse(File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Settings file {Path} could not be read -> starting with defaults", path);
            }
            // A missing, unreadable or malformed file (JObject.Parse also rejects a top-level
            // array) all end here, so every Get returns its default until the first Set.
            return new JObject();
        }

        public bool Contains(string key)
        {
            lock (m_lock)
            {
                return m_values.ContainsKey(key);
            }
        }

        public T Get<T>(string key, T defaultValue)
        {
            lock (m_lock)
            {
                var token = m_values[key];
                // An absent key gives a null token; a key stored as JSON null is treated the same
                // way.
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                try
                {
                    // Conversion failures, such as the text "abc" stored under a key read as int,
                    // are caught below and give the default.
                    return token.ToObject<T>();
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Setting {Key} has an unreadable value -> default used", key);
                    return defaultValue;
                }
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (m_lock)
            {
                // Memory is updated before the write, so a failed write still leaves the new value
                // readable until the store is built again.
                m_values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_path));
                    var tempPath = m_path + ".tmp";
                    File.WriteAllText(tempPath, m_values.ToString(Formatting.Indented));
                    if (File.Exists(m_path))
                    {
                        // No backup file is kept. Move is used when no file exists yet because
                        // Replace needs an existing destination.
                        File.Replace(tempPath, m_path, null);
                    }
                    else
                    {
                        File.Move(tempPath, m_path);
                    }
                }
                catch (Exception e)
                {
                    ClassLog.Error(e, "Settings file {Path} could not be written", m_path);
                }
            }
        }
    }
}
