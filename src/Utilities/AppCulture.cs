using System.Globalization;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// The culture that numbers shown to the user are formatted with.
    /// </summary>
    public static class AppCulture
    {
        public static CultureInfo Current { get; set; }
    }
}
