/*
 * Builds and runs the application chooser dialog. Init registers the singleton and an event
 * listener, and the first Open event requests the application list. The list callback creates one
 * page per category (only the first one in one-page mode) and clones an item panel per
 * application, each carrying a CDataMonoApplication copy of its data. It then fills the
 * per-category counters. Category checkboxes hide non-matching items, drag and release handlers
 * make Update scroll back to the current page, and clicking an item makes its data the current
 * application, raises layout events and closes the dialog.
 */
using UnityEngine;
using System;
using EVENTS;
using System.Collections.Generic;
using System.Linq;

namespace IXNOTOR
{
    /// <summary>
    /// Class CGuiApplication
    /// Création des pages et des items
    /// </summary>
    public class CGuiApplication : CGuiDialog
    {
        private static CGuiApplication _instance;
        /// <summary>
        /// Set only by Init, because the setter does nothing; Instance is null until Init has run.
        /// </summary>
        public static CGuiApplication Instance
        {
            get { return CGuiApplication._instance; }
            private set { }
        }

        [HideInInspector]
        public bool onePageMode = true;
        /// <summary>
        /// Chooses the wide item prefab (subtitle, location, author, category, background), laid
        /// out one per row, over the square icon grid.
        /// </summary>
        private bool fullItem = true;

        private dfPanel mainPanel;
        private dfScrollPanel scrollPages;

        private dfTweenComponentBase TweenShowApplication;
        private dfTweenComponentBase TweenHideApplication;

        /// <summary>
        /// Values stored in direction; SCROLL_LEFT is chosen for a positive position change.
        /// </summary>
        private const int SCROLL_LEFT = 1;
        private const int SCROLL_RIGHT = -1;
        private const int NO_SCROLL = 0;

        public dfButton closeWindow;

        private dfPanel categoryButtons;
        private float pageWidth;
        private int nbPage;
        private int currentPage;

        private dfLabel headerTitle;
        private dfLabel categoryTitle;
        public dfPanel pagePrefab;
        public dfPanel itemPrefab;
        public dfPanel itemPrefab_full;

        private dfScrollPanel pageScroll;

        private int rank;
        private int totalItem;
        /// <summary>
        /// Item count per category code, keyed by the entries of category and reset on each list
        /// load.
        /// </summary>
        private Dictionary<String, int> nbCategoryItems;

        /// <summary>
        /// Parallel to categoryLabelId and to the four category buttons; index 0 is the unfiltered
        /// view.
        /// </summary>
        private String[] category = new String[] { "all", "docu", "stories", "music" };
        private LabelID[] categoryLabelId = new LabelID[] { LabelID.ALLCATEGORIES_TITLE, LabelID.DOCU_TITLE, LabelID.STORIES_TITLE, LabelID.MUSIC_TITLE };


        /// <summary>
        /// Maps an application's categoryId to the page number used in that page's name, "Page N".
        /// </summary>
        private Dictionary<uint, int> pageList;

        // current scroll position
        private float currentScrollPosition;
        private bool scrolling;   // true - if currently scrolling between pages
        private int direction;    // when scrolling, which direction are we scrolling (-1 or 1) left or right
        private bool playScrollPage;
        /// <summary>
        /// Set while updateButtons changes checkbox states, so selectCategoryButton ignores those
        /// changes instead of filtering again.
        /// </summary>
        private bool lockEvent;

        public dfCheckbox[] CategoryButtons;
        private int selectedButton;

        /// <summary>
        /// Registers the close button and header label under this panel's name with their label
        /// ids, starting in English.
        /// </summary>
        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.en;

            // buttons
            ListDfButtons[goPanel.name] = new Dictionary<String, LabelID>();
            ListDfButtons[goPanel.name]["CloseWindow"] = LabelID.BACK;

            // labels
            ListDfLabels[goPanel.name] = new Dictionary<String, LabelID>();
            ListDfLabels[goPanel.name]["HeaderTitle"] = LabelID.HEADER_APPLICATION;
        }

