using System;

namespace TELTATRO.CoreKit
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The name of the enum value as written in code (what <see cref="Registry.GetEnumValue{T}"/> reads back).
        /// </summary>
        public static string GetLiteral(this Enum value)
        {
            return value?.ToString();
        }
    }
}
