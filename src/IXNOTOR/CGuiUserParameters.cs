/*
 * Drives the user parameters dialog. On open it clears the scroll panel and asks CUserParameters
 * for the current values, then builds one row per value from prefabs. On save it reads back the
 * two checkboxes and sends them to the server. Events arrive through DispatchEvent, which acts
 * only on those whose target is this class's name. Init has to run before the panel opens, since
 * it looks up the main and scroll panels that the row builders and UpdateUserParameters use. After
 * a successful save the panel closes and the parameters are reloaded into
 * CUserParameters.CurrentUserParameters.
 */
using EVENTS;
using System.Collections.Generic;
using UnityEngine;

namespace IXNOTOR {

    /// <summary>
    /// Handle all dialogs for Parameters.
    /// </summary>
    public class CGuiUserParameters : CGuiDialog
    {
        /// <summary>
        /// Row templates for one label and value, two label/value pairs, or a label with a
        /// checkbox; each is instantiated as a dfPanel whose children must carry the names the
        /// create methods look up.
        /// </summary>
        public dfControl ItemValuePrefab;
        public dfControl ItemValueExtraPrefab;
        public dfControl ItemCheckBoxPrefab;

        private dfScrollPanel scrollPanel;
        private dfPanel mainPanel;

        /// <summary>
        /// Set by LoadCurrentUserParameters and called only after a successful load; it is null
        /// after a save-triggered reload.
        /// </summary>
        private UserParametersDelegate callBackLoadCurrentParameters;

        public CGuiUserParameters():base()
        {
            // nothing to do
        }

        #region CurrentUserParameters
        /// <summary>
        /// This function calls CUserParameters for 
        /// load current user parameters, the results with "CDataUserParameters" object
        /// call another function for bind UserParameters object to members
        /// </summary>
        public void LoadCurrentUserParameters(UserParametersDelegate callback)
        {
            // Only one pending callback is kept here; a second call before the reply replaces it.
            callBackLoadCurrentParameters = callback;

            CUserParameters.Instance.getUserParameters(LoadCurrentUserParametersDelegate);
        }

        private void LoadCurrentUserParametersDelegate(CDataUserParameters parameters)
        {
            // Success is judged through CError rather than the parameters object, because
            // CUserParameters passes a default object to the callback even when the request
            // failed.
            if (!CError.Instance.IsError("getUserParameters"))
            {
                // Stored globally so that IsLocation and IsHistory reflect the fetched values.
                CUserParameters.Instance.CurrentUserParameters = parameters;
                if(callBackLoadCurrentParameters!=null)
                    callBackLoadCurrentParameters();
            }else
            {
                guiError.OpenErrorPanel("getUserParameters");
            }
        }
        #endregion

        /// <summary>
        /// Initialize all langauges supported
        /// </summary> 
        private void InitLocalization()
        {
            // language default language FR
            this.currentLanguage[goPanel.name] = Language.fr;

            // Init Dictionaries only one time
            this.ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            this.ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();

        }

        /// <summary>
        /// Initialize Unity Components
        /// </summary>
        public override void Init()
        {
            InitLocalization();
            
            mainPanel = goPanel.GetComponent<dfPanel>();
            // The scroll panel is looked up by the child name ParametersScrollPanel; bindPanelData
            // adds no rows while it is null.
            scrollPanel = mainPanel.Find<dfScrollPanel>("ParametersScrollPanel");

        }

        #region Events
        /// <summary>
        /// Handle all events for this GUI.
        /// </summary>
        /// <param name="e"></param>
        public override void DispatchEvent(GameEvent e)
        {
            // Every dialog receives the same events; only those whose target equals this class
            // name are handled, and event types other than Open, Close and Save are ignored.
            if (e.target == this.GetType().Name)
            {
                switch (e.gameEvent)
                {
                    case GameEventType.Open:
                        OpenUserParametersPanel();
                        break;
                    case GameEventType.Close:
                        CloseUserParametersPanel();
                        break;
                    case GameEventType.Save:
                        UpdateUserParameters();
                        break;

                }
            }
        }
        #endregion
        /// <summary>
        /// Instantiates a row, parents it to the scroll panel and sizes it to the panel's inner
        /// width; rank is passed by ref so each row takes the next ZOrder, for example rank 2 gives
        /// ZOrder 2 and leaves rank at 3.
        /// </summary>
        private void createItemValue(LabelID item, int value, ref int rank)
        {
            dfPanel itemPanel = GameObject.Instantiate(ItemValuePrefab) as dfPanel;
            scrollPanel.AddControl(itemPanel);
            itemPanel.ZOrder = rank++;
            // Subtracting the horizontal scroll padding keeps the row inside the padded area: a
            // 400-wide panel with 10 padding on each side gives 380-wide rows.
            itemPanel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
            itemPanel.Find<dfLabel>("Item").Text = CTextResources.Instance.getLabel(item);
            itemPanel.Find<dfLabel>("Value").Text = value.ToString();
        }
        /// <summary>
        /// Same steps as createItemValue, but the prefab has a second label/value pair, which
        /// bindPanelData uses to show a max value beside its total.
        /// </summary>
        private void createExtraItemValue(LabelID item, int value,LabelID xitem, int xvalue, ref int rank)
        {
            dfPanel itemPanel = GameObject.Instantiate(ItemValueExtraPrefab) as dfPanel;
            scrollPanel.AddControl(itemPanel);
            itemPanel.ZOrder = rank++;
            itemPanel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
            itemPanel.Find<dfLabel>("Item").Text = CTextResources.Instance.getLabel(item);
            itemPanel.Find<dfLabel>("Value").Text = value.ToString();
            itemPanel.Find<dfLabel>("ExtraItem").Text = CTextResources.Instance.getLabel(xitem);
            itemPanel.Find<dfLabel>("ExtraValue").Text = xvalue.ToString();
        }

