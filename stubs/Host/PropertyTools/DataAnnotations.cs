// Replacement for the PropertyTools library's annotations (PropertyTools.DataAnnotations), which no
// registry serves: plain property attributes that hold their arguments.
using System;

namespace PropertyTools.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class BrowsableAttribute : Attribute
    {
        public bool Browsable { get; }
        public BrowsableAttribute(bool browsable) { Browsable = browsable; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : Attribute
    {
        public string Category { get; }
        public CategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DescriptionAttribute : Attribute
    {
        public string Description { get; }
        public DescriptionAttribute(string description) { Description = description; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute : Attribute
    {
        public string DisplayName { get; }
        public DisplayNameAttribute(string displayName) { DisplayName = displayName; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
        public bool IsReadOnly { get; }
        public ReadOnlyAttribute(bool isReadOnly) { IsReadOnly = isReadOnly; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SortIndexAttribute : Attribute
    {
        public int SortIndex { get; }
        public SortIndexAttribute(int sortIndex) { SortIndex = sortIndex; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class VisibleByAttribute : Attribute
    {
        public string PropertyName { get; }
        public VisibleByAttribute(string propertyName) { PropertyName = propertyName; }
    }
}
