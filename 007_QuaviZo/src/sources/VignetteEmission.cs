using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace QuaviZo.sources
{
    /// <summary>One slide thumbnail of a presentation media: its page number.</summary>
    public class VignetteEmission
    {
        public int _numeroPage = 0;
    }

    public class VignetteEmissionListe
    {
        public List<VignetteEmission> _m_VignetteEmission = new List<VignetteEmission>();
    }

    /// <summary>One widget thumbnail in the widget choice list: the media id, title, picture, height, page.</summary>
    public class VignetteEmission1
    {
        public int id { get; set; }
        public string title { get; set; } = "";
        public BitmapImage image { get; set; }
        public double height { get; set; }
        public int numeroPage { get; set; }
    }

    public class VignetteEmissionListe1
    {
        public List<VignetteEmission1> _m_VignetteEmission = new List<VignetteEmission1>();
    }

    /// <summary>
    /// One row of the media search grid: the media (mi) and, column by column, the value of each
    /// searched field as text (datas), date (mdate), number (num) or yes/no (mybool).
    /// </summary>
    public class RecherchePourDataGrid
    {
        public MediaItems _mi;

        public MediaItems mi { get { return _mi; } set { _mi = value; } }
        public string[] datas { get; set; }
        public DateTime[] mdate { get; set; }
        public int[] num { get; set; }
        public bool[] mybool { get; set; }

        /// <summary>Makes n empty columns.</summary>
        public void initialiseDatas(int n)
        {
            datas = new string[n];
            for (int i = 0; i < n; i++) datas[i] = "";
            mdate = new DateTime[n];
            num = new int[n];
            mybool = new bool[n];
        }
    }

    /// <summary>The files published by the scanner (prive\dotnet\QuaviZoScanner\published.xml).</summary>
    public class TELREVEXPublishParams
    {
        public List<TELREVEXPublishElt> Elts = new List<TELREVEXPublishElt>();

        public TELREVEXPublishParams loadFromString(string xml) { return xmlSerial.loadFromString<TELREVEXPublishParams>(xml); }
    }

    public class TELREVEXPublishElt
    {
        public string name = "";
        public string date = "";
    }
}