        /// <summary>
        /// Unlike the value rows this one is editable, and its checkbox takes the parameter's name
        /// so that UpdateUserParameters can find it from mainPanel.
        /// </summary>
        private void createItemCheckBox(LabelID item, bool value, ref int rank,string name)
        {
            dfPanel itemPanel = GameObject.Instantiate(ItemCheckBoxPrefab) as dfPanel;
            scrollPanel.AddControl(itemPanel);
            itemPanel.ZOrder = rank++;
            itemPanel.Width = scrollPanel.Width - scrollPanel.ScrollPadding.horizontal;
            itemPanel.Find<dfLabel>("Item").Text = CTextResources.Instance.getLabel(item);

            dfCheckbox checkbox =  itemPanel.Find<dfCheckbox>("Checkbox");
            checkbox.IsChecked = value;

            // the name of the checkbox object will be use for update parameters
            checkbox.name = name;

        }

        /// <summary>
        /// CDataUserParameters object callback is bind there to the panel
        /// </summary>
        /// <param name="parameters"></param>
        private void bindPanelData(CDataUserParameters parameters)
        {
            // Rows are added in a fixed order with ZOrder 0 to 4: three max/total pairs, then the
            // history and location checkboxes.
            int rank = 0;
            if (scrollPanel != null)
            {
                createExtraItemValue(LabelID.maxSoundDuration, parameters.maxSoundDuration, LabelID.totalSoundDuration,  parameters.totalSoundDuration, ref rank);
                createExtraItemValue(LabelID.maxChannel, parameters.maxChannel, LabelID.totalChannel, parameters.totalChannel, ref rank);
                createExtraItemValue(LabelID.maxContact, parameters.maxContact, LabelID.totalContact, parameters.totalContact, ref rank);     
                createItemCheckBox(LabelID.HISTORYONOFF, parameters.historyOnOff, ref rank,"historyOnOff");
                createItemCheckBox(LabelID.LOCATIONONOFF, parameters.locationOnOff, ref rank,"locationOnOff");
            }
        }


        /// <summary>
        /// Only the two switches are sent; the other fields of this new CDataUserParameters keep
        /// their defaults, and a missing location checkbox leaves locationOnOff at its default.
        /// </summary>
        public void UpdateUserParameters()
        {
            CDataUserParameters userParameters = new CDataUserParameters();
            dfCheckbox checkBoxHistoryOnOff = mainPanel.Find<dfCheckbox>("historyOnOff");
            // Before the rows are in there is nothing to save.
            if (checkBoxHistoryOnOff == null)
                return;

            userParameters.historyOnOff = checkBoxHistoryOnOff.IsChecked;
            dfCheckbox checkBoxLocationOnOff = mainPanel.Find<dfCheckbox>("locationOnOff");
            if (checkBoxLocationOnOff != null)
                userParameters.locationOnOff = checkBoxLocationOnOff.IsChecked;
            // The reply goes to UpdateUserParametersDelegate, which checks CError under the same
            // action name.
            CUserParameters.Instance.updateUserParameters(userParameters, UpdateUserParametersDelegate);  
        }

        /// <summary>
        /// Delegate for Web Interface
        /// </summary>
        /// <param name="j"></param>
        private void UpdateUserParametersDelegate(Dictionary<string, object> j)
        {
            // On success the dialog closes and getUserParameters runs again with no follow-up
            // callback, so CurrentUserParameters picks up the values the server saved.
            if (!CError.Instance.IsError("updateUserParameters"))
            {
                CloseUserParametersPanel();        
                LoadCurrentUserParameters(null);
            }else
            {
                guiError.OpenErrorPanel("updateUserParameters");
            }
        }

        #region open/close user parameters
        public void OpenUserParametersPanel()
        {
            if (OpenPanel())
            {
               // The old rows are removed when the panel opens, so reopening does not add duplicate
               // rows; a panel already showing keeps its rows.
               clearScrollPanel(scrollPanel);
               // The reply goes straight to bindPanelData and is not stored in
               // CurrentUserParameters; this call also replaces any getUserParameters callback
               // still pending in CUserParameters.
               CUserParameters.Instance.getUserParameters(bindPanelData);
            }
        }

        public void CloseUserParametersPanel()
        {
            ClosePanel(null);
        }
        #endregion
    }
}
