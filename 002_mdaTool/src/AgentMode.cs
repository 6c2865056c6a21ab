using System.Windows;

namespace mdaTool
{
    /// <summary>
    /// The agent-mode window; WindowCloseCommand minimises it off the taskbar instead of closing it.
    /// </summary>
    public class AgentMode : Window
    {
    }
}
