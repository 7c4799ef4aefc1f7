using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// User settings: named values (bool, int, double, string, enum, string list) in nested keys, kept in an
    /// XML file. A key name may be a path ("Group/Name"); a sub-registry (<see cref="Registry(Registry, string)"/>)
    /// is a view onto a key of its parent's file. Names are case-insensitive.
    /// Changes are written to the file by <see cref="Save"/>, by <see cref="Dispose"/> and, for the shared
    /// registries, when the process exits.
    /// </summary>
    public class Registry : IDisposable
    {
        private const string RootElement = "Registry";
        private const string KeyElement = "Key";
        private const string ValueElement = "Value";
        private const string ListElement = "List";
        private const string ItemElement = "Item";
        private const string NameAttribute = "Name";

        private sealed class Node
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, List<string>> Lists = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, Node> Keys = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
        }

        // one settings file, shared by a root registry and its sub-registries
        private sealed class Store
        {
            public readonly string FilePath;
            public readonly Node Root = new Node();
            public readonly object Lock = new object();
            public bool IsDirty;

            public Store(string filePath)
            {
                FilePath = filePath;
            }
        }

        private static readonly object SharedLock = new object();
        private static Registry _shared;
        private static Registry _sharedTorbeTra;

        private readonly Store _store;
        private readonly string[] _keyPath;

        #region Constructors

        /// <summary>
        /// A root registry kept in <paramref name="filePath"/>; the file is read now if it exists.
        /// </summary>
        public Registry(string filePath)
        {
            _store = new Store(filePath);
            _keyPath = new string[0];
            Load();
        }

        /// <summary>
        /// The key <paramref name="name"/> (a path such as "Window/Layout" is allowed) of <paramref name="parent"/>.
        /// </summary>
        public Registry(Registry parent, string name)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            _store = parent._store;
            _keyPath = parent._keyPath.Concat(SplitPath(name)).ToArray();
        }

        #endregion

        #region Shared registries

        /// <summary>
        /// The application's settings: TELTATRO/Settings.xml in the user's application data folder.
        /// </summary>
        public static Registry Shared
        {
            get
            {
                lock (SharedLock)
                {
                    return _shared ??= CreateShared("Settings.xml");
                }
            }
        }

        /// <summary>
        /// The settings of the text analysis tools: TELTATRO/TorbeTra.xml in the user's application data folder.
        /// </summary>
        public static Registry SharedTorbeTra
        {
            get
            {
                lock (SharedLock)
                {
                    return _sharedTorbeTra ??= CreateShared("TorbeTra.xml");
                }
            }
        }

        private static Registry CreateShared(string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELTATRO");
            Registry registry = new Registry(Path.Combine(folder, fileName));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => registry.Save();
            return registry;
        }

        #endregion

        #region Get

        public bool GetBool(string name, bool defaultValue)
        {
            string text = GetRaw(name);
            return text != null && bool.TryParse(text, out bool value) ? value : defaultValue;
        }

        public int GetInt(string name, int defaultValue)
        {
            string text = GetRaw(name);
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        public double GetDouble(string name, double defaultValue)
        {
            string text = GetRaw(name);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public string GetString(string name, string defaultValue)
        {
            return GetRaw(name) ?? defaultValue;
        }

        /// <summary>
        /// The stored value (a name or number of the enum type of <paramref name="defaultValue"/>);
        /// <paramref name="defaultValue"/> if there is none or it is not a value of that type.
        /// </summary>
        public Enum GetEnum(string name, Enum defaultValue)
        {
            string text = GetRaw(name);
            if (text == null || defaultValue == null)
            {
                return defaultValue;
            }
            return Enum.TryParse(defaultValue.GetType(), text, true, out object value) ? (Enum)value : defaultValue;
        }

        public T GetEnumValue<T>(string name, T defaultValue) where T : struct, Enum
        {
            string text = GetRaw(name);
            return text != null && Enum.TryParse(text, true, out T value) ? value : defaultValue;
        }

        /// <summary>
        /// The stored list; an empty list if there is none.
        /// </summary>
        public StringList GetStringList(string name)
        {
            StringList list = new StringList();
            lock (_store.Lock)
            {
                string valueName;
                Node node = FindNode(name, false, out valueName);
                if (node != null && node.Lists.TryGetValue(valueName, out List<string> items))
                {
                    list.AddRange(items);
                }
            }
            return list;
        }

        #endregion

        #region Set

        public void Set(string name, bool value)
        {
            SetRaw(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(string name, int value)
        {
            SetRaw(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(string name, double value)
        {
            SetRaw(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores <paramref name="value"/>; null removes the value.
        /// </summary>
        public void Set(string name, string value)
        {
            SetRaw(name, value);
        }

        /// <summary>
        /// Stores the list; null removes it.
        /// </summary>
        public void SetList(string name, IEnumerable<string> values)
        {
            lock (_store.Lock)
            {
                string valueName;
                Node node = FindNode(name, values != null, out valueName);
                if (node == null)
                {
                    return;
                }
                if (values == null)
                {
                    _store.IsDirty |= node.Lists.Remove(valueName);
                }
                else
                {
                    node.Lists[valueName] = values.Select(x => x ?? string.Empty).ToList();
                    _store.IsDirty = true;
                }
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Writes the settings file if anything has changed since it was read or last written.
        /// </summary>
        public void Save()
        {
            lock (_store.Lock)
            {
                if (!_store.IsDirty || string.IsNullOrEmpty(_store.FilePath))
                {
                    return;
                }
                string folder = Path.GetDirectoryName(Path.GetFullPath(_store.FilePath));
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                XDocument document = new XDocument(WriteNode(new XElement(RootElement), _store.Root));
                document.Save(_store.FilePath);
                _store.IsDirty = false;
            }
        }

        public void Dispose()
        {
            Save();
        }

        #endregion

        #region Implementation

        private string GetRaw(string name)
        {
            lock (_store.Lock)
            {
                string valueName;
                Node node = FindNode(name, false, out valueName);
                if (node != null && node.Values.TryGetValue(valueName, out string value))
                {
                    return value;
                }
                return null;
            }
        }

        private void SetRaw(string name, string value)
        {
            lock (_store.Lock)
            {
                string valueName;
                Node node = FindNode(name, value != null, out valueName);
                if (node == null)
                {
                    return;
                }
                if (value == null)
                {
                    _store.IsDirty |= node.Values.Remove(valueName);
                }
                else if (!node.Values.TryGetValue(valueName, out string old) || old != value)
                {
                    node.Values[valueName] = value;
                    _store.IsDirty = true;
                }
            }
        }

        // the node that holds the value "name" (relative to this registry's key), and the value's own name
        private Node FindNode(string name, bool create, out string valueName)
        {
            string[] parts = SplitPath(name);
            valueName = parts.Length > 0 ? parts[parts.Length - 1] : string.Empty;

            Node node = _store.Root;
            foreach (string key in _keyPath.Concat(parts.Take(parts.Length - 1)))
            {
                if (!node.Keys.TryGetValue(key, out Node child))
                {
                    if (!create)
                    {
                        return null;
                    }
                    child = new Node();
                    node.Keys[key] = child;
                }
                node = child;
            }
            return node;
        }

        private static string[] SplitPath(string name)
        {
            return (name ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private void Load()
        {
            if (string.IsNullOrEmpty(_store.FilePath) || !File.Exists(_store.FilePath))
            {
                return;
            }
            try
            {
                XDocument document = XDocument.Load(_store.FilePath);
                if (document.Root != null)
                {
                    ReadNode(document.Root, _store.Root);
                }
            }
            catch (XmlException)
            {
                // an unreadable file: start with empty settings; the next save replaces it
            }
        }

        private static void ReadNode(XElement element, Node node)
        {
            foreach (XElement child in element.Elements())
            {
                string name = (string)child.Attribute(NameAttribute);
                if (name == null)
                {
                    continue;
                }
                switch (child.Name.LocalName)
                {
                    case ValueElement:
                        node.Values[name] = child.Value;
                        break;
                    case ListElement:
                        node.Lists[name] = child.Elements(ItemElement).Select(x => x.Value).ToList();
                        break;
                    case KeyElement:
                        if (!node.Keys.TryGetValue(name, out Node key))
                        {
                            key = new Node();
                            node.Keys[name] = key;
                        }
                        ReadNode(child, key);
                        break;
                }
            }
        }

        private static XElement WriteNode(XElement element, Node node)
        {
            foreach (KeyValuePair<string, string> value in node.Values)
            {
                element.Add(new XElement(ValueElement, new XAttribute(NameAttribute, value.Key), value.Value));
            }
            foreach (KeyValuePair<string, List<string>> list in node.Lists)
            {
                element.Add(new XElement(ListElement, new XAttribute(NameAttribute, list.Key), list.Value.Select(x => new XElement(ItemElement, x))));
            }
            foreach (KeyValuePair<string, Node> key in node.Keys)
            {
                element.Add(WriteNode(new XElement(KeyElement, new XAttribute(NameAttribute, key.Key)), key.Value));
            }
            return element;
        }

        #endregion
    }
}
