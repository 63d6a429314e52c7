// Stand-in for the Candlelight plugin's PropertyBackingField attribute, written for this project: it keeps its state and draws/plays/simulates nothing.
using System;

namespace Candlelight
{
    /// <summary>Marks a serialized field as the backing field of a property (an editor aid); it keeps the names it is given.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyBackingFieldAttribute : Attribute
    {
        public string PropertyName { get; private set; }
        public Type OverrideAttributeType { get; private set; }
        public object[] OverrideAttributeArguments { get; private set; }

        public PropertyBackingFieldAttribute(string propertyName) : this(propertyName, null) { }

        /// <summary>The property, and the drawer attribute (e.g. RangeAttribute) with its arguments.</summary>
        public PropertyBackingFieldAttribute(string propertyName, Type overrideAttributeType, params object[] overrideAttributeArguments)
        {
            PropertyName = propertyName;
            OverrideAttributeType = overrideAttributeType;
            OverrideAttributeArguments = overrideAttributeArguments ?? new object[0];
        }
    }
}
