namespace mdaTool.pop
{
    /// <summary>
    /// One entry of the language list: the name shown to the user and the culture name that
    /// CultureHelper.SetCulture takes.
    /// </summary>
    public class Languages
    {
        public string DisplayName { get; set; }
        public string LangCultureName { get; set; }
    }
}
