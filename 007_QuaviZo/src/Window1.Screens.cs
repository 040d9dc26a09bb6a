using System.Collections.Generic;
using System.Windows.Input;
using DevExpress.Xpf.Ribbon;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The ribbon entries of the screens nothing else opens (commands of MyCommands' ScreensCommands region): each opens
    /// its window or panel, through its App.open* method where there is one, with what the screen needs from the main
    /// window (the media selected in the trees, the devices selected in the EveryWhere window).
    /// </summary>
    public partial class Window1 : DXRibbonWindow
    {
        private void RibbonCommand_WindowWayFinding1(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openWayFindingWindow(true, true);
        }

        private void RibbonCommand_WindowRedmine(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openRedmineWindow(true);
        }

        private void RibbonCommand_SchedulePublished(object sender, ExecutedRoutedEventArgs e)
        {
            specificOptions10 w = new specificOptions10();
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_WindowCybenex(object sender, ExecutedRoutedEventArgs e)
        {
            specificOptionslolo w = new specificOptionslolo();
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_WindowScheduleGroup6(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.openContainerForGroups();
        }

        /// <summary>The web access font list (misc\webaccessFontFiles\fontface.xml): refreshed through the server in client-server mode, else from the local fonts.</summary>
        private void RibbonCommand_WebFonts(object sender, ExecutedRoutedEventArgs e)
        {
            matruFontsWindow w = new matruFontsWindow("fontface.xml", myApp.TVT.modeServer == 1 ? 0 : 1);
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>Where a media comes from: the computer (the tree's Media Add) or Google Drive (ImportGoogle, whose Computer answer goes the same way).</summary>
        private void RibbonCommand_MediaImportChoix(object sender, ExecutedRoutedEventArgs e)
        {
            ImportChoix c = new ImportChoix();
            c.Owner = this;
            c.ShowDialog();
            int com = c.com;
            if (com == 2)
            {
                ImportGoogle g = new ImportGoogle();
                g.Owner = this;
                g.ShowDialog();
                com = g.com;
            }
            if (com == 1) MyCommands.TemplateC3.Execute(null, this);
        }

        /// <summary>The stream and its downloads of the media selected in the current tree.</summary>
        private void RibbonCommand_StreamEdit(object sender, ExecutedRoutedEventArgs e)
        {
            int id = selectedTree() is LoadOnDemandDemoControl t ? t.selMediaItems : 0;
            if (id == 0 || !myApp.mil.ContainsKey(id) || myApp.mil[id].dirType != 0 || myApp.wStreamEdit != null) return;
            StreamEdit w = new StreamEdit(myApp.mil[id]);
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_EVWTasks(object sender, ExecutedRoutedEventArgs e)
        {
            specificOptions8 w = new specificOptions8();
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>The media information the players sent (MediasInfo), to view and print.</summary>
        private void RibbonCommand_EVWMediasInfo(object sender, ExecutedRoutedEventArgs e)
        {
            specificOptions19 w = new specificOptions19(myApp.getMediasInfoSQL() ?? new List<BraraLinResponseMediasInfoEVW>());
            w.Owner = this;
            w.ShowDialog();
        }

        private void RibbonCommand_EVWMediaOverlay(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null) myApp.weveryWhereWindow.MediaOverlay();
        }

        /// <summary>The devices of the booking cache server, kept in prive\exchangeCacheServer.xml of the server folder.</summary>
        private void RibbonCommand_BookingCacheServer(object sender, ExecutedRoutedEventArgs e)
        {
            const string name = "prive\\exchangeCacheServer.xml";
            exchangeCacheServer ecs = xmlSerial.loadFromString<exchangeCacheServer>(myApp.loadFile(name, 0, false, 1)) ?? new exchangeCacheServer();
            specificOptions12JobDiffs w = new specificOptions12JobDiffs(ecs);
            w.Owner = this;
            w.ShowDialog();
            if (w.com == 1) myApp.saveFile(name, 0, xmlSerial.saveToString(ecs), 1);
        }
    }
}
