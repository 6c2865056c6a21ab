using System.Collections.Generic;
using System.Configuration;

namespace mdaTool.pop
{
    /// <summary>
    /// Stored as XML in application settings, with IsZallaRo and other entries in separate lists.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class SavedFuncs
    {
        public List<SavedFunc> ZallaRoFuncs { get; set; }
        public List<SavedFunc> NonZallaRoFuncs { get; set; }
    }
}
