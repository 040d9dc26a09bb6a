/*
 * A plain serializable record of nine integers and ten strings that carries a command and its
 * arguments between programs.
 */
using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// General command parameters exchanged as XML between the programs.
    /// </summary>
    [Serializable]
    public partial class GeneralParams
    {
        public int com;
        public int var1;
        public int var2;
        public int var3;
        public int var4;
        public int var5;
        public int var6;
        public int var7;
        public int var8;
        /// <summary>
        /// The strings start as "", so no command is null unless it is set to null.
        /// </summary>
        public string command1 = "";
        public string command2 = "";
        public string command3 = "";
        public string command4 = "";
        public string command5 = "";
        public string command6 = "";
        public string command7 = "";
        public string command8 = "";
        public string command9 = "";
        public string command10 = "";
    }
}
