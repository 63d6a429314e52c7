using System;

namespace QuateVia
{
    /// <summary>
    /// Marks an enum field whose value is a set of flags ([BitMask]); the inspector edits it as a
    /// mask. At run time it only tags the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BitMaskAttribute : Attribute
    {
    }
}
