using System.Net;

namespace QuaneVex
{
    /// <summary>
    /// One projector to update: its address, its event slot (0..299) and its grid row, which
    /// SendFile sends back in wParam.
    /// </summary>
    public class ProjectorObject
    {
        public int Index;
        public int Rows;
        public IPAddress ipAddress;
    }
}
