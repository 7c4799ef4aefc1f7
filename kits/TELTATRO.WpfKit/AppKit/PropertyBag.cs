using System.Collections.Generic;
using System.Linq;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// An object whose properties a properties dialog shows and sets, by path.
    /// </summary>
    public interface IPropertyHolder
    {
        object TryGetProperty(PropertyPath path, object defValue);

        void SetProperty(PropertyPath path, object value);
    }

    /// <summary>
    /// Property values by path; Tag tells the editor how to apply them.
    /// </summary>
    public class PropertyBag : Dictionary<PropertyPath, object>
    {
        public object Tag { get; set; }

        public virtual object TryGetValue(PropertyPath path, object defValue)
        {
            return TryGetValue(path, out object value) ? value : defValue;
        }
    }

    /// <summary>
    /// A property bag that reads the values it does not hold from its holder, when they are asked for.
    /// </summary>
    public class LazyPropertyBag : PropertyBag
    {
        public LazyPropertyBag(IPropertyHolder holder)
        {
            Holder = holder;
        }

        public IPropertyHolder Holder { get; }

        public override object TryGetValue(PropertyPath path, object defValue)
        {
            return ContainsKey(path) ? this[path] : Holder.TryGetProperty(path, defValue);
        }
    }

    /// <summary>
    /// Sets the values of a bag on a holder; undone by setting back the values it had.
    /// </summary>
    public class PropertyChange : Change
    {
        private readonly IPropertyHolder _holder;
        private readonly List<KeyValuePair<PropertyPath, object>> _values;
        private List<KeyValuePair<PropertyPath, object>> _oldValues;

        public PropertyChange(IPropertyHolder holder, PropertyBag bag)
        {
            _holder = holder;
            _values = bag.ToList();
        }

        public override void Do()
        {
            _oldValues = _oldValues ?? _values.Select(v => new KeyValuePair<PropertyPath, object>(v.Key, _holder.TryGetProperty(v.Key, null))).ToList();
            foreach (var value in _values)
            {
                _holder.SetProperty(value.Key, value.Value);
            }
        }

        public override void Undo()
        {
            for (int i = _oldValues.Count - 1; i >= 0; i--)
            {
                _holder.SetProperty(_oldValues[i].Key, _oldValues[i].Value);
            }
        }
    }
}
