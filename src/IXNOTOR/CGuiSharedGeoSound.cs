/*
 * Shows a paged list of geo sounds shared between the user and others, 20 to a page and sorted on
 * title, with actions on each row. Opening resets paging to page 1 and calls loadData, which asks
 * CGeoSound.listAllSharedGeoSound and gets back bindUserGeoSound. That callback stores the page
 * counts, updates the arrows through UpdateNavigControl and builds one row per sound. Row buttons
 * raise events whose control's parent is the row, which carries a CDataMonoGeoSound. The actions
 * jump to the sound on the map, open the other user's contact card, open the sound panel or accept
 * a pending share. NextPage and PreviousPage change navigControl.page, clear the rows and load
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR
{
    public class CGuiSharedGeoSound : CGuiDialog
    {
        // Prefab
        public dfControl GeoSoundsListElementPrefab;

        // UI
        private dfPanel mainPanel;
        private dfScrollPanel geoSoundScrollPanel;

        // CLogic
        CGeoSound userGeoSound;

        public CGuiSharedGeoSound()
            : base()
        {
        }

        /////////////////////////////////////////////////////////////////////
        // NavigControl
        /////////////////////////////////////////////////////////////////////
        public void NextPage()
        {
            // Example: on page 2 of 3 this moves to page 3 and reloads; on page 3 nothing loads
            // and the next arrow is turned off.
            if (navigControl.page < navigControl.nbpage)
            {
                navigControl.page++;
                // The rows are cleared before the request, so the new page does not add to the old
                // one.
                CGuiDialog.clearScrollPanel(geoSoundScrollPanel);
                loadData();
            }
            else
            {
                nextPage.enabled = false;
            }
        }

        public void PreviousPage()
        {
            // Pages start at 1; on page 1 the previous arrow is turned off.
            if (navigControl.page > 1)
            {
                navigControl.page--;
                CGuiDialog.clearScrollPanel(geoSoundScrollPanel);
                loadData();
            }
            else
            {
                previousPage.enabled = false;
            }
        }

        /////////////////////////////////////////////////////////////////////
        // DFGUI
        /////////////////////////////////////////////////////////////////////

        private void InitLocalization()
        {
            // Init Dictionary
            currentLanguage[goPanel.name] = Language.fr;
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["Title"] = LabelID.SOUNDSTITLE;
        }

        public override void Init()
        {
            // DFGUI
            InitLocalization();

            //Logic
            userGeoSound = CGeoSound.Instance;

            // UI
            mainPanel = goPanel.GetComponent<dfPanel>();
            geoSoundScrollPanel = mainPanel.Find<dfScrollPanel>("GeoSoundsScrollPanel");
            // These navigation fields are used by NextPage, PreviousPage and the bound callback.
            navigPanel  = mainPanel.Find<dfPanel>("Navig");
            nextPage = navigPanel.Find<dfSprite>("NextPage");
            previousPage = navigPanel.Find<dfSprite>("PreviousPage");

            // navigControl
            navigControl = new CNavigControl();
        }

        /////////////////////////////////////////////////////////////////////
        // Event Handling
        /////////////////////////////////////////////////////////////////////

        public override void DispatchEvent(EVENTS.GameEvent e)
        {
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.Open:
                        OpenSharedGeoSoundPanel();
                        break;

                    case EVENTS.GameEventType.Close:
                        CloseSharedGeoSoundPanel();
                        break;

                    case EVENTS.GameEventType.FindLocationOnTheMap:
                        FindLocationOnTheMap(e.control);
                        break;

                    // Accepted for this panel, but no action is taken.
                    case EVENTS.GameEventType.TogglePublished:
                        break;

					case EVENTS.GameEventType.NextPage:
                       	NextPage();
                        break;

                    case EVENTS.GameEventType.PreviousPage:
                        PreviousPage();
                        break;

                    // These two events are accepted and ignored as well.
                    case EVENTS.GameEventType.BrowseMicrophone:
                        break;

                    case EVENTS.GameEventType.ShowChannelInfo:
                        break;

                    case EVENTS.GameEventType.OpenContactPanel:
                        OpenContactPanel(e.control);
                        break;

                    case EVENTS.GameEventType.OpenGeoSoundPanel:
                        OpenGeoSoundPanel(e.control);
                        break;

                    case EVENTS.GameEventType.AcceptSharedGeoSound:
                        AcceptSharedGeoSound(e.control);
                        break;
                }
            }
        }
        /////////////////////////////////////////////////////////////////////
        // OpenGeoSoundPanel
        /////////////////////////////////////////////////////////////////////

        private void OpenGeoSoundPanel(dfControl control)
        {
            // The delegate passed here refreshes this panel's matching row from the sound data it
            // is given.
            IxnoTor.Instance.GetComponent<CGuiGeoSound>().OpenGeoSoundPanel(control, OpenGeoSoundPanelDelegate);
        }

        private void OpenGeoSoundPanelDelegate(CDataGeoSound geoSound)
        {
            // The row is found again by doi, so the list shows the current data; if no row has
            // that doi, UpdateGeoSoundControl does nothing.
            UpdateGeoSoundControl(CGuiDialog.SearchGeoSoundControl(geoSoundScrollPanel, geoSound.doi), geoSound);
        }

        /////////////////////////////////////////////////////////////////////
        // Events
        /////////////////////////////////////////////////////////////////////

        private void FindLocationOnTheMap(dfControl control)
        {
            // The channel is set to private before the map jumps to the sound's coordinates.
            IxnoTor.Instance.GetComponent<CGuiChannelSelector>().SetCurrentChanel(CChannel.PRIVATE);
            CDataMonoGeoSound geoSound = (control.Parent).GetComponent<CDataMonoGeoSound>();
            // JumpToPosition takes the longitude first, then the latitude.
            UnityEngine.GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition( geoSound.longitude, geoSound.latitude);
            ClosePanel();
            // setMarkerDirty runs one second later, after the panel has closed and the map has
            // moved. Invoke finds the method by its name, so renaming setMarkerDirty breaks this
            // call.
            Invoke("setMarkerDirty", 1f);
        }

        public void setMarkerDirty()
        {
            IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
        }

        /////////////////////////////////////////////////////////////////////
        // OpenContactPanel
        /////////////////////////////////////////////////////////////////////

        private void OpenContactPanel(dfControl control)
        {
            CDataMonoGeoSound geoSound = (control.Parent).GetComponent<CDataMonoGeoSound>();
            // The contact is looked up by the doi of the user the sound is shared with.
            CUser.Instance.getUserContact(geoSound.sharedwith_userdoi, OpenContactPanelDelegate);
        }

        private void OpenContactPanelDelegate(List<CDataUser> users)
        {
            // The error is checked under the fixed action name getUserContact.
            if (CError.Instance.IsError("getUserContact"))
            {
                IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("getUserContact");
                return;
            }
            // Only the first user opens a contact panel, since the loop breaks after one; an empty
            // list opens none.
            foreach (CDataUser user in users)
            {
                IxnoTor.Instance.GetComponent<CGuiUserContact>().OpenUserContactPanel(user);
                break;
            }
        }

        /////////////////////////////////////////////////////////////////////
        // Data ResultBinding 
        /////////////////////////////////////////////////////////////////////

        private void bindUserResources(ref List<CDataGeoSound> geoSounds, ref dfScrollPanel scrollPanel, dfControl prefab)
        {
            if (scrollPanel != null)
            {
                // k gives each row a ZOrder equal to its place in the server's order: the first
                // row gets 0, the second gets 1, and so on.
                int k = 0;
                foreach (CDataGeoSound geoSound in geoSounds)
                {
                    dfPanel control = UnityEngine.Object.Instantiate(prefab) as dfPanel;

                    control.gameObject.AddComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);

                    scrollPanel.AddControl(control);
                    control.ZOrder = k;
                    control.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
                    control.Find<dfLabel>("GeoLabel").Text = geoSound.title;
                    control.Find<dfLabel>("GeoAuthor").Text = geoSound.owner;
                    dfButton adduserContactButton = control.Find<dfButton>("AddUserContactButton");
                    // The add-contact button is enabled only for pending shares.
                    adduserContactButton.enabled = geoSound.pending ? true : false;
                    dfPanel sharedWith = control.Find<dfPanel>("SharedWith");
                    // The shared-with panel is shown only for sounds the user shared out, together
                    // with the text of who they went to.
                    if (geoSound.sharedfromme) {
                        sharedWith.enabled = true;
                        control.Find<dfLabel>("SharedWithLabel").Text = geoSound.sharedwith;
                    } else {
                        sharedWith.enabled = false;
                    }
                    k++;
                }
                scrollPanel.Reset();
            }
        }

        private void bindUserGeoSound(String action, List<CDataGeoSound> geoSounds, CNavigControlInfo controlInfo)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                navigControl.nbitem = controlInfo.nbitem;
                // NbPage and CurrentPage are set too, so UpdateNavigControl can set the arrows
                // before the rows are built.
                navigControl.nbpage = NbPage = controlInfo.nbpage;
                navigControl.currentpage = CurrentPage = controlInfo.currentpage;
                UpdateNavigControl();
                bindUserResources(ref geoSounds, ref geoSoundScrollPanel, GeoSoundsListElementPrefab);
                
            }
        }

        private void loadData()
        {
            // navigControl carries the page, page size, order and search text; the results come
            // back to bindUserGeoSound.
            userGeoSound.listAllSharedGeoSound(ref navigControl, bindUserGeoSound);
        }

        /////////////////////////////////////////////////////////////////////
        // AcceptSharedGeoSound
        /////////////////////////////////////////////////////////////////////

        private void AcceptSharedGeoSound(dfControl control)
        {
            // The row is the clicked button's parent; a row with no data component is ignored.
            CDataMonoGeoSound geoSoundMono = control.Parent.GetComponent<CDataMonoGeoSound>();
            if (geoSoundMono != null)
            {
                // The accept button is turned off at once, before the server replies.
                control.enabled = false;
                // Every row with the same userdoi also loses its add-contact button.
                updateControl(geoSoundScrollPanel, geoSoundMono.userdoi);
                // The result only goes through the error check; the list is not reloaded.
                userGeoSound.acceptSharedGeoSound(geoSoundMono.doi, acceptSharedGeoSoundDelegate);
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

        public void OpenSharedGeoSoundPanel()
        {
            clearScrollPanel(geoSoundScrollPanel);
            // Each open starts from page 1 with 20 rows, sorted on geosound_title and with no
            // search text.
            navigControl.itemperpage = 20;
            navigControl.page = 1;
            navigControl.orderby = "geosound_title";
            // The navigation panel is disabled on each open, before the first page loads.
            navigPanel.enabled = false;
            navigControl.searchfor = string.Empty;
            loadData();

            OpenPanel();
        }

        public void CloseSharedGeoSoundPanel()
        {
            ClosePanel();
        }

        private void UpdateGeoSoundControl(dfControl control, CDataGeoSound geoSound)
        {
            // control is null when no row matched the doi.
            if (control != null)
            {
                // The existing data component is set again, so the row keeps its place; its labels
                // and favorite checkbox are then set from the new data.
                control.GetComponent<CDataMonoGeoSound>().Init<CDataGeoSound, CDataMonoGeoSound>(geoSound);
                control.Find<dfLabel>("GeoLabel").Text = geoSound.title;
                control.Find<dfLabel>("GeoAuthor").Text = geoSound.owner;
                // The checkbox is checked when the sound has a non-empty favoriteDoi.
                control.Find<dfCheckbox>("FavoritesCheckbox").IsChecked = !String.IsNullOrEmpty(geoSound.favoriteDoi);
            }
        }

        private void updateControl(dfScrollPanel scrollPanel, string userdoi)
        {
            // Compares the userdoi of each row's data; a row with no AddUserContactButton is
            // skipped.
            for (int k = 0; k < scrollPanel.Controls.Count; k++)
            {
                CDataMonoGeoSound geoSoundMono = scrollPanel.Controls[k].GetComponent<CDataMonoGeoSound>();
                if (geoSoundMono.userdoi == userdoi)
                {
                    dfButton addUserContactButton = scrollPanel.Controls[k].Find<dfButton>("AddUserContactButton");
                    if (addUserContactButton != null)
                    {
                        addUserContactButton.enabled = false;
                    }
                }
            }

        }

    }
}
