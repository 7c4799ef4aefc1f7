namespace TELTATRO.CoreKit
{
    /// <summary>
    /// What a <see cref="ViewModelChangesTracker"/> knows about one changed property of one item.
    /// </summary>
    public class TrackedPropertyChange
    {
        public TrackedPropertyChange(object item, string propertyName, object oldValue, object newValue)
        {
            Item = item;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object Item { get; }

        public string PropertyName { get; }

        /// <summary>
        /// The value before the first recorded change.
        /// </summary>
        public object OldValue { get; }

        /// <summary>
        /// The value after the last recorded change.
        /// </summary>
        public object NewValue { get; internal set; }
    }
}
