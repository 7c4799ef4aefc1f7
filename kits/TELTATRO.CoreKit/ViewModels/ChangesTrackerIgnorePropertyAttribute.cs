using System;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Marks a view-model property whose changes the <see cref="ViewModelChangesTracker"/> does not record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ChangesTrackerIgnorePropertyAttribute : Attribute
    {
    }
}
