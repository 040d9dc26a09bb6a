namespace QuaviZo.sources
{
    /// <summary>QuaviZo's reading and writing of the command parameters (XML files and strings).</summary>
    public partial class GeneralParams
    {
        /// <summary>Reads a parameters file; null when it cannot be read.</summary>
        public GeneralParams load(string filename) { return xmlSerial.load<GeneralParams>(filename); }

        public GeneralParams loadFromString(string xml) { return xmlSerial.loadFromString<GeneralParams>(xml); }

        public void write(string filename) { xmlSerial.save(this, filename); }
    }
}