        /// <summary>
        /// Must run before the dialog opens. It sets the singleton, looks up the header, category
        /// title and page scroller by name, and subscribes DispatchEvent to game events.
        /// currentPage starts at 1 because pages are numbered from 1.
        /// </summary>
        public override void Init()
        {
            this.InitLocalization();

            CGuiApplication._instance = this;

            mainPanel = goPanel.GetComponent<dfPanel>();

			this.GestureEnabled = false;
			
            headerTitle = mainPanel.Find<dfLabel>("HeaderTitle");
            categoryTitle = mainPanel.Find<dfLabel>("CategoryTitle");
            scrollPages = mainPanel.Find<dfScrollPanel>("Pages");

            closeWindow.enabled = false;
            nbPage = 0;
            currentPage = 1;

            pageList = new Dictionary<uint, int>();

            CEvents.instance.AddListener<GameEvent>(DispatchEvent);
        }

        /// <summary>
        /// Clones the page prefab at the main panel's width and the scroller's height. Its button
        /// shows the category title, which Update copies to the header in multi-page mode.
        /// </summary>
        private dfPanel createPage(String name, String title)
        {
            // create a new page
            dfPanel newPanel = (dfPanel)GameObject.Instantiate(pagePrefab);

            newPanel.Width = mainPanel.Width;
            newPanel.Height = scrollPages.Height;

            dfButton button = newPanel.Find<dfButton>("Button");

            newPanel.name = name;
            button.Text = title;

            return newPanel;
        }

        /// <summary>
        /// Counts the item, clones the prefab that matches fullItem, and names the clone after the
        /// doi. The codecategory must be one of the keys of nbCategoryItems, otherwise the indexer
        /// throws before any panel is created.
        /// </summary>
        private dfPanel createItem(CDataApplication application, float itemSize = 120)
        {
            totalItem++;

            nbCategoryItems[application.codecategory]++;

            // create a new panel (clone)
            dfPanel newPanel;


            if (!fullItem)
                newPanel = (dfPanel)GameObject.Instantiate(itemPrefab);
            else
                newPanel = (dfPanel)GameObject.Instantiate(itemPrefab_full);

            newPanel.name = application.doi;

            // update the label (and any other component) with the unique data
            dfLabel title = newPanel.Find<dfLabel>("Title");
            title.Text = application.title;


            if (fullItem)
            {
                dfLabel subtitle = newPanel.Find<dfLabel>("Subtitle");
                subtitle.Text = application.subtitle.Replace("\n", " ");

                dfLabel location = newPanel.Find<dfLabel>("Location");
                location.Text = application.location;

                dfLabel author = newPanel.Find<dfLabel>("Author");
                author.Text = application.author;

                dfLabel category = newPanel.Find<dfLabel>("Category");
                category.Text = application.category;

                // Only the sprite for this item's category is enabled; a category with no such
                // sprite shows none.
                String categoryLabel = "Sprite_"+application.codecategory;
                dfSprite catColor = newPanel.Find<dfSprite>(categoryLabel);
                if (catColor!=null)catColor.enabled = true;


                // icon background
                dfWebSprite background = newPanel.Find<dfWebSprite>("IconBackground");
                background.Opacity = (float)application.iconbackground_opacity;
                // The width is set before the URL is built, so the background image is requested
                // at the item's size.
                background.Width = itemSize;
                background.URL = WebController.GetApplicationIconBackgroundURL(application.doi, (int)background.Width, (int)background.Height);
            }

            // store the application in the panel
            newPanel.gameObject.AddComponent<CDataMonoApplication>().Init<CDataApplication, CDataMonoApplication>(application);


            if (fullItem)
            {
                newPanel.Width = itemSize;
            }
            else
            {
                newPanel.Height = newPanel.Width = itemSize;
            }
            // Increasing z-order keeps the items in the order the list returned them.
            newPanel.ZOrder = rank++;

            // update the web sprite and request for the picture
            dfWebSprite webSprite = newPanel.Find<dfWebSprite>("Picture");
            webSprite.URL = WebController.GetApplicationIconURL(application.doi, (int)webSprite.Width, (int)webSprite.Height);

            // The prefab's binding is detached, retargeted to this dialog's SelectApplication and
            // bound again, so a click on the item selects it.
            dfEventBinding binding = newPanel.GetComponent<dfEventBinding>();
            if (binding != null)
            {
                binding.Unbind();
                binding.DataTarget.Component = this;
                binding.DataTarget.MemberName = "SelectApplication";
                binding.Bind();
            }

            return newPanel;
        }

