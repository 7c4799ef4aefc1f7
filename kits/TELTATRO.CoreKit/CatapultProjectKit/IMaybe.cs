namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// A <see cref="Maybe{T}"/> of any type.
    /// </summary>
    public interface IMaybe
    {
        /// <summary>False when the value is undefined (the items it stands for have different values).</summary>
        bool IsDefined { get; }
    }
}
