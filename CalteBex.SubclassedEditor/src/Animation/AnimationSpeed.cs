/*
 * Five speed levels, ordered from fastest to slowest, each carrying a Description attribute with
 * its display text.
 */
namespace CalteBex.SubclassedEditor.Animation
{
    using System.ComponentModel;

    public enum AnimationSpeed { 
        [Description("Very Fast")]
        VeryFast,
        [Description("Fast")]
        Fast,
        [Description("Medium")]
        Medium,
        [Description("Slow")]
        Slow,
        [Description("Very Slow")]
        VerySlow,
        /// <summary>
        /// Alias that shares Medium's underlying value.
        /// </summary>
        Gadget_DefaultSpeed = Medium
    }
}
