namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Replaces a string that starts with '@' by its localized text.
    /// </summary>
    public interface IStringProvider
    {
        void LocalizeString(ref string str);
    }
}
