using System;

namespace QuaviZo.sources
{
    /// <summary>Values of TVTOptions.modeServer as the start names them (see masterTVTClass.BraraLin_mode_server).</summary>
    public static class ServerModes
    {
        public const int Local = 0;
        public const int Network = 1;
        public const int Cloud = 2;
        public const int SPV = 3;
    }

    /// <summary>Values of TVTOptions.langue.</summary>
    public static class Languages
    {
        public const int UK = 0;
        public const int FR = 1;
        public const int IT = 3;
    }

    /// <summary>dirType of a message: a folder, or a message shown on a dashboard.</summary>
    public enum CdirType { DashBoard = 0, DossierChaine = 1 }

    /// <summary>The kind of list given to App.finChangementPourMediaItem for the dashboards.</summary>
    public static class ListType
    {
        public const int Application_ListType = 11;
    }

    /// <summary>The first argument of App.openProperties for the elements of a playlist: an item (SEItem).</summary>
    public enum TypesElement { scheduleGroup = 2 }

    /// <summary>The arguments of App.openProperties: the page (PropertiesType: 4 a media's page by its type, 5 a design), the mode, the caller.</summary>
    public static class PropertiesWindow
    {
        public enum PropertiesType { T_DE_PICTURES = 4, T_DE_RSS = 4, T_DE_DESSIN_ANIME = 5 }

        public enum ModeLed { MODE_LED_YES = 1 }

        public enum SubOfPropType { SUBOFPROP_FROM_EDESIGN = 48 }
    }

    /// <summary>The modes of App.autoriseSElement: 1, a change, tells the user when refused.</summary>
    public static class localManagement
    {
        public static class envoiTypes
        {
            public const int SE_Modif = 1;
        }
    }

    /// <summary>Indexes in TVTUserRights.rights.</summary>
    public enum UserRightType { adminUser = 41 }

    public static class globalstrings
    {
        /// <summary>TVTUserConstraint: the first of the five (id, flags) pairs of the playlist folders a user may reach.</summary>
        public enum RightType { TVTUserConstraint = 500 }
    }

    /// <summary>Bits of TVT.tvt.tvto.bufVX[3]: actions the licence forbids.</summary>
    [Flags]
    public enum ActionsInterdites { AI_GERER_GRILLE = 1 }

    /// <summary>The kinds of media App.trouveType tells apart when publishing.</summary>
    public enum mediaType { PDF = 5, PPT = 7 }

    public enum MyMedias { IDSPP = 7 }

    /// <summary>Where a multi-zone value comes from: the media library.</summary>
    public enum inputType { MEDIATHEQUE = 0 }

    /// <summary>The passes of App.getListeFichiersUtilisesParUnDesignLocal for the web pages.</summary>
    public enum webRollType { WEB_ROLLPASS1 = 1 }
}

namespace QuaviZo
{
    /// <summary>The options of the folder browser (the Windows SHBrowseForFolder flags).</summary>
    [Flags]
    public enum BrowseFlags
    {
        BIF_STATUSTEXT = 0x0004,
        BIF_EDITBOX = 0x0010,
        BIF_NEWDIALOGSTYLE = 0x0040,
    }
}
