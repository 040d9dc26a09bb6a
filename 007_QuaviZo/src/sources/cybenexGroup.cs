using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>One invoiced article (code and unit price) with its invoice lines (subg).</summary>
    public class cybenexGroup
    {
        public string code = "";
        public string libelle = "";
        public double prix = 0;
        public int count = 0;
        public double royalties = 0;
        public List<cybenexSubGroup> subg = new List<cybenexSubGroup>();
    }
}
