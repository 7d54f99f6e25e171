// Stand-in for BepInEx's AcceptableValueBase and AcceptableValueRange<T>: a setting's allowed
// values, which clamp what is assigned and are written into the file as a comment.
using System;

namespace BepInEx.Configuration
{
    public abstract partial class AcceptableValueBase
    {
        /// <summary>Returns the nearest allowed value.</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line written into the file above the setting.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>An inclusive range from MinValue to MaxValue.</summary>
    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + TomlTypeConverter.ConvertToString(MinValue, typeof(T))
            + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
    }
}
