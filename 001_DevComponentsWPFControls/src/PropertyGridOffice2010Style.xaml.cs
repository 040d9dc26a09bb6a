/*
 * Resource dictionary for the property grid's Office 2010 look that switches between Blue, Silver
 * and Black skins. Each skin is a ResourceDictionary stored in this dictionary under a component
 * key. Setting SkinColor removes the old skin's dictionary from MergedDictionaries and merges the
 * new one. When common styles were requested in the constructor, it also points their visual style
 * at the matching Office 2010 style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    public partial class PropertyGridOffice2010Style : ResourceDictionary
    {
        public PropertyGridOffice2010Style(Office2010SkinColor color,bool includeCommon)
        {
            // The scroll viewer style is always merged, and the common styles only when
            // includeCommon is true; _CommonStyles stays null otherwise, and LoadSkin checks for
            // that.
            this.MergedDictionaries.Add(new Office2010UtilityScrollViewerStyle());
            if(includeCommon)
            {
                _CommonStyles = new VisualStylesDictionary();
                this.MergedDictionaries.Add(_CommonStyles);
            }

            this.InitializeComponent();
            // SkinColor is assigned after InitializeComponent so the keyed skin dictionaries
            // loaded from XAML are already present when LoadSkin looks for them.
            this.SkinColor = color;
        }

        public static readonly ComponentResourceKey BlueSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "BlueSkinKey");
        public static readonly ComponentResourceKey SilverSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "SilverSkinKey");
        public static readonly ComponentResourceKey BlackSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "BlackSkinKey");

        private VisualStylesDictionary _CommonStyles;
        private Office2010SkinColor _SkinColor;
        public Office2010SkinColor SkinColor
        {
            get { return _SkinColor; }
            set
            {
                // Assigning the current value does nothing, so no skin is unloaded or reloaded.
                if (_SkinColor != value)
                {
                    this.UnloadSkin(_SkinColor);
                    _SkinColor = value;
                    this.LoadSkin(_SkinColor);
                }
            }
        }

        private void LoadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            // A null key or a key with no entry skips both the merge and the common style update.
            if (skinKey != null && this.Contains(skinKey))
            {
                this.MergedDictionaries.Add((ResourceDictionary)this[skinKey]);
                if (this._CommonStyles != null)
                    this._CommonStyles.VisualStyle = GetVisualStyle(skin);
            }
        }

        private void UnloadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            if (skinKey != null && this.Contains(skinKey))
            {
                // Removal looks the dictionary up by the same key, so it takes out the very
                // instance LoadSkin merged.
                this.MergedDictionaries.Remove((ResourceDictionary)this[skinKey]);
            }
        } 

        /// <summary>
        /// Any colour other than Blue, Black or Silver yields null, which makes LoadSkin and
        /// UnloadSkin do nothing.
        /// </summary>
        private static ComponentResourceKey GetSkinKey(Office2010SkinColor skinColor)
        {
            ComponentResourceKey key = null;
            switch (skinColor)
            {
                case Office2010SkinColor.Blue:
                    key = PropertyGridOffice2010Style.BlueSkinKey;
                    break;
                case Office2010SkinColor.Black:
                    key = PropertyGridOffice2010Style.BlackSkinKey;
                    break;
                case Office2010SkinColor.Silver:
                    key = PropertyGridOffice2010Style.SilverSkinKey;
                    break;
            }
            return key;
        }

        /// <summary>
        /// Only reached from LoadSkin after a skin key was found, so just Blue, Silver or Black
        /// arrive here, and Black takes the fallback.
        /// </summary>
        private static VisualStyle GetVisualStyle(Office2010SkinColor color)
        {
            if (color == Office2010SkinColor.Blue)
                return VisualStyle.Office2010Blue;
            else if (color == Office2010SkinColor.Silver)
                return VisualStyle.Office2010Silver;

            return VisualStyle.Office2010Black;
        }
    }
}
