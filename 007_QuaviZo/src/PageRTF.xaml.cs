/*
 * Hosts a DevExpress rich edit control that edits one TELREVEXTemplateDefField, found as the
 * Content of the enclosing ListBoxItem when the control loads. onLoaded loads the field's stored
 * text into the editor, as plain text when modeBDD is 1 and as RTF otherwise. It also sets toolbar
 * flags and a background color from the field's bit fields, then starts a one-second timer. The
 * timer, key releases, the translate button and the marker-insert commands all call update, which
 * writes the editor's text back to the field's Content when it differs from the cached myContent
 * and then notifies any PageEdit, BDDWindow, DashBDDWindow or DasheDesignWindow ancestor.
 * updateFromMaster writes the same way without notifying ancestors, and also stores HTML, tagged
 * and plain-text forms; every write requires the field's curEnreg to still equal the value
 * captured at load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using QuaviZo.sources;
using DevExpress.XtraRichEdit.Services;
using DevExpress.XtraSpellChecker;


namespace QuaviZo
{
    public partial class PageRTF : UserControl
    {
        /// <summary>
        /// Application object, used for the spell checker, language helpers, translation, messages
        /// and the shared buffers read in onLoaded.
        /// </summary>
        App myApp;
        /// <summary>
        /// Timer started in onLoaded that saves the editor once a second; stopped on unload.
        /// </summary>
        System.Windows.Threading.DispatcherTimer messageTimer = null;
        /// <summary>
        /// The field being edited, taken from the enclosing ListBoxItem in onLoaded. While it is
        /// null, update, updateFromMaster, the translate button and key handling write nothing.
        /// </summary>
        TELREVEXTemplateDefField myt = null;
        /// <summary>
        /// Last text known to be in the field (RTF, or plain text when modeBDD is 1). update and
        /// updateFromMaster compare the editor against it so an unchanged editor causes no write;
        /// it is set to "" for an empty editor, matching the value those methods compute for an
        /// empty document.
        /// </summary>
        string myContent = "";
        /// <summary>
        /// Record index captured from the field at load. If the field's curEnreg later differs,
        /// every save path stops, so this editor's text is not written into another record's
        /// content.
        /// </summary>
        int curEnreg = 0;
        /// <summary>
        /// The element that raised Loaded; update starts its search for parent windows from it.
        /// </summary>
        UIElement mySender = null;
        /// <summary>
        /// Toolbar flags (Val, color and font menus, grid mode), filled in onLoaded from a global
        /// buffer and the field's bits.
        /// </summary>
        public myBool barreTempsVisiblity { get; set; }

        public PageRTF()
        {
            // Created before InitializeComponent, so it already exists while the markup is loaded.
            barreTempsVisiblity = new myBool();
            InitializeComponent();
            myApp = Application.Current as App;
            messageTimer = new System.Windows.Threading.DispatcherTimer();
            curEnreg = 0;

            myRTF.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;
            myRTF.HorizontalScrollBarVisibility = Visibility.Collapsed;


            // Arial 10 is the default for text without its own formatting; the same font and size
            // are forced on the vars2 default text in onLoaded.
            DevExpress.XtraRichEdit.API.Native.CharacterPropertiesBase defaultFormatting = myRTF.Document.DefaultCharacterProperties;
            defaultFormatting.FontName = "Arial";
            defaultFormatting.FontSize = 10.0f;

            // Both routed commands use fontPlusC_Enabled as their CanExecute handler, so they are
            // always enabled; their Executed handlers insert marker text rather than change the
            // font.
            this.CommandBindings.Add(new CommandBinding(MyCommands1.fontPlusC, fontPlusC_Executed, fontPlusC_Enabled));
            this.CommandBindings.Add(new CommandBinding(MyCommands1.fontMoinsC, fontMoinsC_Executed, fontPlusC_Enabled));

            // Only when modePasteSpecial is non-zero is the editor's command factory replaced by
            // CustomRichEditCommandFactoryService; otherwise the default commands stay.
            if (myApp.modePasteSpecial != 0)
            {


                myRTF.ApplyTemplate();

                
                // The existing factory is fetched before it is removed and handed to the wrapper,
                // which is then registered under the same service type so later command lookups
                // reach it.
                CustomRichEditCommandFactoryService commandFactoryService = new CustomRichEditCommandFactoryService(myRTF, myRTF.GetService<IRichEditCommandFactoryService>());
                myRTF.RemoveService(typeof(IRichEditCommandFactoryService));
                myRTF.AddService(typeof(IRichEditCommandFactoryService), commandFactoryService);
              
            }
        }

       


        public void fontPlusC_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Inserts the marker string (vars4 of the field, or "*" when there is no field or vars4 is
        /// empty) at the selection start without replacing the selection: once with no selection,
        /// twice when more than one character is selected, once when exactly one is. Example: with
        /// vars4 "#" and three characters selected, "##" goes before them. The result is then saved
        /// through update.
        /// </summary>
        public void fontPlusC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string xmlStr = "*";

            if (myt != null && myt.vars4 != "")
            {
                xmlStr = (string)myt.vars4;
            }
            DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
            DevExpress.XtraRichEdit.API.Native.DocumentPosition curPos = doc.Selection.Start;
            int length = doc.Selection.Length;
            
            if (length == 0)
                myRTF.Document.InsertText(myRTF.Document.CaretPosition, xmlStr);
            else
            {
                if(length > 1 )
                    myRTF.Document.InsertText(curPos, xmlStr + xmlStr);
                else
                    myRTF.Document.InsertText(curPos, xmlStr);

            }


            update(true);
        }
        /// <summary>
        /// Same marker as the previous command, but always inserted twice, at the caret with no
        /// selection or at the selection start otherwise.
        /// </summary>
        public void fontMoinsC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string xmlStr = "*";

            if (myt != null && myt.vars4 != "")
            {
                xmlStr = (string)myt.vars4;
            }

            DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
            DevExpress.XtraRichEdit.API.Native.DocumentPosition curPos = doc.Selection.Start;
            int length = doc.Selection.Length;

            if (length == 0)
                myRTF.Document.InsertText(myRTF.Document.CaretPosition, xmlStr + xmlStr);
            else
            {
                myRTF.Document.InsertText(curPos, xmlStr + xmlStr);

            }

            update(true);
        }

        /// <summary>
        /// Applies all-caps and bold to every character from position 0 to the document's length;
        /// called from onLoaded when bit 2 of the field's var3 is set.
        /// </summary>
        public void metModeMaj()
        {
            DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
            DevExpress.XtraRichEdit.API.Native.DocumentPosition curPos = doc.Selection.Start;
            int doclen = doc.Length;

            DevExpress.XtraRichEdit.API.Native.DocumentRange doca = doc.CreateRange(0, doclen);
            DevExpress.XtraRichEdit.API.Native.CharacterProperties cp = doc.BeginUpdateCharacters(doca);
            cp.AllCaps = true;
            cp.Bold = true;
            doc.EndUpdateCharacters(cp);
        }

        /// <summary>
        /// Stops the save timer so it no longer ticks after the control is unloaded.
        /// </summary>
        void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            messageTimer.Stop();
        }


        /// <summary>
        /// Deletes every table, paragraph and character style except the one at index 0 of each
        /// collection. The loops run from the end down to 1 so a deletion never shifts an index
        /// still to be visited. Called before RTF is read in onLoaded and updateFromMaster.
        /// </summary>
        public void cleanRTF()
        {
            DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
            // BeginUpdate groups the deletions; EndUpdate in finally closes the group even if a
            // deletion throws.
            doc.BeginUpdate();
            try
            {
                for (int i = doc.TableStyles.Count - 1; i >= 1; i--)
                    doc.TableStyles.Delete(doc.TableStyles[i]);

                for (int i = doc.ParagraphStyles.Count - 1; i >= 1; i--)
                    doc.ParagraphStyles.Delete(doc.ParagraphStyles[i]);


                for (int i = doc.CharacterStyles.Count - 1; i >= 1; i--)
                    doc.CharacterStyles.Delete(doc.CharacterStyles[i]);
            }
            finally
            {
                doc.EndUpdate();
            }
        }

        /// <summary>
        /// Runs once the control is in the visual tree, which the ListBoxItem lookup needs: binds
        /// the field, loads its content, sets flags and color, and starts the timer.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
           myRTF.Options.Export.Rtf.ExportTheme = false;

            mySender = sender as UIElement;
            // Val follows the result of getBitFromValue on the global buffer bufVX[11] with index
            // 2.
            bool notsp = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX[11], 2);
            if (notsp)
                barreTempsVisiblity.Val = true;
            else
                barreTempsVisiblity.Val = false;

            
            // The spell checker is attached only when bit 16 (value 65536) of bufVX[3] is clear.
            if ((myApp.TELREVEX.telrevex.tvto.bufVX[3] & (1 << 16)) == 0)
            {
                myRTF.SpellChecker = ((ISpellChecker)myApp.getSpellChecker());
            }
            
            ListBoxItem item = FindParent<ListBoxItem>(sender as UIElement);

            if (item != null)
            {
                // If the item's content is not a TELREVEXTemplateDefField, myt stays null, nothing
                // is loaded and grid mode below is set to true.
                myt = item.Content as TELREVEXTemplateDefField;

                if (myt != null)
                {
                    // Bit 16 of var1 shows both the color and font menus; otherwise bit 64 shows
                    // only the color menu; with neither, both are hidden. Example: var1 = 80 (16 +
                    // 64) takes the first branch.
                    if ((myt.var1 & 16) != 0)
                    {
                        barreTempsVisiblity.showColorMenu = true;
                        barreTempsVisiblity.showFontMenu = true;
                    }
                    else
                    {
                        if ((myt.var1 & 64) != 0)
                        {
                            barreTempsVisiblity.showColorMenu = true;
                            barreTempsVisiblity.showFontMenu = false;
                        }
                        else
                        {
                            barreTempsVisiblity.showColorMenu = false;
                            barreTempsVisiblity.showFontMenu = false;
                        }
                    }
                    

                    curEnreg = myt.curEnreg;
                    // init stays true when the field has no stored content, so the default-content
                    // branch below runs.
                    bool init = true;
                    if (myt.Content != null && myt.Content != "")
                    {
                        // The stored value goes through setStringMultiLangue first; an empty
                        // result clears myContent but leaves init true, so the default content is
                        // loaded as if the field were empty.
                        myContent = myApp.setStringMultiLangue(myt.Content);
                        if (myContent != null && myContent != "")
                        {
                            if(myt.modeBDD != 1 && myContent.StartsWith("_"))
                            {

                                // Outside plain-text mode, a leading "_" marks a three-character
                                // prefix that is cut off before loading. The content must be at
                                // least three characters
                                // long, or Substring throws.
                                myContent = myContent.Substring(3);
                            }
                            // Plain-text mode loads through Text and hides barCommon; otherwise
                            // the value is parsed as RTF.
                            if (myt.modeBDD == 1)
                            { 
                            
                                myRTF.Text = myContent;
                                barCommon.Visible = false;
                            }
                            else
                            {
                                    myRTF.RtfText = myContent;
                                    DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
                                    // A document of length 1 with empty Text holds only its final
                                    // paragraph mark. Resetting myContent to "" matches the ""
                                    // that update computes for that case, so the first timer tick
                                    // writes nothing; left as the raw RTF string, it would differ
                                    // and store "" in the field.
                                    if (doc.Length == 0 || ( doc.Length == 1 && myRTF.Text == ""))
                                        myContent = "";
                            }
                            init = false;
                            // Background color for fields with bit 16 or 64 of var1. var10 is read
                            // as 0xRRGGBB; 0 becomes 0x303030, and the OR with 0xFF000000 forces
                            // full alpha. Example: 0x112233 gives A=255, R=0x11, G=0x22, B=0x33.
                            // Any exception is swallowed and the background stays as it was.
                            if ((myt.var1 & 16) != 0 || (myt.var1 & 64) != 0)
                            {
                                try
                                {
                                    uint cc = (uint)(myt.var10);
                                    if (cc == 0) cc = 0x303030;
                                    cc = cc | 0xFF000000;
                                    System.Drawing.Color bc = System.Drawing.Color.FromArgb((Byte)(cc >> 24), (Byte)(cc >> 16), (Byte)(cc >> 8), (Byte)(cc >> 0));
                                    myRTF.Views.SimpleView.BackColor = bc;
                                    myRTF.Views.DraftView.BackColor = bc;
                                }
                                catch
                                {
                                }
                            }

                               
                        }
                        else
                        {
                            myContent = "";
                        }
                    }
                    if(init)
                    {
                        // With bit 16, vars2 is loaded as is and myContent stays "", so the first
                        // update sees a difference and stores the default text in the field,
                        // unless the result is an empty document.
                        if ((myt.var1 & 16) != 0 && myt.vars2 != null && myt.vars2 != "")
                        {
                            myRTF.RtfText = myt.vars2;
                            myContent = "";
                            
                        }
                        else
                        {
                            // With bit 64, vars2 is loaded, forced to Arial 10 and stripped of
                            // extra styles; myContent then takes that RTF, so the default is shown
                            // but not saved until the user changes it.
                            if ((myt.var1 & 64) != 0 && myt.vars2 != null && myt.vars2 != "")
                            {
                                myRTF.RtfText = myt.vars2;
                                myRTF.SelectAll();
                                DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
                                DevExpress.XtraRichEdit.API.Native.DocumentRange doca = myRTF.Document.Selection;
                                DevExpress.XtraRichEdit.API.Native.CharacterProperties cp = doc.BeginUpdateCharacters(doca);
                                cp.FontName = "Arial";
                                cp.FontSize = 10.0f;
                                doc.EndUpdateCharacters(cp);

                                cleanRTF();
                                myContent = (string)myRTF.RtfText;
                                
                            }
                            else
                            {
                                // No default text: the empty editor's RTF is cached.
                                cleanRTF();
                                 myContent = (string)myRTF.RtfText;

                            }

                            DevExpress.XtraRichEdit.API.Native.Document doc2 = myRTF.Document;
                            // Same empty-document test as in update, so an empty editor caches "".
                            if (doc2.Length == 0 || (doc2.Length == 1 && myRTF.Text == ""))
                                myContent = "";
                        }
                        

                        // Same color rule as above, without the exception guard.
                        if ((myt.var1 & 16) != 0 || (myt.var1 & 64) != 0)
                        {
                            uint cc = (uint)(myt.var10);
                            if (cc == 0) cc = 0x303030;
                            cc = cc | 0xFF000000;
                            System.Drawing.Color bc = System.Drawing.Color.FromArgb((Byte)(cc >> 24), (Byte)(cc >> 16), (Byte)(cc >> 8), (Byte)(cc >> 0));
                            myRTF.Views.SimpleView.BackColor = bc;
                            myRTF.Views.DraftView.BackColor = bc;
                        }
                    }

                    // Bit 2 of var3 applies caps and bold to the whole loaded text.
                    if (myt != null && (myt.var3 & 2) == 2)
                    {
                        metModeMaj();
                    }

                }
            }


            // Bit 4 of var3 turns grid mode off; every other case, including no field, turns it
            // on.
            if (myt != null && (myt.var3 & 4) == 4)
            {
                barreTempsVisiblity.ModeShowGrille = false;
                             
            }
            else
            {
                barreTempsVisiblity.ModeShowGrille = true;
            }
            

            messageTimer.Tick += new System.EventHandler(messageTimer_Tick);
            // 1000 ms between automatic saves.
            messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            messageTimer.Start();
        }


        /// <summary>
        /// Stops the timer while saving and restarts it afterwards, so the next tick comes a full
        /// interval after update returns; an exception is logged through AjouteDebug and does not
        /// stop later ticks.
        /// </summary>
        void messageTimer_Tick(object sender, EventArgs e)
        {
            messageTimer.Stop();
            try
            {
                update(true);
            }
            catch (Exception e2)
            {
                myApp.TELREVEX.AjouteDebug("Exception in messageTimer_Tick:" + e2.Message.ToString());
            }
            messageTimer.Start();
        }


        /// <summary>
        /// Walks up the visual tree from control and returns the nearest ancestor of type T, the
        /// control itself excluded. Returns null at the root or when a parent is not a UIElement.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement parent = (VisualTreeHelper.GetParent(control)) as UIElement;
            if (parent != null)
            {
                if (parent is T)
                    return ((T)(parent as T));
                else
                    return FindParent<T>(parent);
            }
            return null;
        }

        private void myLayoutUpdate(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a tagged-text export: a &lt;TELREVEXPar/&gt; tag before each paragraph, then each
        /// character preceded by tags only for the properties that changed since the previous
        /// character. For example, "ab" in bold Arial 10 gives the font name, size and Bold=True
        /// tags once, then "ab". It reads one character at a time, so the work grows with document
        /// length on every save.
        /// </summary>
        private string getCustomText()
        {
            // fName to fColor hold the formatting last written as tags. They start at empty, 0,
            // false and transparent black and carry across paragraphs, so a new paragraph repeats
            // no tag whose value is unchanged.
            string myOut = "";
            string fName = "";
            float fSize = 0;
            bool fItalic = false;
            bool fUnder = false;
            bool fBold = false;
            System.Drawing.Color fColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);

            for (int j = 0; j < myRTF.Document.Paragraphs.Count; j++)
            {
               
                myOut += "<TELREVEXPar/>";

                DevExpress.XtraRichEdit.API.Native.DocumentRange rngPar = myRTF.Document.Paragraphs[j].Range;
                int startParLength = rngPar.Length;

                DevExpress.XtraRichEdit.API.Native.DocumentPosition startPar = rngPar.Start;

                
                int posInc = startPar.ToInt();

                if ((startParLength != -1) && (startParLength != 0))
                {
                    for (int k = 0; k < startParLength; k++)
                    {
                        // Each character is read through its own one-character range at an
                        // absolute position; BeginUpdateCharacters is used here only to read its
                        // properties and is closed by EndUpdateCharacters at the end of the loop.
                        DevExpress.XtraRichEdit.API.Native.DocumentRange range = myRTF.Document.CreateRange(posInc + k, 1);
                        string mystr = myRTF.Document.GetText(range);
                        
                        DevExpress.XtraRichEdit.API.Native.CharacterProperties properties = myRTF.Document.BeginUpdateCharacters(range);

                        
                        // Unset properties read as false, None, size 0 and the marker color
                        // ARGB(1,0,0,0); size 0, an empty font name and that marker color never
                        // produce a tag.
                        bool myBold = properties.Bold.HasValue ? properties.Bold.Value : false;
                        bool myItalic = properties.Italic.HasValue ? properties.Italic.Value : false;
                        DevExpress.XtraRichEdit.API.Native.UnderlineType myUnder = properties.Underline.HasValue ? properties.Underline.Value : DevExpress.XtraRichEdit.API.Native.UnderlineType.None;
                        bool myUnderb = false;
                        if (myUnder != DevExpress.XtraRichEdit.API.Native.UnderlineType.None)
                            myUnderb = true;


                        System.Drawing.Color myColor = properties.ForeColor.HasValue ? properties.ForeColor.Value : System.Drawing.Color.FromArgb(1,0,0,0);
                        string myFontN = properties.FontName;
                        float myFontSize = properties.FontSize.HasValue ? properties.FontSize.Value : 0;


                        if (myFontN != "" && myFontN != fName)
                        {
                            myOut += "<TELREVEXFontName=" + myFontN + "/>";
                            fName = myFontN;
                        }

                        if (myFontSize != 0 && myFontSize != fSize)
                        {
                            myOut += "<TELREVEXFontSize=" + myFontSize.ToString() + "/>";
                            fSize = myFontSize;
                        }

                        if (myColor != System.Drawing.Color.FromArgb(1, 0, 0, 0) && myColor != fColor)
                        {
                            // The tag holds Color.ToString(), such as "Color [A=255, R=255, G=0,
                            // B=0]" for an unnamed red.
                            myOut += "<TELREVEXFontColor=" + myColor.ToString() + "/>";
                            fColor = myColor;
                        }

                        // Bold, italic and underline tags hold "True" or "False"; any underline
                        // type other than None counts as underlined.
                        if (myBold != fBold)
                        {
                            myOut += "<TELREVEXFontBold=" + myBold.ToString() + "/>";
                            fBold = myBold;
                        }
                        if (myItalic != fItalic)
                        {
                            myOut += "<TELREVEXFontItalic=" + myItalic.ToString() + "/>";
                            fItalic = myItalic;
                        }
                        if (myUnderb != fUnder)
                        {
                            myOut += "<TELREVEXFontUnderline=" + myUnderb.ToString() + "/>";
                            fUnder = myUnderb;
                        }

                        if (mystr.Length != -1 && mystr.Length != 0)
                        {
                            myOut += mystr;
                        }
                       
                        myRTF.Document.EndUpdateCharacters(properties);
                    }
                }

                
            }


			return myOut;
        }


        /// <summary>
        /// Saves the editor into the field in four forms when it differs from myContent: Content as
        /// RTF (plain text in mode 1), ContentHTML as base64 of HtmlText, ContentCustom as base64
        /// of the tagged export, and ContentText as plain text. Each is combined with the field's
        /// existing value through getStringMultiLangue. Unlike update, it strips extra styles first
        /// and notifies no parent window.
        /// </summary>
        public void updateFromMaster()
        {
            if (myt != null)
            {
                if (curEnreg == myt.curEnreg)
                {
                    DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
                    int doclen = doc.Length;
                    string cs = "";
                    if (doc.Length == 0 || (doc.Length == 1 && myRTF.Text == ""))
                        cs = "";
                    else
                    {
                        if (myt.modeBDD == 1)
                        {
                            // cleanRTF changes the document itself, so the removed styles are gone
                            // from the editor too, not only from the saved text.
                            cleanRTF();
                            cs = (string)myRTF.Text;
                        }
                        else
                        {
                            cleanRTF();
                            cs = (string)myRTF.RtfText;
                        
                        }
                    }
                    // When update has already stored the same text, nothing is written here,
                    // including the HTML, tagged and plain-text forms.
                    if (cs != myContent)
                    {
                     
                        myt.Content = myApp.getStringMultiLangue(myt.Content, cs);

                        string ts = myApp.EncodeTo64(myRTF.HtmlText);
                        myt.ContentHTML = myApp.getStringMultiLangue(myt.ContentHTML, ts);


                        ts = myApp.EncodeTo64(getCustomText());
                        myt.ContentCustom = myApp.getStringMultiLangue(myt.ContentCustom, ts);



                        ts = myRTF.Text;
                        myt.ContentText = myApp.getStringMultiLangue(myt.ContentText, ts);

                        


                        myContent = cs;

                    }

                }
            }  
        }
        /// <summary>
        /// Stores the editor's text in the field's Content when it differs from myContent; an empty
        /// document counts as "". With doit true it then notifies each ancestor found from mySender
        /// among PageEdit, BDDWindow, DashBDDWindow and DasheDesignWindow, calling update(false) on
        /// a PageEdit.
        /// </summary>
        private void update(bool doit)
        {
            if (myt != null)
            {
                if (curEnreg == myt.curEnreg)
                {
                    DevExpress.XtraRichEdit.API.Native.Document doc = myRTF.Document;
                    int doclen = doc.Length;
                    string cs = "";
                    if (doc.Length == 0 || (doc.Length == 1 && myRTF.Text == ""))
                        cs = "";
                    else
                    {
                        if (myt.modeBDD == 1)
                        {
                            cs = (string)myRTF.Text;
                        }
                        else
                        {
                            cs = (string)myRTF.RtfText;

                        }
                    }
                    if (cs != myContent)
                    {

                        myt.Content = myApp.getStringMultiLangue(myt.Content, cs);
                        // Caching before notifying means any call back into this control during
                        // notification finds no change.
                        myContent = cs;
                        if (doit)
                        {
                            PageEdit pt = FindParent<PageEdit>(mySender);
                            if (pt != null)
                            {
                                pt.update(false);
                            }


                            BDDWindow ptb = FindParent<BDDWindow>(mySender);
                            if (ptb != null)
                            {
                                ptb.updatePreview1(this);
                            }

                            DashBDDWindow ptd = FindParent<DashBDDWindow>(mySender);
                            if (ptd != null)
                            {
                                ptd.updatePreview1(this);
                            }

                            DasheDesignWindow ptdd = FindParent<DasheDesignWindow>(mySender);
                            if (ptdd != null)
                            {
                                ptdd.updatePreview1(this);
                            }
                        }
                    }

                }
            }  
        }


        /// <summary>
        /// Translate button. Reads the default-language content; in RTF mode it loads it into the
        /// editor and takes its plain text, and in mode 1 it uses it directly. When Langue is above
        /// 1, that text is translated from the extension of language entry 0 to entry Langue - 1
        /// (Langue 3 uses entry 2) and replaces the editor text, dropping formatting. update(true)
        /// then saves whatever the editor holds.
        /// </summary>
        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (myt != null)
            {
                if (curEnreg == myt.curEnreg)
                {
                    string ss = myApp.getStringDefaultLangue(myt.Content);
                    if (ss != "")
                    {
                        if (myt.modeBDD == 1)
                        {

                        }
                        else
                        {

                            myRTF.RtfText = ss; 
                            ss = myRTF.Text;


                        }

                        if (myApp.SEMode.Langue > 1)
                        {
                            int dest = myApp.SEMode.Langue - 1;

                            string srcLang = myApp.TELREVEX.telrevex.list_langues.ldi[0].extension;
                            string destLang = myApp.TELREVEX.telrevex.list_langues.ldi[dest].extension;

                            try
                            {
                                string mz = myApp.TranslateGoogle(ss, srcLang, destLang);
                                // A null result, or one containing "(503)", shows message 1719 and
                                // leaves the editor as loaded.
                                if (mz == null || mz.Contains("(503)"))
                                {
                                    MessageBox.Show(myApp.TELREVEX.getMessage(1719));
                                }
                                else
                                {
                                    myRTF.Text = mz;
                                }
                               
                            }
                            catch (AggregateException ae)
                            {
                                // Only AggregateException is caught; each inner exception is shown
                                // in its own message box.
                                foreach (Exception exception in ae.InnerExceptions)
                                {
                                    MessageBox.Show("TranslateGoogle error=" + exception.Message);
                                }
                            }
                        }
                        update(true);
                    }
                    else
                    {
                        // Empty default-language content shows message 1721 and changes nothing.
                        MessageBox.Show(myApp.TELREVEX.getMessage(1721));
                    }

                }
            }  
        }

        /// <summary>
        /// Every key release saves and notifies parents, in addition to the timer.
        /// </summary>
        private void myKeyup(object sender, KeyEventArgs e)
        {
            if (myt != null)
            {
                if (curEnreg == myt.curEnreg)
                {
                    update(true);
                   
                }
            } 
        }

        private void sourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        private void targetUpdated(object sender, DataTransferEventArgs e)
        {
        }


        private void myGotFocus(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// When the editor gets keyboard focus, tells each enclosing PageEdit, BDDWindow,
        /// DashBDDWindow or DasheDesignWindow to select this field's line. The field is looked up
        /// again from sender into a local variable that hides the myt field, so the field myt is
        /// not changed here.
        /// </summary>
        private void myRTF_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
             ListBoxItem item = FindParent<ListBoxItem>(sender as UIElement);

             if (item != null)
             {
                 TELREVEXTemplateDefField myt = item.Content as TELREVEXTemplateDefField;

                 if (myt != null)
                 {
                    PageEdit pt = FindParent<PageEdit>(sender as UIElement);
                    if (pt != null)
                    {
                        pt.selectLine(myt);
                    }

                    BDDWindow ptb = FindParent<BDDWindow>(sender as UIElement);
                    if (ptb != null)
                    {
                        ptb.selectLine(myt);
                    }

                    DashBDDWindow ptd = FindParent<DashBDDWindow>(sender as UIElement);
                    if (ptd != null)
                    {
                        ptd.selectLine(myt);
                    }

                    DasheDesignWindow ptdd = FindParent<DasheDesignWindow>(sender as UIElement);
                    if (ptdd != null)
                    {
                        ptdd.selectLine(myt);
                    }
                 }
             }
        }

       


    }
}