        /// <summary>
        /// Raises the dialog's z-order and requests the application list; the pages are built when
        /// populateApplicationListDelegate is called back.
        /// </summary>
        public void loadPages()
        {
            mainPanel.ZOrder = 55;

            CApplication.Instance.listApplication(populateApplicationListDelegate);
        }

        private void populateApplicationListDelegate(String action, List<CDataApplication> applications)
        {

            // If the action reports an error, it is displayed and nothing is built.
            if (guiError.CheckAndDisplayError(action))
            {
                return;
            }

            bool first = true;
            dfPanel newPanel = null;
            dfScrollPanel pageItems = null;

            float itemSize = 120;

            rank = 0;
            totalItem = 0;
            this.nbCategoryItems = new Dictionary<string, int>();
            foreach (String c in this.category)
            {
                this.nbCategoryItems.Add(c, 0);
            }

            foreach (CDataApplication application in applications)
            {
                // A category seen for the first time increments nbPage even in one-page mode,
                // where no page is created for it. newPanel and pageItems then still point to the
                // first page, so the item is added there.
                if (!pageList.ContainsKey(application.categoryId))
                {
                    nbPage++;

                    if ((onePageMode && first == true) || !onePageMode)
                    {

                        pageList.Add(application.categoryId, nbPage);
                        newPanel = createPage("Page " + (nbPage), application.category);

                        scrollPages.AddControl(newPanel);


                        newPanel.ZOrder = nbPage;

                        pageItems = newPanel.Find<dfScrollPanel>("PageItems");
                        if (fullItem)
                        {
                            // Wide items take the full inner width and stack vertically, one per
                            // row.
                            itemSize = pageItems.Width - pageItems.ScrollPadding.horizontal;
                            pageItems.FlowDirection = dfScrollPanel.LayoutDirection.Vertical;
                            pageItems.WrapLayout = false;
                        }
                        else
                        {
                            {

                                float size = pageItems.Width - pageItems.ScrollPadding.horizontal;

                                // Example: an inner width of 400 fits 3 columns of 130, fewer than
                                // 4, so items shrink to 100 and 400/110 still gives 3. The
                                // leftover 70 is halved, giving a left padding of 35+20 = 55. A
                                // width of 600 keeps 4 columns of 120, with offset 40 and padding
                                // 60.
                                int nbLine = (int)(size / 130);
                                if (nbLine < 4)
                                {
                                    itemSize = 100;
                                    nbLine = (int)(size / (itemSize + 10));
                                }
                                int offset = (int)((size - (nbLine * (itemSize + 10))) / 2);
                                pageItems.ScrollPadding.left = offset + 20;

                            }
                        }

                    }

                    // The header title is set once, when the first new category is met.
                    if (first)
                    {
                        headerTitle.Text = CTextResources.Instance.getLabel(LabelID.HEADER_APPLICATION);
                        first = false;
                    }
                }
                else
                {
                    // A known category reuses its page, found by the same "Page N" name that
                    // createPage gave it.
                    newPanel = scrollPages.Find<dfPanel>("Page " + pageList[application.categoryId]);
                    pageItems = newPanel.Find<dfScrollPanel>("PageItems");
                }

                pageItems.AddControl(createItem(application, itemSize));
            }

            // from counter
            mainPanel.Find<dfLabel>("CountCategory_1").Text = totalItem.ToString();
            mainPanel.Find<dfLabel>("CountCategory_2").Text = this.nbCategoryItems["docu"].ToString();
            mainPanel.Find<dfLabel>("CountCategory_3").Text = this.nbCategoryItems["stories"].ToString();
            mainPanel.Find<dfLabel>("CountCategory_4").Text = this.nbCategoryItems["music"].ToString();
        }

