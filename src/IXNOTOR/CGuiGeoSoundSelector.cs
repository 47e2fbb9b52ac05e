/*
 * Shows a popup list of geo sounds for the user to pick from: either the user's own sounds or
 * sounds shared with the user that are still pending. Each open call clears the list, resets the
 * mode flags and asks CGeoSound for data. The data comes back through bindUserGeoSound, which
 * copies the paging counts into navigControl and fills the scroll panel from the prefab. A click
 * on a row arrives as a SelectGeoSound event: the row leaves the list, goes to the select callback
 * given at open time, and in pending mode is accepted on the server. Init must run before any open
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
    public class CGuiGeoSoundSelector : CGuiDialog
    {
        // Prefab
        public dfControl GeoSoundsListElementPrefab;

        // UI
        private dfPanel mainPanel;
        private dfScrollPanel geoSoundScrollPanel;

        // CLogic 
        CGeoSound userGeoSound;
        /// <summary>
        /// Called with the picked row's data component; it is null after an open without a caller,
        /// such as the one from the Open event.
        /// </summary>
        private GeoSoundSelectDelegate geoSoundSelectDelegate;
        /// <summary>
        /// If set, CloseGeoSoundSelectorPanel runs it just before the panel closes.
        /// </summary>
        private GeoSoundCloseDelegate geoSoundCloseDelegate;
        /// <summary>
        /// When true and a parent scroll panel is given, a sound whose doi already has a control in
        /// that parent panel is left out of the list.
        /// </summary>
        private Boolean uniqueMode;
        /// <summary>
        /// When true, only sounds for which CUserRights.IsOwner holds are listed.
        /// </summary>
        private Boolean ownerMode;
        /// <summary>
        /// When true, picking a row also sends acceptSharedGeoSound for that sound.
        /// </summary>
        private Boolean pendingMode;
        /// <summary>
        /// The caller's list. It is used only for the duplicate check in unique mode, and null
        /// turns that check off.
        /// </summary>
        private dfScrollPanel parentScrollPanel;

        public CGuiGeoSoundSelector()
            : base()
        {
        }

        /////////////////////////////////////////////////////////////////////
        // DFGUI
        /////////////////////////////////////////////////////////////////////

        private void InitLocalization()
        {
            // Init Dictionary
            currentLanguage[goPanel.name] = Language.fr;
            // Entries are keyed by the panel GameObject's name, which ties these control names to
            // their label IDs.
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["Title"] = LabelID.SOUNDSTITLE;
        }

        /// <summary>
        /// Sets the singleton, the panel and scroll list references and a new navigControl, all of
        /// which the open methods write into.
        /// </summary>
        public override void Init()
        {
            // DFGUI
            InitLocalization();

            //Logic
            userGeoSound = CGeoSound.Instance;

            // UI
            mainPanel = goPanel.GetComponent<dfPanel>();
            geoSoundScrollPanel = mainPanel.Find<dfScrollPanel>("GeoSoundsScrollPanel");
            // These defaults match the plain owner list; each open call sets the flags again.
            uniqueMode = ownerMode = true;
            pendingMode = false;

            // navigControl
            navigControl = new CNavigControl();
        }

        /////////////////////////////////////////////////////////////////////
        // Event Handling
        /////////////////////////////////////////////////////////////////////

        public override void DispatchEvent(EVENTS.GameEvent e)
        {
            // Only events whose target is this class's name are handled; all others are ignored.
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.Open:
                        OpenGeoSoundSelectorPanel();
                        break;

                    case EVENTS.GameEventType.Close:
                        CloseGeoSoundSelectorPanel();
                        break;

                    case EVENTS.GameEventType.SelectGeoSound:
                        // e.control is the button inside a list row; SelectGeoSound reads its data
                        // from the row, which is the button's parent.
                        SelectGeoSound(e.control);
                        break;
                }
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Data ResultBinding 
        /////////////////////////////////////////////////////////////////////

        private void bindUserResources(ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab, Boolean editmode, Boolean ownermode)
        {
            // Nothing is bound when the scroll panel is null.
            if (scrollPanel != null)
            {
                foreach (CDataGeoSound geoSound in geoSounds)
                {
                    // The filters read the mode fields set by the last open call.
                    if (ownerMode && !CUserRights.IsOwner(geoSound)) continue;
                    // Example: with uniqueMode on and a parent list that already holds doi X, X is
                    // skipped here so it can't be picked twice.
                    if (parentScrollPanel != null && uniqueMode && CGuiDialog.SearchGeoSoundControl(parentScrollPanel, geoSound.doi) != null) continue;
                    dfPanel control = UnityEngine.Object.Instantiate(prefab) as dfPanel;

                    // The row carries its CDataGeoSound as a CDataMonoGeoSound component, which
                    // SelectGeoSound later finds on the row.
                    control.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);

                    scrollPanel.AddControl(control);
                    // The width is set after AddControl: it is the panel width minus its
                    // horizontal scroll padding.
                    control.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
                    control.Find<dfLabel>("GeoLabel").Text = geoSound.title;
                }
                // Runs once after all rows are in place, and also when the list came back empty.
                scrollPanel.Reset();
            }
        }

        /// <summary>
        /// Callback for listUserGeoSound. When guiError reports an error for action, nothing is
        /// bound and the list stays empty.
        /// </summary>
        private void bindUserGeoSound(String action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                // The paging counts from the server are kept in navigControl.
                navigControl.nbitem = controlInfo.nbitem;
                navigControl.nbpage = controlInfo.nbpage;
                navigControl.currentpage = controlInfo.currentpage;
                bindUserResources(ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, true, true);
            }
        }

        /// <summary>
        /// Binds the same way as bindUserGeoSound after the same error check.
        /// </summary>
        private void bindPendingSharedGeoSoundWithMe(String action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                navigControl.nbitem = controlInfo.nbitem;
                navigControl.nbpage = controlInfo.nbpage;
                navigControl.currentpage = controlInfo.currentpage;
                bindUserResources(ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab, false, false);
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Events
        /////////////////////////////////////////////////////////////////////

        private void SelectGeoSound(dfControl control)
        {
            // The row, which is the clicked control's parent, holds the data component; if it has
            // none, the click is ignored.
            CDataMonoGeoSound geoSoundMono = control.Parent.GetComponent<CDataMonoGeoSound>();
            if (geoSoundMono != null)
            {
                // The row leaves the list at once, so it can't be picked again while the panel
                // stays open.
                geoSoundScrollPanel.RemoveControl(control.Parent);

                if (geoSoundSelectDelegate != null)
                {
                    geoSoundSelectDelegate(geoSoundMono);
                }

                if (pendingMode)
                {
                    // The accept is sent after the callback has run; its result only goes through
                    // the error check.
                    userGeoSound.acceptSharedGeoSound(geoSoundMono.doi, acceptSharedGeoSoundDelegate);
                }
            }
        }

        private void acceptSharedGeoSoundDelegate(String action, Dictionary<string, System.Object> j)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Popup Status Functions
        /////////////////////////////////////////////////////////////////////

        public void OpenGeoSoundSelectorPanel()
        {
            // Opens with no parent list and no callbacks, so nothing is filtered as a duplicate
            // and no one is told of a pick or a close.
            OpenGeoSoundSelectorPanel(null, null, null);
        }

        // General Popup
        public void OpenGeoSoundSelectorPanel(dfScrollPanel scrollPanel, GeoSoundSelectDelegate selectDelegate, GeoSoundCloseDelegate closeDelegate)
        {
            parentScrollPanel = scrollPanel;
            geoSoundSelectDelegate = selectDelegate;
            geoSoundCloseDelegate = closeDelegate;

            // Rows from an earlier open are cleared before the request, so results don't pile up.
            CGuiDialog.clearScrollPanel(geoSoundScrollPanel);
            // Asks for the first page of up to 200 rows, sorted on geosound_creationdate.
            navigControl.itemperpage = 200;
            navigControl.page = 1;
            navigControl.orderby = "geosound_creationdate";
            uniqueMode = ownerMode = true;
            pendingMode = false;
            // The list fills in when bindUserGeoSound is called back; OpenPanel below shows the
            // panel without waiting for it.
            userGeoSound.listUserGeoSound(ref navigControl, null, bindUserGeoSound);

            OpenPanel();
        }

        public void OpenPendingSharedGeoSoundSelectorPanel()
        {
            // The callbacks of an earlier open are cleared, so they don't fire for this one.
            parentScrollPanel = null;
            geoSoundSelectDelegate = null;
            geoSoundCloseDelegate = null;

            CGuiDialog.clearScrollPanel(geoSoundScrollPanel);
            // Pending mode does no owner or duplicate filtering, and each pick is accepted on the
            // server.
            uniqueMode = ownerMode = false;
            pendingMode = true;

            // The results go through bindUserGeoSound, which also overwrites the navigControl
            // counts.
            userGeoSound.listPendingSharedGeoSoundWithMe(bindUserGeoSound);

            OpenPanel();
        }

        public void CloseGeoSoundSelectorPanel()
        {
            // The close callback runs before the panel itself closes.
            if (geoSoundCloseDelegate != null)
            {
                geoSoundCloseDelegate();
            }
            ClosePanel();
        }

    }
}
