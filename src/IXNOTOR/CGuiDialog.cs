/*
 * Dialog base that opens and closes dfGUI panels through one static stack shared by all dialogs.
 * Opening a panel pushes it, raises IxnoTor.MapInputLevel, sets the panel's ZOrder from that level
 * and hides the panel beneath. Closing pops the panel, reveals the one beneath and lowers the
 * level. Panels can be opened and closed by GameEvents, by the back key or by a left swipe or
 * drag. A panel's localized texts are refreshed each time it is shown. CNavigControl carries the
 * paging state that UpdateNavigControl turns into visibility of the previous and next buttons.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using EVENTS;

namespace IXNOTOR
{
	/// <summary>
	/// Paging and query state for a list, with newest-first ordering ("DESC") as the default.
	/// </summary>
	public class CNavigControl{
		public int itemperpage	= 0;
		public int currentpage	= 0;
		public int nbitem		= 0;
		public int nbpage		= 0;
		public int page			= 1;
		public string orderby 	= string.Empty;
		public string direction = "DESC";
		public string searchfor = string.Empty;
		public string channeldoi = string.Empty;
		public CNavigControl(){

		}
	}
	public abstract class CGuiDialog : CGui {
		public GameObject goPanel;
		/// <summary>
		/// Shared by every dialog and created by the first dialog's Start, so a dialog that starts
		/// later keeps the panels already open.
		/// </summary>
		private static List<GameObject> goStack;
		/// <summary>
		/// Added to the input level to give ZOrder; the first panel opened from level 0 gets 1 +
		/// 500 = 501.
		/// </summary>
		public static int depthOffset = 500;
		protected UnityEngine.Events.UnityEvent swipeCloseEvent;
		public CNavigControl navigControl;
		public bool GestureEnabled = true;
		protected bool draggingEnable = true;
		
		protected dfPanel navigPanel;
		protected dfSprite nextPage;
		protected dfSprite previousPage;
		
		private dfPanel _dragPanel;
		private bool _dragging;
		private CTouchGesture touch;
		private float startPositionX;
		private static CTouchGesture.GestureSettings  GestureSetting = new CTouchGesture.GestureSettings();
		/// <summary>
		/// Frame of the last handled back-key press, shared so that many dialogs updating in one
		/// frame close only one panel.
		/// </summary>
		private static int backKeyFrame = -1;
		
		//pagination
		private int currentpage	= 1;
		private int nbpage		= 1;
		public int CurrentPage{
			get{
				return currentpage;
			}
			set{currentpage = value;}
		}
		public int NbPage{
			get{
				return nbpage;
			}
			set{nbpage = value;}
		}
		
		public void ResetNavigControl(){
			if(navigControl != null){
				navigControl.nbpage = navigControl.currentpage = 1;
				UpdateNavigControl();
			}
		}
		
		/// <summary>
		/// Shows the navigation bar only when there is more than one page. Example: page 1 of 3
		/// shows only next, and page 3 of 3 shows only previous.
		/// </summary>
		public void UpdateNavigControl(){
			if(navigControl != null){
				if(navigControl.nbpage > 1){
						navigPanel.enabled = true;
						previousPage.enabled = (navigControl.currentpage > 1);
						nextPage.enabled = (navigControl.currentpage < navigControl.nbpage);
				}
				else
					navigPanel.enabled = false;
			}
		}

		public virtual void computeSizeAndPosition(){
			this.computeSizeAndPosition(this.goPanel);
		}
		
		/// <summary>
		/// Stretches the panel and its "Container" child to the screen. It also runs on orientation
		/// change, but inactive panels are skipped and get resized when opened.
		/// </summary>
		public virtual void computeSizeAndPosition(GameObject go){
			if(go.activeInHierarchy){
				var panel = go.GetComponent<dfPanel>();
				panel.Size =  CGui.dfGui.GetScreenSize();
				var container = panel.Find<dfPanel>("Container");
				if(container != null){
					container.Width = panel.Width;
					container.Height = panel.Height;
					container.RelativePosition = new Vector2(0,0);
				}
			}
		}
		
		/// <summary>
		/// Moves the panel to (-2,-2) and grows it by 4, so a 100x50 panel covers -2..102 by
		/// -2..52. The panel then starts closed.
		/// </summary>
		public void InitPanel(GameObject go){
			var panel = go.GetComponent<dfPanel>();
			if(panel != null){
				var pos = panel.RelativePosition;
				pos.x = -2;
				pos.y = -2;
				panel.RelativePosition = pos;
				panel.Width += 4;
				panel.Height += 4;
			}
			
			go.SetActive (false);
		}

		/// <summary>
		/// A goPanel set and already active, or named "UserResourcesPanel", is used in place. Any
		/// other goPanel is instantiated as a prefab under the UI root. With no goPanel, this
		/// GameObject is used, but it is initialized only if active. Init runs after goPanel is
		/// final and before the event subscriptions.
		/// </summary>
		void Start(){
			if(goStack == null)
				goStack = new List<GameObject>();
			if(this.goPanel!=null){
				if(this.goPanel.activeInHierarchy || this.goPanel.name=="UserResourcesPanel"){
					InitPanel (this.goPanel);
				}
				else{
					dfControl control = CGui.dfGui.AddPrefab(this.goPanel);
					control.Size = CGui.dfGui.GetScreenSize();
					this.goPanel = control.transform.gameObject;
					InitPanel (this.goPanel);
				}
			}
			else{
				this.goPanel = this.gameObject;
				if(this.goPanel.activeInHierarchy){
					dfPanel control = this.goPanel.GetComponent<dfPanel>();
					control.Size = CGui.dfGui.GetScreenSize();
					InitPanel (this.goPanel);
				}
			}
			Init ();
			CGuiCameraHelper.Instance.OnOrientationChanged += this.computeSizeAndPosition;
			CEvents.instance.AddListener<GameEvent>(this.DispatchEvent);
		}
		public abstract void Init();

		/// <summary>
		/// Handles only events whose target equals this dialog's class name.
		/// </summary>
		public virtual void DispatchEvent(GameEvent e){
			if(e.target == this.GetType().Name){
				switch (e.gameEvent){
				case GameEventType.Open:
					OpenPanel();
					break;
				case GameEventType.Close:
					ClosePanel ();
					break;
				default:break;
				}
			}
		}
		
		public void OnLinkClicked(dfRichTextLabel sender, dfMarkupTagAnchor tag)
		{
			Application.OpenURL(tag.HRef);
		}

		void Update () {
			// The back key closes the topmost stacked panel once a press, whichever dialog receives
			// the Update first.
			if (Input.GetKeyDown (KeyCode.Escape) && backKeyFrame != Time.frameCount) {
				backKeyFrame = Time.frameCount;
				var size = goStack.Count();
				if(size>0)
					ClosePanel(goStack[size-1]);
			}
		}
		
		private void updateSize(GameObject go){
			var panel = go.GetComponent<dfPanel>();
			panel.RelativePosition = Vector3.zero;
		}
		public bool OpenPanel(){
			return OpenPanel (this.goPanel);
		}
		public bool OpenPanel(bool lockEvent)
		{
			return OpenPanel (this.goPanel, lockEvent);
		}

		public bool OpenPanel(GameObject goOther)
		{
			return OpenPanel (goOther, true);
		}
		
		/// <summary>
		/// Returns false and changes nothing if the panel is already active. Otherwise the previous
		/// top panel moves to x=-1500 only if it has a "Hide" tween. lockEvent sets EditMode, but
		/// closing recomputes EditMode from the level alone.
		/// </summary>
		public bool OpenPanel(GameObject goOther, bool lockEvent)
		{
			var goPanel = (goOther!=null) ? goOther : this.goPanel;
			bool panelOpen = false;
			if (goPanel.activeInHierarchy == false) {
				IxnoTor.MapInputLevel++;
				Show (goPanel);
				computeSizeAndPosition (goPanel);
				var iter = goStack.Count();
				if (iter > 0) {
					dfPanel currentpanel = goStack [iter - 1].GetComponent<dfPanel>();
					if(playHideTween(goStack[iter-1])){
						currentpanel.RelativePosition = new Vector3 (-1500, 0, 0);
					}
				}
				goStack.Add (goPanel);
				goPanel.GetComponent<dfPanel> ().ZOrder = IxnoTor.MapInputLevel + depthOffset;
				if (lockEvent == true)
					CGui.ixnoTor.EditMode = true;
				panelOpen = true;
			}
			return panelOpen;
		}

		/// <summary>
		/// Takes goOther off the stack; a panel that is not open leaves the stack and the input
		/// level as they are, and the panel underneath is revealed only when goOther was topmost.
		/// </summary>
		public void ClosePanel(GameObject goOther=null){
			var goPanel = (goOther!=null) ? goOther : this.goPanel;
			var iter = goStack.LastIndexOf(goPanel) + 1;
			if(iter>0){
				goStack.RemoveAt(iter-1);
				iter--;
				// The panel beneath is revealed only when the removed entry was the top. Example:
				// with [A,B,C], closing B leaves [A,C] with nothing revealed, while closing C
				// reveals B.
				if(iter > 0 && iter == goStack.Count){
					dfPanel currentpanel = goStack [iter - 1].GetComponent<dfPanel>();
					if(!playTweenShow(goStack[iter-1])){
						currentpanel.RelativePosition = Vector3.zero;
					}
					// Toggling enabled off then on makes the revealed panel refresh itself.
					currentpanel.enabled = false;
					currentpanel.enabled = true;
				}
				if(IxnoTor.MapInputLevel>0)
					IxnoTor.MapInputLevel--;
				// EditMode stays on while any stacked panel remains above level 0.
				CGui.ixnoTor.EditMode = (IxnoTor.MapInputLevel==0) ? false : true;
			}
			// A panel that was never on the stack is still hidden if it is active.
			if(goPanel.activeSelf)
				StartCoroutine (Hide (goPanel));
		}

		/// <summary>
		/// Linear scan that returns the first row whose CDataMonoGeoSound.doi matches, or null.
		/// Every row must carry that component.
		/// </summary>
		public static dfControl SearchGeoSoundControl(dfScrollPanel scrollPanel, string doi)
		{
			for (int count = 0; count < scrollPanel.Controls.Count; count++) {
				CDataMonoGeoSound data = scrollPanel.Controls [count].GetComponent<CDataMonoGeoSound>();
				if (data.doi == doi)
					return scrollPanel.Controls [count];
			}
			return null;
		}
		
		/// <summary>
		/// Same scan keyed on CDataMonoUser.userdoi.
		/// </summary>
		public static dfControl SearchContactControl(dfScrollPanel scrollPanel, string doi)
		{
			for (int count = 0; count < scrollPanel.Controls.Count; count++) {
				CDataMonoUser data = scrollPanel.Controls [count].GetComponent<CDataMonoUser>();
				if (data.userdoi == doi)
					return scrollPanel.Controls [count];
			}
			return null;
		}
		
		/// <summary>
		/// Collects the children before destroying them so that the transform is not changed while
		/// it is being enumerated. Unity's Destroy takes effect only at the end of the frame.
		/// </summary>
		public static void clearScrollPanel(dfScrollPanel scrollPanel){
			var children = new List<GameObject>();
			foreach (Transform child in scrollPanel.transform)
				children.Add(child.gameObject);
			children.ForEach(child => Destroy(child));
		}

		/// <summary>
		/// Stacks rows by index times each row's own height. With rows 60 high this gives y = 0,
		/// 60, 120, so positions line up only when all rows share one height.
		/// </summary>
		public static void UpdateScrollPanelPosition(dfScrollPanel scrollPanel){
			for (int count = 0; count < scrollPanel.Controls.Count; count++) {
				scrollPanel.Controls [count].RelativePosition = new Vector3 (0, count * scrollPanel.Controls [count].Height);
			}
		}
		
		/// <summary>
		/// Looks at the panel's own dfControls and its children's, and returns the first one with
		/// that name or null.
		/// </summary>
		protected dfControl findControl(GameObject goOther, string name)
		{
			var goPanel = (goOther!=null) ? goOther : this.goPanel;
			return goPanel.GetComponents<dfControl>().Concat(goPanel.GetComponentsInChildren<dfControl>()).Where (component => component.name == name).FirstOrDefault ();
		}

		public void updateLocalizedData(GameObject go){
			if (this.currentLanguage != null && this.currentLanguage.ContainsKey (go.name)) {
				// Refreshes only panels registered in currentLanguage, and only when the global
				// language or the global reload counter differs from what this dialog last
				// applied. Controls not listed in the tables keep their text.
				if(this.currentLanguage [go.name] != IxnoTor.Instance.currentLanguage || this.reloadTextRessource != IxnoTor.Instance.reloadTextRessource){
					this.reloadTextRessource = IxnoTor.Instance.reloadTextRessource;
					if(this.ListDfButtons != null  && this.ListDfButtons.ContainsKey (go.name)){
						dfButton[] listdfButton = go.GetComponent<dfPanel>().GetComponentsInChildren<dfButton>();
						foreach (dfButton dfchild in listdfButton) {
							if(this.ListDfButtons[go.name].ContainsKey(dfchild.name))
								dfchild.Text = CLabel.getLabel(this.ListDfButtons[go.name][dfchild.name]);
						}
					}

					if(this.ListDfLabels != null  && this.ListDfLabels.ContainsKey (go.name)){
						dfLabel[] listdfLabel = go.GetComponent<dfPanel>().GetComponentsInChildren<dfLabel>();
						foreach (dfLabel dfchild in listdfLabel) {
							if(this.ListDfLabels[go.name].ContainsKey(dfchild.name))
								dfchild.Text = CLabel.getLabel(this.ListDfLabels[go.name][dfchild.name]);
						}
					}

					if(this.ListDfRichLabels != null  && this.ListDfRichLabels.ContainsKey (go.name)){
						dfRichTextLabel[] listdfRichLabel = go.GetComponent<dfPanel>().GetComponentsInChildren<dfRichTextLabel>();
						foreach (dfRichTextLabel dfchild in listdfRichLabel) {
							if(this.ListDfRichLabels[go.name].ContainsKey(dfchild.name))
								dfchild.Text = CLabel.getLabel(this.ListDfRichLabels[go.name][dfchild.name]);
						}
					}
					this.currentLanguage [go.name] = IxnoTor.Instance.currentLanguage;
				}
			}
		}
		
		/// <summary>
		/// Plays the "Hide" tween, if the panel has one, and waits its length before deactivating,
		/// so the panel stays active until then.
		/// </summary>
		protected IEnumerator Hide(GameObject go){
			
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase> ().Where (i => i.TweenName == "Hide").FirstOrDefault ();
			if (tween != null) {
				tween.Play ();
				yield return new WaitForSeconds (tween.Length);
			}
			if (GestureEnabled)
				this.stopGesture ();
			go.SetActive (false);
		}
		protected bool playHideTween(GameObject go){
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase> ().Where (i => i.TweenName == "Hide").FirstOrDefault ();
			if (tween != null) {
				tween.Play ();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Activates the panel one width off-screen to the left and makes it the panel that drags
		/// move. With no "Show" tween, the panel snaps back to x=0.
		/// </summary>
		protected void Show(GameObject go = null){

			go.SetActive (true);
			var panel = go.GetComponent<dfPanel>();
			panel.RelativePosition = new Vector3 (-(panel.Width), 0, 0);
			
			this._dragPanel = panel;
			if (this.GestureEnabled)
				this.startGesture ();
			this.updateLocalizedData (go);
			go.GetComponent<dfPanel>().BringToFront();
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase> ().Where (i => i.TweenName == "Show").FirstOrDefault ();
			if (tween != null) {
				tween.Play ();
			}
			else
				panel.RelativePosition = Vector3.zero;
		}
		protected bool playTweenShow(GameObject go){

			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase> ().Where (i => i.TweenName == "Show").FirstOrDefault ();
			if (tween != null) {
				tween.Play ();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Closes the topmost stacked panel, which need not belong to this dialog.
		/// </summary>
		private void leftSwipe()
		{
			if(this.draggingEnable){
				var iter = goStack.Count();
				if(iter>0){
					if(swipeCloseEvent != null)
						swipeCloseEvent.Invoke();
					ClosePanel(goStack[iter-1]);
				}
			}
		}
		/// <summary>
		/// Creates the swipe watcher at most once per dialog until stopGesture clears it.
		/// </summary>
		protected void startGesture(){
			if(this.draggingEnable){
				_dragging = false;

				if(touch ==null){
					touch = new CTouchGesture(GestureSetting);
					StartCoroutine(touch.CheckHorizontalSwipes(()=>this.leftSwipe(), ()=>{}, (dist)=>{
						// Drags of 20 pixels or less are ignored so that taps do not move the
						// panel; beyond that, the panel follows the horizontal distance.
						if(Mathf.Abs(dist)>20){
							this._dragging = true;
							this._dragPanel.RelativePosition = new Vector3(dist, this._dragPanel.RelativePosition.y);
						}
					},(dist)=>{
						if(this._dragging)
							this.endSlide();
					}));
				}
			}
		}
		
		/// <summary>
		/// StopAllCoroutines stops every coroutine on this component, not only the swipe watcher.
		/// Clearing touch lets the next startGesture begin a fresh watcher.
		/// </summary>
		protected void stopGesture(){
			if(touch != null)
			{
				StopAllCoroutines ();
				touch = null;
			}
		}
		
		private void endSlide(){
			this._dragging = false;
			// Closes once the panel has been dragged left more than a quarter of its width. For a
			// 400-wide panel, x=-150 closes it, while x=-80 plays "Show" to slide it back.
			if(_dragPanel.RelativePosition.x <  -(this._dragPanel.Width/4)){
				if(swipeCloseEvent != null)
					swipeCloseEvent.Invoke();
				this.ClosePanel(_dragPanel.gameObject);
			}else{
				playTweenShow(this._dragPanel.gameObject);
			}
		}
	}
}
