using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of an e-design page's fields, each in its editor.
    /// </summary>
    public partial class DasheDesignWindow : UserControl
    {
        /// <summary>The window of the page player, when one runs.</summary>
        public IntPtr hwndPlayer = IntPtr.Zero;

        public DasheDesignWindow()
        {
            InitializeComponent();
        }

        public void update(bool refresh)
        {
            myListe.update();
        }

        public void selectLine(TVTTemplateDefField f)
        {
            myListe.selectLine(f);
        }

        public void gereInsertion(TVTTemplateDefField f, int w, int h)
        {
            myListe.gereInsertion(f, w, h);
        }

        public bool gereDelete(TVTTemplateDefField f)
        {
            return myListe.gereDelete(f);
        }

        /// <summary>A field's editor changed: the fields are shown again.</summary>
        public void updatePreview1(object editor)
        {
            myListe.update();
        }
    }
}
