namespace RMLauncher.Langs
{
    public enum Languages
    {
        /// <summary>
        /// Settings.Language is an int defaulting to -1, which matches neither value.
        /// </summary>
        Chinese = 0,
        English = 1
    }
}
