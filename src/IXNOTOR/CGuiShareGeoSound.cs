/*
 * Runs the popup that shares the geo sound currently open in CGuiGeoSound with chosen contacts and
 * with typed e-mail addresses. Contacts are picked in CGuiUserContactSelector, which is opened on
 * this panel's contact list and calls ContactSelectorSelectDelegate for each pick to add a row;
 * DeleteContact removes rows again. The e-mail text lives in tempEditedEmails and is drawn on each
 * OnGUI pass as an IMGUI text area over the DFGUI textbox. ShareGeoSound collects the user doi of
 * each row, sends the share request with the e-mail text and marks the sound published. The share
 * callback closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnitySlippyMap;

namespace IXNOTOR
{
    public class CGuiShareGeoSound : CGuiDialog
    {
        /// <summary>
        /// Template for one contact row; each picked contact gets its own instance.
        /// </summary>
        public dfControl ContactsListElementPrefab;

        // UI
        private dfPanel mainPanel;
        private dfScrollPanel contactsScrollPanel;

        // CLogic
        CUserContact userContact;

        /// <summary>
        /// Working copy of the e-mail text. It is emptied on open, edited in OnGUI and copied into
        /// the textbox.
        /// </summary>
        string tempEditedEmails;

        public CGuiShareGeoSound()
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
            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
            ListDfButtons[goPanel.name]["ShareButton"] = LabelID.SHARE;
            ListDfButtons[goPanel.name]["SelectButton"] = LabelID.SELECTCONTACTS;
            ListDfButtons[goPanel.name]["ExistingContactsTitle"] = LabelID.EXISTINGCONTACTS;
            ListDfButtons[goPanel.name]["EmailsContactsTitle"] = LabelID.EMAILSCONTACTS;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["Title"] = LabelID.SHAREASOUND;
        }

        public override void Init()
        {
            // DFGUI
            InitLocalization();

            //Logic
            userContact = CUserContact.Instance;

            // UI
            mainPanel = goPanel.GetComponent<dfPanel>();
            contactsScrollPanel = mainPanel.Find<dfScrollPanel>("ContactsScrollPanel");
        }

        /////////////////////////////////////////////////////////////////////
        // Event Handling
        /////////////////////////////////////////////////////////////////////

        public override void DispatchEvent(EVENTS.GameEvent e)
        {
            // Events whose target is another class's name are ignored.
            if (e.target == GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case EVENTS.GameEventType.Open:
                        OpenShareGeoSoundPanel();
                        break;

                    case EVENTS.GameEventType.Close:
                        CloseShareGeoSoundPanel();
                        break;

                    case EVENTS.GameEventType.OpenContactSelector:
                        OpenContactSelector();
                        break;

                    case EVENTS.GameEventType.ShareGeoSound:
                        ShareGeoSound();
                        break;
                    case EVENTS.GameEventType.DeleteContact:
                        // e.control is the delete button inside a contact row.
                        DeleteContact(e.control);
                        break;
                }
            }
        }

        // Supression d'un contact d'un geosound
        private void DeleteContact(dfControl control) 
        {
        // The row is the button's parent. It is taken out of the list and then destroyed, so
        // ShareGeoSound no longer counts it.
        contactsScrollPanel.RemoveControl(control.Parent);
        Destroy(control.Parent.gameObject);
        }

        /////////////////////////////////////////////////////////////////////
        // ContactSelectorCallback
        /////////////////////////////////////////////////////////////////////

        public void OpenContactSelector()
        {
            // This panel's contact list is passed along with both callbacks; picks come back
            // through ContactSelectorSelectDelegate.
            IxnoTor.Instance.GetComponent<CGuiUserContactSelector>().OpenContactSelectorPanel(contactsScrollPanel, ContactSelectorSelectDelegate, ContactSelectorCloseDelegate);
            // The e-mails typed so far are kept while the selector is open.
            tempEditedEmails = mainPanel.Find<dfTextbox>("UserEmailTextbox").Text;
        }

        /// <summary>
        /// Adds one row per picked contact. The row gets its own CDataMonoUser, set from the picked
        /// one, which ShareGeoSound reads later.
        /// </summary>
        public void ContactSelectorSelectDelegate(CDataMonoUser userContact)
        {
            dfPanel control = UnityEngine.Object.Instantiate(ContactsListElementPrefab) as dfPanel;

            control.gameObject.AddComponent<CDataMonoUser>().Init<CDataMonoUser, CDataMonoUser>(userContact);

            contactsScrollPanel.AddControl(control);
            // The width is set after AddControl: it is the list width minus its horizontal scroll
            // padding.
            control.Width = contactsScrollPanel.Width - contactsScrollPanel.ScrollPadding.horizontal;
            control.Find<dfLabel>("ContactLabel").Text = userContact.fullname;
            // Besoin de ça pour le webspirite
            control.Find<dfWebSprite>("avatarfilename").URL = userContact.avatarfilename;
        }

        /// <summary>
        /// Nothing happens when the selector closes; the rows added so far stay in the list.
        /// </summary>
        public void ContactSelectorCloseDelegate()
        {
        }

        private void ShareGeoSound()
        {
            // The sound shared is the one currently shown in CGuiGeoSound, not one chosen in this
            // panel.
            CDataMonoGeoSound geoSoundMono = IxnoTor.Instance.GetComponent<CGuiGeoSound>().CurrentMonoGeoSound;
            Debug.Log("List emails...");

            List<string> userdoi = new List<string>();
            // Each row's CDataMonoUser gives one user doi; an empty list sends an empty array.
            for (int i = 0; i < contactsScrollPanel.Controls.Count; i++)
            {
                CDataMonoUser userContact = contactsScrollPanel.Controls[i].GetComponent<CDataMonoUser>();
                userdoi.Add(userContact.userdoi);
            }
            // The e-mail text is sent as one string, exactly as typed; it is not split here.
            string edittedEmails = mainPanel.Find<dfTextbox>("UserEmailTextbox").Text;
            // The waiting panel stays open until ShareGeoSoundDelegate closes it.
            Globals.waiting.SetWaitingMessage("Envoi des invitations...").OpenWaitingPanel(false);
            CGeoSound.Instance.shareGeoSound(geoSoundMono.doi, userdoi.ToArray(), edittedEmails, ShareGeoSoundDelegate);
            // Published is set to 1 in a separate request sent straight after the share, without
            // waiting for the share's result.
            CGeoSound.Instance.setGeoSoundPublished(geoSoundMono.doi, 1, publishDelegate);
        }

        private void ShareGeoSoundDelegate(String action, Dictionary<string, System.Object> j)
        {
            // The waiting panel closes whatever the result; after an error the share panel stays
            // open and keeps its contents.
            Globals.waiting.ClosePanel();

            if (!guiError.CheckAndDisplayError(action))
            {
                CloseShareGeoSoundPanel();
            }
        }

        private void publishDelegate(string action, Dictionary<string, System.Object> j)
        {
            if (!guiError.CheckAndDisplayError(action))
            {
                // On success the map markers are flagged so they get refreshed.
                IxnoTor.Instance.GetComponent<CGuiGeoSound>().MarkerDirty = true;
            }
        }

        private void OnGUI()
        {
            // The text area is drawn only while the panel is active and no object named ErrorPanel
            // exists, so it is not drawn over an error popup.
            if (goPanel.activeInHierarchy && GameObject.Find("ErrorPanel") == null)
            {
                dfTextbox userEmailTextbox = mainPanel.Find<dfTextbox>("UserEmailTextbox");
                // GUI.TextArea returns the edited text on each pass; storing it back is what keeps
                // the characters the user typed.
                tempEditedEmails = GUI.TextArea(userEmailTextbox.GetScreenRect(), tempEditedEmails);
                // Copied into the DFGUI textbox so that ShareGeoSound and OpenContactSelector read
                // the current text.
                userEmailTextbox.Text = tempEditedEmails;
            }
        }
        
        /////////////////////////////////////////////////////////////////////
        // Popup Status Functions
        /////////////////////////////////////////////////////////////////////

        public void OpenShareGeoSoundPanel()
        {
            // Each open clears the earlier contact rows and empties the e-mail text.
            CGuiDialog.clearScrollPanel(contactsScrollPanel);
            OpenPanel();
            tempEditedEmails = string.Empty;
        }

        public void CloseShareGeoSoundPanel()
        {
            ClosePanel();
        }
    }
}
