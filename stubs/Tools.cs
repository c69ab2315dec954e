// Small working replacements for the maker's libraries: the Messager that carries messages
// between the AP editor and the module, the localization manager that reads the AP texts, and
// the file name comparer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dravevio.Tools.Common.Messaging
{
    public class Messager
    {
        private readonly Dictionary<Type, List<Delegate>> subscribers = new Dictionary<Type, List<Delegate>>();

        public static Messager Instance { get; } = new Messager();

        public void Subscribe<T>(Action<T> action)
        {
            if (!subscribers.TryGetValue(typeof(T), out var actions))
            {
                subscribers[typeof(T)] = actions = new List<Delegate>();
            }
            actions.Add(action);
        }

        public void Publish<T>(T message)
        {
            if (subscribers.TryGetValue(typeof(T), out var actions))
            {
                foreach (Action<T> action in actions.ToList())
                {
                    action(message);
                }
            }
        }
    }
}

namespace Dravevio.Tools.Common.Localization
{
    /// <summary>
    /// Texts come from "[owner's assembly].[language].txt" in the source directory, one "key=text" a line.
    /// </summary>
    public class LocalizationManager
    {
        private static string sourceDirectory = string.Empty;

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public static string Language { get; private set; } = "en";

        public static void UpdateLanguageSourceDirectory(string directory)
        {
            sourceDirectory = directory;
        }

        public static void UpdateLanguage(string language)
        {
            Language = language;
        }

        /// <summary>
        /// The text of key for owner in the current language; the key itself when there is none.
        /// </summary>
        public string this[object owner, string key]
        {
            get
            {
                string file = Path.Combine(sourceDirectory, owner.GetType().Assembly.GetName().Name + "." + Language + ".txt");
                string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key + "=")) : null;
                return line?.Substring(key.Length + 1) ?? key;
            }
        }
    }
}

namespace FileNameComparers
{
    /// <summary>
    /// Paths are equal when their file names match, ignoring case and folders.
    /// </summary>
    public class FileNameComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(Path.GetFileName(x), Path.GetFileName(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string path)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Path.GetFileName(path));
        }
    }
}