        public void Update()
        {
            // If the current page is not found, the flag stays set and the lookup is retried on
            // the next frame.
            if (playScrollPage)
            {
                // go to the current page
                dfControl page = scrollPages.Find<dfControl>("Page " + currentPage);
                if (page != null)
                {
                    scrollPages.ScrollIntoView(page);
                    playScrollPage = false;

                    dfButton b = page.Find<dfButton>("Button");
                    if (!onePageMode)
                    {
                        headerTitle.Text = b.Text;
                    }
                }
            }
        }

        private void samePanelPage()
        {
            playScrollPage = true;
        }

        /// <summary>
        /// nextPanelPage and previousPanelPage keep currentPage between 1 and nbPage; samePanelPage
        /// only requests a scroll back to the current page.
        /// </summary>
        private void nextPanelPage()
        {
            if (currentPage != nbPage)
            {
                playScrollPage = true;
                currentPage++;
            }
        }

        private void previousPanelPage()
        {
            if (currentPage != 1)
            {
                playScrollPage = true;
                currentPage--;
            }
        }

        /// <summary>
        /// Only during a drag with no scroll pending, a movement of more than 20 pixels picks a
        /// direction. From 300, a move to 330 (delta 30) gives SCROLL_LEFT, 290 gives SCROLL_RIGHT,
        /// and 310 gives NO_SCROLL.
        /// </summary>
        public void OnScrollPositionChanged(dfControl control, Vector2 scrollPosition)
        {
            if (scrolling && !playScrollPage)
            {
                float delta = scrollPosition.x - currentScrollPosition;

                if (Mathf.Abs(delta) > 20)
                {
                    direction = (delta > 0) ? SCROLL_LEFT : SCROLL_RIGHT;
                }
                else
                {
                    direction = NO_SCROLL;
                }
            }
        }

