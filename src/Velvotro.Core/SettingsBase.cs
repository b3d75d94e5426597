/*
 * Keeps settings objects as JSON files in the settings folder, one file per concrete type, named
 * after the type (a subclass named AppSettings goes to AppSettings.json). Load reads and
 * deserializes that file. When the file is missing, deserializes to null or cannot be read, Load
 * instead returns a fresh object filled by SetDefaults and saves it. Save serializes on the
 * caller's thread but writes on a thread-pool thread, so Save returns before the file is written.
 * Errors are logged under the "Settings" category rather than thrown.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Lunacy.Logging;

namespace Velvotro.Core
{
    [Serializable]
    public abstract class SettingsBase
    {
        /// <summary>
        /// Subclasses fill in their default values here; GetDefaultSettings and the Load fallback
        /// call it right after the parameterless constructor.
        /// </summary>
        public abstract void SetDefaults();
        public void Save()
        {
            try
            {
                OnSave();
            }
            catch (Exception ex)
            {
                Logger.Log(ex, category: "Settings", level: LogLevel.Error);
            }
        }

        private void OnSave()
        {
            var filePath = GetFilePath(GetType());

            // The object is serialized now, so changes made to it after Save returns are not part
            // of the queued write.
            var settings = JsonConvert.SerializeObject(this);

            WriteToFileAsync(filePath, settings);
        }

        private static readonly object _WriteLocker = new object();
        private static void WriteToFileAsync(string filePath, string jsonStr)
        {
            // The write happens later and its failures are only logged, so a caller cannot tell
            // from Save whether the file was written.
            ThreadPool.QueueUserWorkItem(s => WriteToFile(filePath, jsonStr));
        }

        private static void WriteToFile(string filePath, string jsonStr)
        {
            // One static lock covers every settings type, so writes to different files also run
            // one at a time.
            lock (_WriteLocker)
            {
                try
                {
                    // Passing false overwrites the whole file instead of appending.
                    using (var streamWriter = new StreamWriter(filePath, false))
                    {
                        streamWriter.Write(jsonStr);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, category: "Settings", level: LogLevel.Error);
                }
            }
        }

        public static T Load<T>() where T : SettingsBase, new()
        {
            try
            {
                return OnLoad<T>();
            }
            catch (Exception ex)
            {
                Logger.Log(ex, category: "Settings", level: LogLevel.Error);

                // Reached only when OnLoad throws outside its own try, for example while building
                // the file path; this default object is not saved.
                var result = new T();
                result.SetDefaults();

                return result;
            }
        }

        private static T OnLoad<T>() where T : SettingsBase, new()
        {
            var filePath = GetFilePath<T>();

            // A missing file gives defaults that are also written back through Save.
            if (!File.Exists(filePath))
                return CreateDefaultSettings<T>();

            try
            {
                using (var streamReader = new StreamReader(filePath))
                {
                    var settings = JsonConvert.DeserializeObject<T>(streamReader.ReadToEnd());

                    // Content that deserializes to null, such as an empty file, is treated like a
                    // missing file.
                    return settings ?? CreateDefaultSettings<T>();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, category: "Settings", level: LogLevel.Error);

                return CreateDefaultSettings<T>();
            }
        }

        private static T CreateDefaultSettings<T>() where T : SettingsBase, new()
        {
            var settings = GetDefaultSettings<T>();
            // Save only queues the write, so the defaults may not be on disk yet when Load
            // returns.
            settings.Save();

            return settings;
        }

        public static T GetDefaultSettings<T>() where T : SettingsBase, new()
        {
            var settings = new T();
            settings.SetDefaults();

            return settings;
        }

        public static string GetFilePath<T>() where T : SettingsBase
        {
            return GetFilePath(typeof(T));
        }

        public static string GetFilePath(Type settingsType)
        {
            return Path.Combine(Icons8Core.FileSystem.GetSettingsDirectory().FullName, $"{settingsType.Name}.json");
        }
    }
}
