/*
 * Drives the properties side panel and adds media-item and schedule helpers to the application
 * object. openProperties is the entry point: it restores the docked panel if it is closed,
 * refreshes every open properties page through updateW, and returns early when the page already
 * shown is for the same object; otherwise it stores the object and page number on both the panel
 * and SEMode, then navigates the panel's frame to the page that setFrameObject builds. Both
 * methods choose a page from the media type that trouveType returns, and the two mappings must
 * stay identical so the reuse check compares against the right page. The other methods turn ID
 * field values into sorting text, rebuild ID data for media items and report orphan ID folders,
 * find inherited or owning schedule elements, and build or replace video thumbnails, either
 * locally or through the server request generic(112, ...).
 */
using DevExpress.Xpf.Bars;
using Google.Apis.Download;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Timers;
using System.Windows.Controls;
using QuaviZo.BraraLinService;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    /// 

    public partial class App : System.Windows.Application
    {

        /// <summary>
        /// Calls updateParams on each open properties page held in the wProperties fields. A null
        /// field means that page is not open, and it is skipped. openProperties calls this before
        /// its reuse check, so open pages are refreshed even when no new page is built.
        /// </summary>
        public void updateW()
        {
            // doNotUpdate suppresses exactly one refresh. The call that finds it true only clears
            // it, and the next call refreshes again. Whoever sets it must expect the very next
            // updateW, from any caller, to be the one skipped.
            if (doNotUpdate)
            {
                doNotUpdate = false;
            }
            else
            {
                if (wPropertiesSEILDesign != null)
                {
                    wPropertiesSEILDesign.updateParams();
                }
                if (wPropertiesSEILPPT != null)
                {
                    wPropertiesSEILPPT.updateParams();
                }
                if (wPropertiesSEILQuestion != null)
                {
                    wPropertiesSEILQuestion.updateParams();
                }
                if (wPropertiesSEILCinema != null)
                {
                    wPropertiesSEILCinema.updateParams();
                }
                if (wPropertiesSEILExcel != null)
                {
                    wPropertiesSEILExcel.updateParams();
                }
                if (wPropertiesSEILPage != null)
                {
                    wPropertiesSEILPage.updateParams();
                }
                if (wPropertiesSEILDirectory != null)
                {
                    wPropertiesSEILDirectory.updateParams();
                }
                if (wPropertiesSEILImage != null)
                {
                    wPropertiesSEILImage.updateParams();
                }
                if (wPropertiesSEILPDF != null)
                {
                    wPropertiesSEILPDF.updateParams();
                }
                if (wPropertiesSEILMeteo != null)
                {
                    wPropertiesSEILMeteo.updateParams();
                }
                if (wPropertiesSEILRSS != null)
                {
                    wPropertiesSEILRSS.updateParams();
                }
                if (wPropertiesSEILBDD != null)
                {
                    wPropertiesSEILBDD.updateParams();
                }
                if (wPropertiesSEILURL != null)
                {
                    wPropertiesSEILURL.updateParams();
                }
                if (wPropertiesSEILGroupe != null)
                {
                    wPropertiesSEILGroupe.updateParams();
                }

                // The video page's updateParams is the only one called with an argument, false.
                if (wPropertiesSEILVideo != null)
                {
                    wPropertiesSEILVideo.updateParams(false);
                }
                if (wPropertiesSEILCommande != null)
                {
                }
                if (wPropertiesSEILCommandeMZStart != null)
                {
                }
                if (wPropertiesSEILCommandeMZBackStart != null)
                {
                }
                if (wPropertiesSEILCommandeOVMZStart != null)
                {
                }
                if (wPropertiesSEILXMLCommand != null)
                {
                }

                if (wPropertiesSchedule != null)
                {
                    wPropertiesSchedule.updateParams();
                }
                if (wPropertiesScheduleLevel != null)
                {
                }


            }
        }

        /// <summary>
        /// Shows the properties page numbered num for sender. num selects the page kind and sender
        /// carries the object: an SEItem for 2; a MediaItems for 4, 5, 11, 12 and 16; a schedule
        /// level number for 7; a pointW for 15.
        /// </summary>
        public void openProperties(int num, int mode, object? sender, int appel)
        {
            // Without the docked properties panel there is nowhere to navigate. If the ID
            // parameters window is open, the request goes to gereIDParametersWindow instead.
            // Otherwise the only action left is opening the page editor for a media item of type
            // 4, and every other request is dropped here.
            if(wTELREVEXProperties == null)
            {
                if (wIDParametersWindow != null)
                {
                    gereIDParametersWindow(num, sender!);
                }
                else
                {
                    if (sender is sources.MediaItems mi)
                    {
                        if (mi.type == 4)
                        {
                            openPageEdit(1, "", true, mi.compteur,true);
                        }
                    }
                }
                return;
            }

            // A closed panel is listed in ClosedPanels. Restoring it first makes the page
            // navigated to below visible. The null and Count tests only guard the Contains call.
            if (W1.DemoDockContainer.ClosedPanels!=null && W1.DemoDockContainer.ClosedPanels.Count > 0)
            {
                if (W1.DemoDockContainer.ClosedPanels.Contains(wTELREVEXProperties))
                {
                    W1.DemoDockContainer.DockController.Restore(wTELREVEXProperties);
                }
            }

            // The flag is cleared and open pages are refreshed before the reuse check, so the page
            // already shown reloads its values even when the method returns early below. If
            // doNotUpdate was set, this updateW call consumes it and nothing is refreshed.
            nePasAfficherLesProprietes = false;
            updateW();

            // The reuse check runs only when the requested page number matches the one shown, and
            // never for page 0. Each branch returns when the open page of the kind setFrameObject
            // would build already holds the same object (compared with ==), so that page and its
            // state are not rebuilt. Falling through every branch means a new page is built.
            if (wTELREVEXProperties.numEcranParam == num && num!=0)
            {
                if (num == 2)
                {
                    //test if the window can be reused
                    if (sender is sources.SEItem sei)
                    {
                        // The schedule item type picks the page kind, as in setFrameObject.
                        // typeSEI 2 has no case here, so group pages are always rebuilt.
                        switch (sei.typeSEI)
                        {

                            case 0:
                                if (wPropertiesSEILDesign != null)
                                {
                                    if (wPropertiesSEILDesign.sei == sei) return;
                                }
                                break;
                            // For a media-backed schedule item, the page depends on the type that
                            // trouveType gives for the linked media item. normal stays true in
                            // three cases: types 4 and 6, any type without a branch, and a null
                            // media item. In all of them the video page is the one compared.
                            case 1:
                                bool normal = true;
                                MediaItems? mi = mil[sei.MediaItemID];
                                if (mi != null)
                                {
                                    int tp = trouveType(mi.name, mi.subtype);
                                    if (tp == 0)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILImage != null)
                                        {
                                            if (wPropertiesSEILImage.sei == sei) return;
                                        }
                                    }
                                    if (tp == 3)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILURL != null)
                                        {
                                            if (wPropertiesSEILURL.sei == sei) return;
                                        }
                                    }
                                    if (tp == 4 || tp==6)
                                    {
                                        normal = true;
                                    }
                                    if (tp == 5)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILPDF != null)
                                        {
                                            if (wPropertiesSEILPDF.sei == sei) return;
                                        }
                                    }
                                    if (tp == 7)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILPPT != null)
                                        {
                                            if (wPropertiesSEILPPT.sei == sei) return;
                                        }
                                    }
                                    if (tp == 8)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILQuestion != null)
                                        {
                                            if (wPropertiesSEILQuestion.sei == sei) return;
                                        }
                                    }
                                    if (tp == 9)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILCinema != null)
                                        {
                                            if (wPropertiesSEILCinema.sei == sei) return;
                                        }
                                    }
                                    if (tp == 10)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILExcel != null)
                                        {
                                            if (wPropertiesSEILExcel.sei == sei) return;
                                        }
                                    }
                                    if (tp == 11)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILMeteo != null)
                                        {
                                            if (wPropertiesSEILMeteo.sei == sei) return;
                                        }
                                    }
                                    if (tp == 12)
                                    {
                                        normal = false;
                                        if (wPropertiesSEILRSS != null)
                                        {
                                            if (wPropertiesSEILRSS.sei == sei) return;
                                        }
                                    }
                                }
                                if (normal)
                                {
                                    if (wPropertiesSEILVideo != null)
                                    {
                                        if (wPropertiesSEILVideo.sei == sei) return;
                                    }
                                }
                                break;
                            // For a command schedule item, the page is chosen from the full media
                            // item name, split at its last dot into a base name and an extension.
                            // For example, "Cmd\MultiZone Start.xml" gives the base "Cmd\MultiZone
                            // Start" and ext "xml".
                            case 3:
                                bool normal2 = true;
                                string newMediaItemName = "";
                                string ext = "";
                                MediaItems? tmpmi = mil[sei.MediaItemID];
                                if (tmpmi != null)
                                {
                                    bool ok2 = false;
                                    newMediaItemName = getFullMediaItemName(tmpmi.compteur, tmpmi.name, ref ok2, 0, 0, null);
                                    // If the name has no dot, i2 is -1. The name is then kept
                                    // whole and ext stays empty.
                                    int i2 = newMediaItemName.LastIndexOf(".");
                                    if (i2 != -1)
                                    {
                                        ext = newMediaItemName.Substring(i2 + 1);
                                        newMediaItemName = newMediaItemName.Substring(0, i2);
                                    }
                                }
                                // The text "Overlay\MultiZone Start" includes "MultiZone Start",
                                // so it is tested first; otherwise an overlay name would also
                                // satisfy the plain MultiZone test. The name tests come before the
                                // extension test, so a name that matches one of them uses that
                                // page even with an xml extension.
                                if (stringContains(newMediaItemName, "Overlay\\MultiZone Start"))
                                {
                                    normal2 = false;
                                    if (wPropertiesSEILCommandeOVMZStart != null)
                                    {
                                        if (wPropertiesSEILCommandeOVMZStart.sei == sei) return;
                                    }
                                }
                                else if (stringContains(newMediaItemName, "MZ Background Start"))
                                {
                                    normal2 = false;
                                    if (wPropertiesSEILCommandeMZBackStart != null)
                                    {
                                        if (wPropertiesSEILCommandeMZBackStart.sei == sei) return;
                                    }
                                }
                                else if (stringContains(newMediaItemName, "MultiZone Start"))
                                {
                                    normal2 = false;
                                    if (wPropertiesSEILCommandeMZStart != null)
                                    {
                                        if (wPropertiesSEILCommandeMZStart.sei == sei) return;
                                    }
                                }
                                else if (String.Compare("xml", ext, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    normal2 = false;
                                    if (stringContains(newMediaItemName, "Database conditional2 start"))
                                    {
                                        if (wPropertiesSEILXMLCommand2 != null)
                                        {
                                            if (wPropertiesSEILXMLCommand2.sei == sei) return;
                                        }
                                    }
                                    else
                                    {
                                        if (wPropertiesSEILXMLCommand != null)
                                        {
                                            if (wPropertiesSEILXMLCommand.sei == sei) return;
                                        }
                                    }
                                }

                                // normal2 stays true for every name that matched none of the tests
                                // above, including the empty name left by a null media item. In
                                // that case the generic command page is compared.
                                if (normal2)
                                {
                                    if (wPropertiesSEILCommande != null)
                                    {
                                        if (wPropertiesSEILCommande.sei == sei) return;
                                    }
                                }

                                break;
                            case 4:
                                if (wPropertiesSEILPage != null)
                                {
                                    if (wPropertiesSEILPage.sei == sei) return;
                                }
                                break;
                            case 5:
                                if (wPropertiesSEILBDD != null)
                                {
                                    if (wPropertiesSEILBDD.sei == sei) return;
                                }
                                break;
                        }
                        
                    }
                }
                //for a modifying Window like SEILDesign we avoid recreating a window
                if (num == 4)
                {
                    bool normal = true;
                    MediaItems? mi = sender as MediaItems;
                    if (mi != null)
                    {
                        int tp= trouveType(mi.name, mi.subtype);
                        if (tp == 0)
                        {
                            normal = false;
                            if (wPropertiesSEILImage != null)
                            {
                                if ((wPropertiesSEILImage.sei == null) && (wPropertiesSEILImage.mei == mi)) return;
                            }
                        }
                        if (tp == 3)
                        {
                            normal = false;
                            if (wPropertiesSEILURL != null)
                            {
                                if ((wPropertiesSEILURL.sei == null) && (wPropertiesSEILURL.mei == mi)) return;
                            }
                        }

                        if (tp == 4 || tp == 6)
                        {
                            normal = true;
                        }
                        if (tp == 5)
                        {
                            normal = false;
                            if (wPropertiesSEILPDF != null)
                            {
                                if ((wPropertiesSEILPDF.sei == null) && (wPropertiesSEILPDF.mei == mi)) return;
                            }
                        }
                        if (tp == 7)
                        {
                            normal = false;
                            if (wPropertiesSEILPPT != null)
                            {
                                if ((wPropertiesSEILPPT.sei == null) && (wPropertiesSEILPPT.mei == mi)) return;
                            }
                        }
                        if (tp == 8)
                        {
                            normal = false;
                            if (wPropertiesSEILQuestion != null)
                            {
                                if ((wPropertiesSEILQuestion.sei == null) && (wPropertiesSEILQuestion.mei == mi)) return;
                            }
                        }
                        if (tp == 9)
                        {
                            normal = false;
                            if (wPropertiesSEILCinema != null)
                            {
                                if ((wPropertiesSEILCinema.sei == null) && (wPropertiesSEILCinema.mei == mi)) return;
                            }
                        }
                        if (tp == 10)
                        {
                            normal = false;
                            if (wPropertiesSEILExcel != null)
                            {
                                if ((wPropertiesSEILExcel.sei == null) && (wPropertiesSEILExcel.mei == mi)) return;
                            }
                        }
                        if (tp == 11)
                        {
                            normal = false;
                            if (wPropertiesSEILMeteo != null)
                            {
                                if ((wPropertiesSEILMeteo.sei == null) && (wPropertiesSEILMeteo.mei == mi)) return;
                            }
                        }
                        if (tp == 12)
                        {
                            normal = false;
                            if (wPropertiesSEILRSS != null)
                            {
                                if ((wPropertiesSEILRSS.sei == null) && (wPropertiesSEILRSS.mei == mi)) return;
                            }

                        }

                    }
                    if (normal)
                    {
                        if (wPropertiesSEILVideo != null)
                        {
                            if ((wPropertiesSEILVideo.sei == null && (wPropertiesSEILVideo.mei == mi))) return;
                        }
                    }
                }
                // Pages 5 and 11 apply the same test (sei null and same mei) to the design page
                // and the page editor.
                if (num == 5)
                {
                    MediaItems? mi = sender as MediaItems;
                    if (mi != null)
                    {
                        if (wPropertiesSEILDesign != null)
                        {
                            if ((wPropertiesSEILDesign.sei == null && (wPropertiesSEILDesign.mei == mi))) return;
                        }
                    }
                }
                if(num == 11)
                {
                    MediaItems? mi = sender as MediaItems;
                    if (mi != null)
                    {
                        if (wPropertiesSEILPage != null)
                        {
                            if ((wPropertiesSEILPage.sei == null && (wPropertiesSEILPage.mei == mi))) return;
                        }
                    }
                }
                // The directory page (12) and the BDD page (16) compare mei only, without checking
                // sei.
                if(num == 12)
                {
                    MediaItems? mi = sender as MediaItems;
                    if (mi != null)
                    {
                        if (wPropertiesSEILDirectory != null)
                        {
                            if ((wPropertiesSEILDirectory.mei == mi)) return;
                        }
                    }
                }
                // For page 15 the sender is a pointW, and the node page is reused when its sel is
                // the same instance.
                if(num == 15)
                {
                    pointW? pw = sender as pointW;
                    if (pw != null)
                    {
                        if (wPropertiesWFNode != null)
                        {
                            if (wPropertiesWFNode.sel == pw) return;
                        }
                    }
                }
                if (num == 16)
                {
                    MediaItems? mi = sender as MediaItems;
                    if (mi != null)
                    {
                        if (wPropertiesSEILBDD != null)
                        {
                            if (wPropertiesSEILBDD.mei == mi) return;
                        }
                    }
                }
                // For page 7 the sender is the schedule level number, which is looked up in sll. A
                // sender that is not a boxed int, or a lookup that throws, lands in the empty
                // catch, and the page is rebuilt.
                if (num == 7)
                {
                    try
                    {
                        int slnum = (int)sender;
                        ScheduleLevels? sl = sll[slnum];
                        if (sl != null)
                        {
                            if (wPropertiesScheduleLevel != null)
                            {
                                if (wPropertiesScheduleLevel.SL == sl) return;
                            }
                        }
                    }catch
                    {

                    }
                }
                
            }

            // Both the panel and SEMode keep the shown object and page number. They are set before
            // navigating, because setFrameObject reads wTELREVEXProperties.objectEcranParam and
            // not its sender argument.
            wTELREVEXProperties.objectEcranParam = sender;
            wTELREVEXProperties.numEcranParam = num;
            SEMode.objectEcranParam = sender;
            SEMode.numEcranParam = num;

            // setFrameObject builds a new page object every time this line is reached, and the
            // frame navigates to it.
            wTELREVEXProperties.FrameParameter.Navigate(setFrameObject(num, sender));
        }

        /// <summary>
        /// Builds the page object for page number num. Pages 2 and 4 take their object from
        /// wTELREVEXProperties.objectEcranParam, pages 1 and 15 use sender, and the others
        /// construct their page without an argument. A number without a branch, or a branch whose
        /// permission check fails, ends at PropertiesNothing.
        /// </summary>
        public object setFrameObject(int num, object? sender)
        {
            if (num == 0)
            {
                return new PropertiesNothing();
            }
            else if (num == 1)
            {
                // Page 1 requires autoriseSElement(0, null) to be true; when it is false, the
                // method falls through to PropertiesNothing. An open wtimeBlockWindow is handed
                // the same element, and a sender that is not an SElement is passed as null.
                if (autoriseSElement(0, null))
                {
                    if (wtimeBlockWindow != null)
                    {
                        wtimeBlockWindow.setSE(sender as SElement);
                    }

                    return new PropertiesSE();
                }
            }
            else if (num == 2)
            {
                // An object that is not an SEItem, or a typeSEI outside 0 to 5, ends at the
                // PropertiesSE page at the end of this branch.
                SEItem? se = wTELREVEXProperties.objectEcranParam as SEItem;
                if (se != null)
                {
                    switch (se.typeSEI)
                    {
                        case 0:
                            return new PropertiesSEILDesign();
                        case 1:
                            // This uses the same type-to-page mapping as the reuse check in
                            // openProperties: 0 image, 3 URL, 5 PDF, 7 PPT, 8 question, 9 cinema,
                            // 10 Excel, 11 meteo, 12 RSS. Types 4 and 6, any other type, and a
                            // null media item all reach the video page below.
                            MediaItems? mi = mil[se.MediaItemID];
                            if (mi != null)
                            {
                                int tp = trouveType(mi.name, mi.subtype);
                                if (tp == 0)
                                {
                                    return new PropertiesSEILImage();
                                }
                                if (tp == 3)
                                {
                                    return new PropertiesSEILURL();
                                }
                                if (tp == 4 || tp==6)
                                {
                                }
                                if (tp == 5)
                                {
                                    return new PropertiesSEILPDF();
                                }
                                if (tp == 7)
                                {
                                    return new PropertiesSEILPPT();
                                }
                                if (tp == 8)
                                {
                                    return new PropertiesSEILQuestion();
                                }
                                if (tp == 9)
                                {
                                    return new PropertiesSEILCinema();
                                }
                                if (tp == 10)
                                {
                                    return new PropertiesSEILExcel();
                                }
                                if (tp == 11)
                                {
                                    return new PropertiesSEILMeteo();
                                }
                                if (tp == 12)
                                {
                                    return new PropertiesSEILRSS();
                                }
                            }

                            //Protection contre les heap corruption
                            if (wPropertiesSEILVideo != null)
                            {
                                // closeVLC on the open video page runs before its replacement is
                                // constructed. The old page reference is left as it is here.
                                wPropertiesSEILVideo.closeVLC();

                            }

                            return new PropertiesSEILVideo1();
                        case 2:
                            return new PropertiesSEILGroupe();
                        case 3:
                            string newMediaItemName = "";
                            string ext = "";

                            MediaItems? tmpmi = mil[se.MediaItemID];
                            if(tmpmi!=null)
                            {
                                bool ok2 = false;
                                newMediaItemName = getFullMediaItemName(tmpmi.compteur, tmpmi.name, ref ok2, 0, 0, null);
                                int i2 = newMediaItemName.LastIndexOf(".");
                                if (i2 != -1)
                                {
                                    ext = newMediaItemName.Substring(i2 + 1);
                                    newMediaItemName = newMediaItemName.Substring(0, i2);
                                }
                            }

                            // The order is the same as in openProperties: the overlay name comes
                            // first because it includes "MultiZone Start". A "Database
                            // conditional2 start" name without an xml extension skips both XML
                            // pages and gets the generic command page.
                            if (stringContains(newMediaItemName, "Overlay\\MultiZone Start"))
                            {
                                return new PropertiesSEILCommandeOVMZStart();
                            }
                            if (stringContains(newMediaItemName, "MZ Background Start"))
                            {
                                return new PropertiesSEILCommandeMZBackStart();
                            }
                            if (stringContains(newMediaItemName, "MultiZone Start"))
                            {
                                return new PropertiesSEILCommandeMZStart();
                            }
                            if (stringContains(newMediaItemName, "Database conditional2 start"))
                            {
                                if(String.Compare("xml", ext, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    return new PropertiesSEILXMLCommand2();
                                }
                            }
                            else
                            {

                                if (String.Compare("xml", ext, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    return new PropertiesSEILXMLCommand();
                                }
                            }
                            return new PropertiesSEILCommande();
                        case 4:
                            return new PropertiesSEILPage();
                        case 5:
                            return new PropertiesSEILBDD();
                    }
                }
                return new PropertiesSE();
            }
            else if (num == 3)
            {
                return new PropertiesSchedule();
            }
            else if (num == 4)
            {
                MediaItems? mi;
                // Page 4 accepts either an SEItem, using its linked media item, or a MediaItems
                // itself. The type mapping then matches the one in page 2, case 1.
                SEItem? se = wTELREVEXProperties.objectEcranParam as SEItem;
                if (se != null)
                {
                    mi = mil[se.MediaItemID];
                }
                else
                {
                    mi = wTELREVEXProperties.objectEcranParam as MediaItems;
                }
                if (mi != null)
                {
                    int tp = trouveType(mi.name, mi.subtype);
                    if (tp == 0)
                    {
                        return new PropertiesSEILImage();
                    }
                    if (tp == 3)
                    {
                        return new PropertiesSEILURL();
                    }
                    if (tp == 4 || tp == 6)
                    {
                    }
                    if (tp == 5)
                    {
                        return new PropertiesSEILPDF();
                    }
                    if (tp == 7)
                    {
                        return new PropertiesSEILPPT();
                    }
                    if (tp == 8)
                    {
                        return new PropertiesSEILQuestion();
                    }
                    if (tp == 9)
                    {
                        return new PropertiesSEILCinema();
                    }
                    if (tp == 10)
                    {
                        return new PropertiesSEILExcel();
                    }
                    if (tp == 11)
                    {
                        return new PropertiesSEILMeteo();
                    }
                    if (tp == 12)
                    {
                        return new PropertiesSEILRSS();
                    }
                }
                //Protection contre les heap corruption
                if (wPropertiesSEILVideo != null)
                {
                    wPropertiesSEILVideo.closeVLC();

                }
                return new PropertiesSEILVideo1();
            }
            else if (num == 5)
            {
                return new PropertiesSEILDesign();
            }
            else if (num == 6)
            {
                return new PropertiesSEILCommande();
            }
            else if (num == 7)
            {
                // Page 7 requires autorise(16, false) to be true; without it the panel shows
                // PropertiesNothing.
                if (autorise(16,false))
                {
                    return new PropertiesScheduleLevel();
                }

            }
            else if (num == 9)
            {
                return new PropertiesPlayerPCLocal();
            }
            else if (num == 10)
            {
                return new PropertiesSEILGroupe();
            }
            else if (num == 11)
            {
                return new PropertiesSEILPage();
            }
            else if(num == 12)
            {
                return new PropertiesSEILDirectory();
            }
            else if(num == 14)
            {
                return new PropertiesPlayerPC();
            }
            else if(num == 15)
            {
                // The node page is the only one that receives sender through its constructor.
                return new PropertiesWFNode(sender);
            }
            else if (num == 16)
            {
                return new PropertiesSEILBDD();
            }

            // Reached by numbers with no branch, such as 8 and 13, and by pages 1 and 7 when
            // permission is refused.
            return new PropertiesNothing();
        }

        /// <summary>
        /// Turns the filled fields of an ID record into sorting text, one "field name,value" line
        /// per field, each ending in "\r\n". The media item mi supplies the created and modified
        /// dates for field types 11 and 12. A field with no value adds nothing. An exception stops
        /// the scan and is logged, and the text built so far is returned.
        /// </summary>
        public string sauveIDPourTri(IDRens newID, MediaItems mi)
        {
            string s = "";
            try
            {
                // A missing or empty record, or one with numIDRens 0, returns null rather than an
                // empty string, so callers must test for null.
                if (newID == null || newID._lid.Count == 0) return null;
                if (newID.numIDRens == 0) return null;


                for(int i = 0; i < newID._lid.Count; i++)
                {
                    IDRensItem idt = newID._lid[i];
                    // Types 39 to 59 hold a single choice. _rensNum is matched against each
                    // entry's _compteur in the field's own list, and that entry's _Nom is written.
                    // Example: _rensNum 4 and an entry with _compteur 4 named "North" give
                    // "Zone,North" for a field named Zone. When nothing matches, nothing is
                    // written.
                    if(idt._champs._typeChamp >= 39 && idt._champs._typeChamp <= 59)
                    {
                        if(idt._champs!=null && idt._champs._listeDef != null && idt._champs._listeDef._m_RensListe != null)
                        {
                            for (int j = 0; j < idt._champs._listeDef._m_RensListe.Count; j++)
                            {
                                if (idt._champs._listeDef._m_RensListe[j]._compteur == idt._rensNum)
                                {
                                    s = s + idt._champs._nomChamp + "," + idt.champs._listeDef._m_RensListe[j]._Nom + "\r\n";
                                    break;
                                   
                                }
                            }
                        }
                    }
                    else if (idt._champs._typeChamp > 100 && idt._champs._typeChamp < 140)
                    {
                        // The type selects the shared definition: type 101 uses index 0, and type
                        // 103 uses index 2.
                        int num = idt._champs._typeChamp - 101;
                        if(idt.rensListeStrings != null && idt.rensListeStrings.Count > 0)
                        {
                            s = s + idt._champs._nomChamp;
                            try
                            {
                                if (num <= TELREVEX.telrevex.m_RensListeDef.Count)
                                {
                                    RensListeDef def = TELREVEX.telrevex.m_RensListeDef[num];
                                    int num1 = def._m_RensListe.Count;
                                    for(int x = 0; x < idt.rensListeStrings.Count; x++)
                                    {
                                        // Each stored string is parsed as an entry number. With
                                        // entries 5 "Red" and 9 "Blue" and strings "5" and "9",
                                        // the line reads "Colour,Red,Blue". A string that is not a
                                        // number throws, the inner catch ends the value list, and
                                        // the names found so far stay on the line.
                                        int iRens = int.Parse(idt.rensListeStrings[x]);
                                        for (int j = 0; j < num1; j++)
                                        {
                                            if (def._m_RensListe[j]._compteur == iRens)
                                            {
                                                s = s + "," + def._m_RensListe[j]._Nom;
                                                break;

                                            }
                                        }
                                    }
                                }
                            }catch
                            {

                            }
                            // The line break is added after the catch. The field line is therefore
                            // ended even when the lookup failed, and the field name is written
                            // even when no value matched.
                            s += "\r\n";
                        }
                    }
                    else
                    {
                        // Every other type is handled here: 0, 4 and 8 are text, 5 is a date, and
                        // 11 and 12 come from the media item. The rest, including 60 to 100 and
                        // 140 upward, write _rensNum unless it is 0.
                        switch (idt._champs._typeChamp)
                        {
                            case 0:
                            case 4:
                            case 8:
                                if (idt._rensString != null && idt._rensString != "")
                                {
                                    s = s + idt._champs._nomChamp + "," + idt._rensString + "\r\n";
                                }
                                break;

                            default:
                                if (idt._rensNum != 0) s = s + idt._champs._nomChamp + "," + idt._rensNum.ToString() + "\r\n";
                                break;

                            case 5:
                                // The fixed DateTime built here marks an unset date, and a value
                                // equal to it writes nothing. Types 11 and 12 test the media
                                // item's dates against the same value.
                                DateTime dd = new DateTime(1900, 1, 1);
                                if (idt._rensDate != dd)
                                {
                                    // When the hour and minute are both zero (seconds are not
                                    // checked), only the day is printed, as dd/MM/yyyy with
                                    // literal slashes. Otherwise DateTime.ToString() uses the
                                    // current culture's full format.
                                    if (idt._rensDate.Hour == 0 && idt._rensDate.Minute == 0)
                                    {
                                        s = s + idt._champs._nomChamp + "," + idt._rensDate.ToString("dd'/'MM'/'yyyy") + "\r\n";
                                    }
                                    else
                                    {
                                        s = s + idt._champs._nomChamp + "," + idt._rensDate.ToString() + "\r\n";
                                    }
                                }
                                break;

                            // Types 11 and 12 ignore the record's own value. They write mi.created
                            // or mi.lastModified, both labelled with TELREVEX.getMessage(860).
                            case 11:
                                DateTime dd2 = new DateTime(1900, 1, 1);
                                if (mi.created != dd2)
                                {
                                    s = s + TELREVEX.getMessage(860) + "," + mi.created.ToString() + "\r\n";
                                }
                                break;

                            case 12:
                                DateTime dd3 = new DateTime(1900, 1, 1);
                                if (mi.lastModified != dd3)
                                {
                                    s = s + TELREVEX.getMessage(860) + "," + mi.lastModified.ToString() + "\r\n";
                                }
                                break;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                TELREVEX.AjouteDebug("sauveID ERROR:" + ex.Message);

            }
            return s;
        }

        /// <summary>
        /// Rebuilds the ID data and sorting file of every media item of type 1 with dirType 0.
        /// Afterwards it reports every existing folder under BraraLinDir\IDs whose number matched
        /// no rebuilt item.
        /// </summary>
        public void rebuildShandraDir()
        {
            // prevList maps each existing folder number to whether a rebuilt item claimed it.
            // Every entry starts false.
            Dictionary<int, bool> prevList = new Dictionary<int, bool>();
            int nbr2 = 0;
            string dir2 = TELREVEX.BraraLinDir + "\\IDs";
            if (!Directory.Exists(dir2))
            {
                try
                {
                    Directory.CreateDirectory(dir2);
                }catch
                {
                    TELREVEX.AjouteDebug("rebuildShandraDir error");
                }
            }
            // Every subfolder name must be a plain integer: Int32.Parse throws on any other name,
            // and this part is outside the try, so the exception leaves the method. Names such as
            // "7" and "07" both parse to 7, and the second Add then throws.
            string[] names = Directory.GetDirectories(dir2);
            foreach (string ss in names)
            {
                int ll = dir2.Length;
                // The folder number is the text after dir2 and its separator. With dir2
                // "D:\Data\IDs" and the folder "D:\Data\IDs\42", sn is "42".
                string sn = ss.Substring(ll + 1);
                int num = Int32.Parse(sn);
                prevList.Add(num, false);
                nbr2++;
            }

            try
            {
                if (mil != null && mil.Count > 0)
                {
                    int n1 = 0;
                    foreach (int k in mil.Keys)
                    {

                        if (mil[k].type == 1 && mil[k].dirType == 0)
                        {
                            n1++;
                            MediaItems mmi = mil[k];
                            // The status text shows the dictionary key over the total item count,
                            // not a running position, so the numbers need not rise by one.
                            W1.statusBox.Content = mmi.name + " " + k.ToString() + "/" + mil.Count.ToString();
                            IDRens newID = chargeID(mmi);
                            IDRens testID = new IDRens();
                            // chargeID loads the record. A serialize and deserialize round trip
                            // through TELREVEX produces testID, a second object with the same
                            // content, and sauveID receives both records along with the item.
                            string test = TELREVEX.SerializeObject(newID);
                            testID = TELREVEX.DeserializeObjectString(test, testID) as IDRens;
                            sauveID(newID, testID, mmi);
                            string sautreName = "";
                            // A non-empty RTF description is converted to plain text through an
                            // RTFBox. The result is passed to sauveFichePourTri with the item and
                            // its record.
                            if (mmi.descriptionRTF != null && mmi.descriptionRTF != "")
                            {
                                var RTWriter = new RTFEditor.RTFBox();
                                RTWriter.SetRTF(mmi.descriptionRTF);
                                sautreName = RTWriter.text;
                            }

                            sauveFichePourTri(mmi, newID, sautreName);

                            // Marks the folder for this item's compteur as matched. Items that
                            // have no folder yet are not added to prevList.
                            if (prevList.ContainsKey(mmi.compteur))
                            {
                                prevList[mmi.compteur] = true;
                            }

                            DoEvents();

                        }


                    }
                }
            }catch(Exception ex2)
            {
                // One try covers the whole loop, so the first failing item stops the rebuild of
                // every later item. The report below still runs, and the folders of those later
                // items show as unmatched.
                TELREVEX.AjouteDebug("rebuildShandraDir error2" + ex2.Message);
            }
            string rsult = "";
            // Folders still marked false are listed, one number per line, in the debug log and a
            // message box. If every folder matched, message 712 is shown instead.
            foreach (int l2 in prevList.Keys)
            {
                if(!prevList[l2])
                {
                    rsult = rsult + l2.ToString() + "\r\n";
                }
            }
            if(rsult != "")
            {
                rsult = "list of MediaItems which don't exist in Database:\r\n" + rsult;
                TELREVEX.AjouteDebug(rsult);
                System.Windows.MessageBox.Show(rsult);
            }
            else System.Windows.MessageBox.Show(TELREVEX.getMessage(712));

        }

        /// <summary>
        /// Searches the master schedule levels for the element, in column colonne, that the given
        /// element inherits from. It searches only when the selected schedule level has heritage 0
        /// and slMaster holds levels. Otherwise, or on any exception (which is logged), it returns
        /// null.
        /// </summary>
        public SElement chercheSElementPourHeritage(SElement se, int colonne)
        {
            try
            {
                ScheduleLevels sl = sll[selectedScheduleLevel];
                if (sl.heritage == 0 && TELREVEX.telrevex.slMaster != null && TELREVEX.telrevex.slMaster.Count > 0)
                {
                    int n = 1;
                    int mci = TELREVEX.telrevex.slMaster.Count;
                    // mci limits the search to the first numLevel master levels when numLevel is
                    // between 1 and the level count; otherwise all levels are searched. Example:
                    // with 5 master levels and numLevel 2, only levels 0 and 1 are searched.
                    if (sl.numLevel > 0 && sl.numLevel <= TELREVEX.telrevex.slMaster.Count)
                    {
                        mci = sl.numLevel;
                    }
                    for (int i = 0; i < mci; i++)
                    {
                        List<Schedule> s = TELREVEX.telrevex.slMaster[i];
                        // getSID picks this level's schedule for the column. A level without one
                        // is skipped and does not advance n.
                        Schedule? s2 = getSID(ref s, colonne);
                        if (s2 != null)
                        {
                            // n counts only the levels that produced a schedule. faitListHB
                            // therefore receives 100 for the first such level, 200 for the second,
                            // and so on.
                            faitListHB(s2, n * 100, false);
                            if (s2.hB.hbl.Count > 0)
                            {
                                for (int j = 0; j < s2.hB.hbl.Count; j++)
                                {
                                    SElement se2 = s2.hB._hbl[j]._se;
                                    // The match is half-open: an element running from 9:00 to
                                    // 10:00 covers a start of 9:00 or 9:30, but not 10:00. The
                                    // first covering element in the first level searched is
                                    // returned.
                                    if (se2._StartTime <= se._StartTime && se2._EndTime > se._StartTime)
                                    {
                                        return se2;
                                    }
                                }
                            }
                            n++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TELREVEX.AjouteDebug("chercheSElementPourHeritage:" + ex.Message);

            }
            return null;
        }

        /// <summary>
        /// Returns the index in TELREVEX.telrevex.sl of the schedule whose sel list holds se,
        /// compared with ==. It returns -1 when sl is null or empty, or when no schedule holds the
        /// element.
        /// </summary>
        public int chercheScheduleFromSElement(SElement se)
        {
            if (TELREVEX.telrevex.sl == null || TELREVEX.telrevex.sl.Count == 0) return -1;
            else
            {
                for (int m = 0; m < TELREVEX.telrevex.sl.Count; m++)
                {
                    Schedule s = TELREVEX.telrevex.sl[m];
                    if (s != null && s.sel.Count > 0)
                    {
                        for (int i = 0; i < s.sel.Count; i++)
                        {
                            if (s.sel[i] == se) return m;
                        }
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the compteur of the first media item, in key enumeration order, whose dirType is
        /// 1 and whose name equals name ignoring case. 0 means none was found, so a real item with
        /// compteur 0 cannot be told apart from a miss.
        /// </summary>
        public int chercheMediaItemsLevel(string name)
        {
            foreach (int k in mil.Keys)
            {
                if (String.Compare(mil[k].name, name, StringComparison.OrdinalIgnoreCase) == 0 && mil[k].dirType == 1)
                {
                    return mil[k].compteur;
                }
            }
            return 0;
        }
        /// <summary>
        /// Derives a video's thumbnail path: a temp folder is inserted before the file name, and
        /// the extension is folded into the name before ".jpg". Example: "C:\Media\clip.mp4" gives
        /// "C:\Media\temp\clip_mp4.jpg", and "clip.mp4" gives "temp\clip_mp4.jpg". Null or empty
        /// input returns an empty string.
        /// </summary>
        public string getVideoThumbnailName(string name)
        {
            if (name == null || name == "") return "";
            string? dirName = "";
            string s = "";
            try
            {
                int n = name.LastIndexOf('\\');
                if (n != -1)
                {
                    dirName = name.Substring(0, n);
                    dirName += "\\temp";
                    s = dirName + "\\" + name.Substring(n + 1);

                    // The dot is searched for in the whole path. A name with no dot makes
                    // Substring throw; the catch swallows the exception, and s is returned as
                    // built so far without the ".jpg" part, for example "C:\Media\temp\clip".
                    n = s.LastIndexOf('.');
                    s = s.Substring(0, n) + "_" + s.Substring(n + 1) + ".jpg";
                }
                else
                {
                    s = "temp\\" + name;
                    n = s.LastIndexOf('.');
                    s = s.Substring(0, n) + "_" + s.Substring(n + 1) + ".jpg";

                }

            }
            catch
            {

            }
            return s;


        }
        /// <summary>
        /// In server mode 1, the response is passed to initBraraLinResponseByte, given v1 134, and
        /// sent through generic(112, ...). In any other mode nothing happens.
        /// </summary>
        public void rebootServer()
        {
            if (TELREVEX.modeServer == 1)
            {
                BraraLinResponseByte response = new BraraLinResponseByte();
                initBraraLinResponseByte(ref response);
                response.v1 = 134;
                generic(112, response);
            }
        }
        /// <summary>
        /// Replaces the thumbnail of media item idO with the JPEG image of media item idT. The
        /// thumbnail name is built from idO's name as in getVideoThumbnailName, and the cached
        /// local copy is deleted. The image is then copied, either by the server (mode 1) or
        /// directly in VideosDir. Any exception ends the method silently through the outer catch.
        /// </summary>
        public void remplaceThumb(int idO, int idT)
        {
            try
            {
                string s;
                string s2 = "";
                // getFullName(idO, true, false) supplies the item's name, and s becomes the same
                // name inside a temp folder.
                string s3 = getFullName(idO, true, false);
                int n = s3.LastIndexOf('\\');
                if (n != -1)
                {
                    s = s3.Substring(0, n);
                    s = s + "\\temp\\" + s3.Substring(n + 1);
                }
                else
                {
                    s = "temp\\" + s3;

                }
                // s2 is set only when the name contains a dot; otherwise it stays empty.
                n = s.LastIndexOf('.');
                if (n != -1)
                {
                    s2 = s.Substring(0, n) + "_" + s.Substring(n + 1) + ".jpg";
                }
                s3 = getFullName(idT, true, false);
                string ext = System.IO.Path.GetExtension(s3);
                // The comparison is exact and case-sensitive, so only a lowercase ".jpg" extension
                // is accepted. Anything else shows message 1947 and stops before any file is
                // touched.
                if (ext != ".jpg")
                {
                    TELREVEXMessageBox(TELREVEX.getMessage(1947));
                    return;
                }
                string s4 = "";
                // s4 is the cached thumbnail in the local user directory. idO 57 gives
                // "thumbnails\57.jpg", or "thumbnails\srvA_57.jpg" when serviceName is "srvA". A
                // failed delete is ignored.
                if (serviceName == "")
                {
                    s4 = TELREVEX.BraraLinLocalUserDirectory + "\\thumbnails\\" + idO.ToString() + System.IO.Path.GetExtension(s2);
                }
                else
                {
                    s4 = TELREVEX.BraraLinLocalUserDirectory + "\\thumbnails\\" + serviceName + "_" + idO.ToString() + System.IO.Path.GetExtension(s2);
                }
                if (File.Exists(s4))
                {
                    try
                    {
                        File.Delete(s4);
                    }
                    catch
                    {

                    }
                }
                // In server mode 1 the copy is requested with v1 41 and v2 0, with s2 as the
                // target and s3 as the source.
                if (TELREVEX.modeServer == 1)
                {
                    BraraLinResponseByte response = new BraraLinResponseByte();
                    initBraraLinResponseByte(ref response);
                    response.v1 = 41;
                    response.v2 = 0;
                    response.s1 = s2;
                    response.s2 = s3;
                    generic(112, response);
                }
                else
                {

                    // Otherwise the source file is copied over the thumbnail in VideosDir. When
                    // the source file is missing, nothing is copied and nothing is shown.
                    string s5 = TELREVEX.VideosDir + "\\" + s3;
                    string s6 = TELREVEX.VideosDir + "\\" + s2;
                    if (File.Exists(s5))
                    {
                        FileInfo fi1 = new FileInfo(s6);
                        // The thumbnail's last-write time is read before File.Copy overwrites the
                        // file and then put back on the copy, so the thumbnail keeps the write
                        // time it had before.
                        DateTime dt = fi1.LastWriteTime;

                        File.Copy(s5, s6, true);
                        fi1 = new FileInfo(s6);
                        fi1.LastWriteTime = dt;
                    }


                }


            }
            catch { }
        }
    }
}
