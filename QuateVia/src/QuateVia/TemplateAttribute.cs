using System;

namespace QuateVia
{
    /// <summary>
    /// Marks a module or adaptation parameter (a member of a ModuleParams or AdaptationParams
    /// enum) with the type of its value, so level files and editors know how to read it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TemplateAttribute : Attribute
    {
        public Type type;

        public TemplateAttribute(Type type)
        {
            this.type = type;
        }
    }
}
