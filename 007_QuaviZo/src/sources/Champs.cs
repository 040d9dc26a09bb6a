using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One field of the media information sheets (TVT.tvt.m_nomsChamps). _typeChamp: 0/4/8 text,
    /// 1/6 number, 2/3 yes-no, 5 date, 9 auto-complete, 10 comment, 41-79 a choice in list
    /// (typeChamp - 41), 101-139 several choices in list (typeChamp - 101) of TVT.tvt.m_RensListeDef.
    /// typeChamp and typeCategorieID are the edited names of _typeChamp and _typeCategorieID.
    /// </summary>
    public class Champs
    {
        public int _CompteurNomsChamps = 0;
        public string _nomChamp = "";
        public int _typeChamp = 0;
        public int _ordreChamp = 0;
        public int _typeCategorieID = 0;
        public string paramSEI = "";
        public RensListeDef _listeDef = null;

        [XmlIgnore] public int typeChamp { get { return _typeChamp; } set { _typeChamp = value; } }
        [XmlIgnore] public int typeCategorieID { get { return _typeCategorieID; } set { _typeCategorieID = value; } }
        [XmlIgnore] public int ordreChamp { get { return _ordreChamp; } set { _ordreChamp = value; } }

        /// <summary>Writes the field's type and category into its parameters (1 type, 2 category).</summary>
        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, _typeChamp);
            s = packedArguments.add(s, 2, _typeCategorieID);
            paramSEI = s;
        }
    }

    /// <summary>One entry of a list of choices.</summary>
    public class RensListe
    {
        public int _compteur = 0;
        public string _Nom = "";
    }

    /// <summary>A list of choices that list fields refer to.</summary>
    public class RensListeDef
    {
        public int _compteur = 0;
        public string _Nom = "";
        public List<RensListe> _m_RensListe = new List<RensListe>();
    }

    /// <summary>A category of media information sheets (TVT.tvt.m_rensCategory).</summary>
    public class rensCategory
    {
        public int _catNum = 0;
        public string catName = "";
        public int[] _bufVX = new int[10];

        [XmlIgnore] public int catNum { get { return _catNum; } set { _catNum = value; } }
    }

    /// <summary>The value of one field on one media's sheet.</summary>
    public class IDRensItem
    {
        public Champs _champs = new Champs();
        public string _rensString = "";
        public int _rensNum = 0;
        public DateTime _rensDate = new DateTime(1900, 1, 1);
        public List<string> rensListeStrings = new List<string>();

        [XmlIgnore] public Champs champs { get { return _champs; } set { _champs = value; } }
    }

    /// <summary>One media's information sheet: numIDRens is its number, 0 when it has none.</summary>
    public class IDRens
    {
        public int numIDRens = 0;
        public List<IDRensItem> _lid = new List<IDRensItem>();
    }

    public enum ACTION_CHAMP { NEW = 1, DELETE = 2, MODIFICATION = 3 }

    /// <summary>One change of a field sent to the database (App.sauveIDRensFieldWindow).</summary>
    public class valiseAModifIDRens
    {
        public int Action = 0;
        public int CompteurNomsChamps = 0;
        public string nomsChamp = "";
        public int ordreChamp = 0;
        public int typeChamp = 0;
        public int oldTypeChamp = 0;
        public int typeCategorieID = 0;
        public string paramSEI = "";
    }

    public class valiseAModifIDRensDef
    {
        public List<valiseAModifIDRens> vAL = new List<valiseAModifIDRens>();
    }

    /// <summary>The field editor's choices: the kind of field (Selected), its list, its category.</summary>
    public class myBoolIDRM
    {
        public int Selected = 0;
        public int NumeroListe = 0;
        public int myTypeCategory = 0;
    }

    /// <summary>
    /// One right in the rights editor: _compteur indexes TVTUserRights.rights; type 0 is a comment line, any other a check
    /// box on val (check), which follows the profile buttons.
    /// </summary>
    public class RensRights : INotifyPropertyChanged
    {
        public int _compteur = 0;
        public string _Nom = "";
        public int _order = 0;
        public int _type = 0;
        public int _val = 0;

        [XmlIgnore] public int val { get { return _val; } set { _val = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("check")); } }
        [XmlIgnore] public int type { get { return _type; } set { _type = value; } }
        [XmlIgnore] public string Nom { get { return _Nom; } set { _Nom = value; } }
        /// <summary>The check box: a granted right holds -1, as the profiles set it.</summary>
        [XmlIgnore] public bool check { get { return _val != 0; } set { val = value ? -1 : 0; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class RensRightsListe
    {
        public List<RensRights> _m_RensRights = new List<RensRights>();

        [XmlIgnore] public List<RensRights> m_RensRights { get { return _m_RensRights; } set { _m_RensRights = value; } }
    }

    /// <summary>One criterion of a media search: a field (mChamps) and its value, or a fixed criterion by type.</summary>
    /// <summary>
    /// _type: 1 title or name, 2 category, 3 description, 4 file name, 5 title, 0 a field (mChamps). The value
    /// searched is _valString, _valNum (yes-no: 0 or 1) or _valDate; critere 6 takes any value; _sort shows the
    /// criterion as a column of the results. The properties are the edited names (the criterion row binds them).
    /// </summary>
    public class RechercheElementInfo
    {
        public int _type = 0;
        public int _categorie = 0;
        public int critere = 0;
        public Champs mChamps = null;
        public RensListe rens = null;
        public int _sort = 0;
        public string _valString = "";
        public int _valNum = 0;
        public DateTime _valDate = DateTime.Now;

        [XmlIgnore] public int type { get { return _type; } set { _type = value; } }
        [XmlIgnore] public bool sort { get { return _sort != 0; } set { _sort = value ? 1 : 0; } }
        [XmlIgnore] public string valString { get { return _valString; } set { _valString = value ?? ""; int.TryParse(_valString, out _valNum); } }
        [XmlIgnore] public bool valBool { get { return _valNum != 0; } set { _valNum = value ? 1 : 0; } }
        [XmlIgnore] public DateTime valDate { get { return _valDate; } set { _valDate = value; } }
    }

    public class RechercheElementInfoPreset
    {
        public string presetName = "";
    }

    public class RechercheElementResColumn
    {
        public string valString = "";
        public int valNum = 0;
        public DateTime valDate = new DateTime(1900, 1, 1);
    }

    /// <summary>One media found by a search, with a column per displayed field.</summary>
    public class RechercheElementRes
    {
        public int id = 0;
        public List<RechercheElementResColumn> columns = new List<RechercheElementResColumn>();
    }

    public enum modifDefOuMedia { Media = 0, Rens = 1 }

    public enum typeDBAction { Add = 0, Modif = 1, Delete = 2 }
}
