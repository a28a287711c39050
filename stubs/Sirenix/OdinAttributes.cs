// Stand-in for Sirenix.OdinInspector's attributes (Odin Inspector): inspector markers only.
using System;

namespace Sirenix.OdinInspector
{
    public enum InfoMessageType
    {
        None,
        Info,
        Warning,
        Error
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class DisableInPlayModeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class ListDrawerSettingsAttribute : Attribute
    {
        public bool ShowIndexLabels { get; set; }
        public string ListElementLabelName { get; set; }
        public int NumberOfItemsPerPage { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class MinMaxSliderAttribute : Attribute
    {
        /// <summary>
        /// Odin's MinMaxSlider also takes a flag for showing the number fields beside the slider.
        /// That flag is absent here.
        /// </summary>
        public MinMaxSliderAttribute(float minValue, float maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public float MinValue { get; }
        public float MaxValue { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class SearchableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        /// <summary>
        /// Odin's ShowIf also takes an animate flag and a value to compare the condition with.
        /// Neither exists here.
        /// </summary>
        public ShowIfAttribute(string condition)
        {
            Condition = condition;
        }

        public string Condition { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null, bool bold = true, bool horizontalLine = true)
        {
            Title = title;
            Subtitle = subtitle;
            Bold = bold;
            HorizontalLine = horizontalLine;
        }

        public string Title { get; }
        public string Subtitle { get; }
        public bool Bold { get; }
        public bool HorizontalLine { get; }
        public float order { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public sealed class ValidateInputAttribute : Attribute
    {
        /// <summary>
        /// Odin's ValidateInput also takes an InfoMessageType for the message's severity. This
        /// constructor has no such parameter, so InfoMessageType goes unused.
        /// </summary>
        public ValidateInputAttribute(string condition, string defaultMessage = null)
        {
            Condition = condition;
            DefaultMessage = defaultMessage;
        }

        public string Condition { get; }
        public string DefaultMessage { get; }
    }
}

namespace Sirenix.Utilities
{
    // Only imported, never used: keeps the namespace present.
    public static class OdinUtilitiesPlaceholder
    {
    }
}