        /// <summary>
        /// Every direction, NO_SCROLL included, ends in samePanelPage, so releasing the mouse snaps
        /// the scroller back to the current page unless a scroll is already pending.
        /// </summary>
        public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (!playScrollPage)
            {
                int d = direction;

                // scroll to left
                if (d == SCROLL_LEFT)
                {
                    samePanelPage();
                    return;
                }

                // scroll to right
                if (d == SCROLL_RIGHT)
                {
                    samePanelPage();
                    return;
                }
                samePanelPage();
            }
        }

        /// <summary>
        /// Records where the drag began so OnScrollPositionChanged can measure the delta; ignored
        /// in one-page mode.
        /// </summary>
        public void OnDragStart(dfControl control, dfDragEventArgs dragEvent)
        {
            if (!playScrollPage && !onePageMode)
            {
                scrolling = true;
                currentScrollPosition = scrollPages.ScrollPosition.x;
            }
        }

        /// <summary>
        /// Reacts only to events addressed to this type's name. Open and Close map to the panel
        /// methods, and other event types are ignored.
        /// </summary>
        public override void DispatchEvent(GameEvent e)
        {
            if (e.target == this.GetType().Name)
            switch(e.gameEvent)
            {
                case GameEventType.Open:
                    this.openApplicationPanel();
                    break;
                case GameEventType.Close:
                    this.closeApplicationPanel();
                break;
                
            }
        }

        /// <summary>
        /// The control's name must be its 1-based button number, so "3" selects index 2 (stories).
        /// A non-numeric name makes Convert.ToInt32 throw.
        /// </summary>
        public void selectCategoryButton(dfControl control, bool value)
        {
            if (!lockEvent)
            {
                selectedButton = Convert.ToInt32(control.name) - 1;
                applyFilter(selectedButton);
                this.updateButtons(selectedButton);
            }
        }

        /// <summary>
        /// Shows the selected counter in white and the others in grey, and checks only the selected
        /// button. It needs at least four CategoryButtons and labels CountCategory_1 to
        /// CountCategory_4.
        /// </summary>
        private void updateButtons(int selectedIndex)
        {
            this.lockEvent = true;
            for (int index = 0; index < 4; index++)
            {
                dfLabel labelCategory = mainPanel.Find<dfLabel>("CountCategory_" + (index + 1));
                if (selectedIndex == index)
                {
                    labelCategory.Color = new Color32(255, 255, 255, 255);
                    this.CategoryButtons[index].IsChecked = true;
                }
                else
                {
                    labelCategory.Color = new Color32(156, 158, 159, 255);
                    this.CategoryButtons[index].IsChecked = false;
                }
            }
            this.lockEvent = false;
        }

        /// <summary>
        /// Index 0 shows every item; any other index shows only items whose attached codecategory
        /// equals category[index]. Only the PageItems list returned by Find is filtered, and each
        /// of its children must carry a CDataMonoApplication.
        /// </summary>
        public void applyFilter(int selectedIndex)
        {
            this.categoryTitle.Text = CTextResources.Instance.getLabel(this.categoryLabelId[selectedIndex]);
            dfScrollPanel pageItems = this.scrollPages.Find<dfScrollPanel>("PageItems");
            if (pageItems != null)
            {
                for (int index = 0; index < pageItems.Controls.Count; index++)
                {
                    if (selectedIndex == 0)
                    {
                        pageItems.Controls[index].IsVisible = true;
                    }
                    else
                    {
                        CDataMonoApplication application = pageItems.Controls[index].GetComponent<CDataMonoApplication>();
                        if (application.codecategory == this.category[selectedIndex])
                        {
                            pageItems.Controls[index].IsVisible = true;
                        }
                        else
                        {
                            pageItems.Controls[index].IsVisible = false;
                        }
                    }
                }

                pageItems.ScrollToTop();
                pageItems.Reset();
            }
        }

        /// <summary>
        /// Called through each item's event binding, with SelectApplicationMode true for the whole
        /// switch. The item's stored data is copied into a new CDataApplication that becomes the
        /// current application. The channel, marker refresh period and texts are then updated
        /// before layout events are raised and the dialog closes.
        /// </summary>
        public void SelectApplication(dfControl control, dfMouseEventArgs mouseEvent)
        {
            CGui.ixnoTor.SelectApplicationMode = true;

            IxnoTor.Instance.GetComponent<CGuiGeoSound>().FreeMarkers();

            CApplication.CurrentApplication = new CDataApplication().Init<CDataMonoApplication, CDataApplication>(control.GetComponent<CDataMonoApplication>());

            CGui.ixnoTor.application_doi = CApplication.CurrentApplication.doi;
            CGui.ixnoTor.GetComponent<CGuiChannelSelector>().GoToHighlightChannel();

            CGuiGeoSound.MarkerRefreshPeriod = CApplication.CurrentApplication.refreshrate;

            IxnoTor.Instance.reloadTextRessource++;
            CTextResources.Instance.LoadLocal(IxnoTor.Instance.currentLanguage);

            CEvents.instance.Raise(new GameEvent(GameEventType.Close, "CGuiLeftMenu"));
            CEvents.instance.Raise(new GameEvent(GameEventType.Open, "CLayoutHeader"));


            // The footer's navigation pad is shown or hidden according to
            // CApplication.isDisplayPad.
            if (CApplication.isDisplayPad)
            {
                CEvents.instance.Raise(new GameEvent(GameEventType.showNavigationPad, "CLayoutFooter"));
            }
            else
            {
                CEvents.instance.Raise(new GameEvent(GameEventType.hideNavigationPad, "CLayoutFooter"));
            }

            CGui.ixnoTor.SelectApplicationMode = false;
            this.closeApplicationPanel();
        }

        /// <summary>
        /// Pages are built only on the first open; later opens reuse them.
        /// </summary>
        private bool firstCall = true;

        public void openApplicationPanel()
        {
            OpenPanel();

            // On the first open the mask is disabled and the back button stays disabled, since
            // only closeApplicationPanel enables it. That first visit therefore ends through a
            // selection or a Close event.
            if (firstCall)
            {
                CGui.ixnoTor.SelectApplicationMode = true;
                mainPanel.Find<dfPanel>("Mask").enabled = false;
                closeWindow.enabled = false;
                this.loadPages();
                firstCall = false;
            }
        }

        /// <summary>
        /// Enables the back button for later opens and clears SelectApplicationMode and EditMode
        /// around hiding the panel.
        /// </summary>
        public void closeApplicationPanel()
        {
            CGui.ixnoTor.SelectApplicationMode = false;
            closeWindow.enabled = true;
            ClosePanel();
            CGui.ixnoTor.EditMode = false;
        }
    }
}
