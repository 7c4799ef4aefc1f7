using System.Collections.Generic;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// An object that puts data on the pasteboard; it is asked for the data of a declared
    /// format only when someone reads it.
    /// </summary>
    public interface IPasteboardOwner
    {
        object ProvideData(string format);

        void OnLostPasteboard(Pasteboard pb);
    }

    /// <summary>
    /// The application's clipboard for its own formats. An owner declares the formats it offers
    /// and may set their data at once or give it on demand; "text" also goes to the system clipboard.
    /// </summary>
    public class Pasteboard
    {
        public const string TextFormat = "text";

        private static readonly Pasteboard _shared = new Pasteboard();

        private readonly Dictionary<string, IPasteboardOwner> _declared = new Dictionary<string, IPasteboardOwner>();
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public static Pasteboard Shared
        {
            get { return _shared; }
        }

        /// <summary>
        /// Empties the pasteboard; its owners hear that they lost it.
        /// </summary>
        public void Clear()
        {
            HashSet<IPasteboardOwner> owners = new HashSet<IPasteboardOwner>(_declared.Values);
            _declared.Clear();
            _data.Clear();
            foreach (IPasteboardOwner owner in owners)
            {
                owner.OnLostPasteboard(this);
            }
        }

        /// <summary>
        /// Offers <paramref name="format"/> from <paramref name="owner"/>.
        /// </summary>
        public void Declare(IPasteboardOwner owner, string format)
        {
            _declared[format] = owner;
            _data.Remove(format);
        }

        /// <summary>
        /// Sets the data of <paramref name="format"/>; an empty format sets it for every declared format.
        /// </summary>
        public void SetData(string format, object data)
        {
            if (string.IsNullOrEmpty(format))
            {
                foreach (string declared in new List<string>(_declared.Keys))
                {
                    SetData(declared, data);
                }
                return;
            }
            _data[format] = data;
            if (format == TextFormat && data is string text && text.Length > 0)
            {
                System.Windows.Forms.Clipboard.SetText(text);
            }
        }

        public bool Contains(string format)
        {
            return _declared.ContainsKey(format) || _data.ContainsKey(format);
        }

        /// <summary>
        /// The data of <paramref name="format"/> (asked from its owner when it was not set); null when none.
        /// </summary>
        public object GetData(string format)
        {
            object data;
            if (_data.TryGetValue(format, out data))
            {
                return data;
            }
            IPasteboardOwner owner;
            if (_declared.TryGetValue(format, out owner))
            {
                data = owner.ProvideData(format);
                _data[format] = data;
                return data;
            }
            if (format == TextFormat && System.Windows.Forms.Clipboard.ContainsText())
            {
                return System.Windows.Forms.Clipboard.GetText();
            }
            return null;
        }
    }
}
