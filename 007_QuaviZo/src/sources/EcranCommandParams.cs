namespace QuaviZo.sources
{
    /// <summary>
    /// The command handed to QuaviZoCommand.exe in prive\temp\ecranCommand*.xml (write), and its
    /// answer read back from the same file (load, null when there is none).
    /// </summary>
    public class EcranCommandParams
    {
        public int typeCommande = 0;
        public string command = "";
        public string nomGrille = "";
        public string nomDiffuseur = "";
        public string scheduleLevel = "";
        public int hwnd = 0;
        public int duration = 0;
        public int ID = 0;

        public void write(string filename)
        {
            xmlSerial.save(this, filename);
        }

        public EcranCommandParams load(string filename)
        {
            return xmlSerial.load<EcranCommandParams>(filename);
        }
    }
}
