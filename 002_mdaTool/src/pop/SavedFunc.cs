namespace mdaTool.pop
{
    public class SavedFunc
    {
        public string Name { get; set; }
        public string Command { get; set; }
        /// <summary>
        /// Used only when IsZallaRo is false. Reset sets it to 4352.
        /// </summary>
        public int Port { get; set; }
        public int FuncNum { get; set; }
        public bool IsZallaRo { get; set; }
    }
}
