using UnityEngine;
using IXNOTOR;

/// <summary>
/// Bottom navigation bar; button visibility is refreshed every panelRefreshPeriod seconds or at
/// once when marked dirty.
/// </summary>
public class NavigationPanel : MonoBehaviour
{
	protected NavigationPanel Instance;

	/// <summary>
	/// The panel refresh period.
	/// </summary>
	private float panelRefreshPeriod = 1.0F;
	/// <summary>
	/// The panel next action time.
	/// </summary>
	private float panelNextActionTime;

	/// <summary>
	/// The resources button label.
	/// </summary>
	private GameObject resourcesButton;
	/// <summary>
	/// The add button label.
	/// </summary>
	private GameObject addButton;
	/// <summary>
	/// The select geo sound from map mode button.
	/// </summary>
	private GameObject selectGeoSoundFromMapModeButton;

	/// <summary>
	/// Gets a value indicating whether this instance is dirty.
	/// </summary>
	/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
	private bool isDirty = true;

	public bool IsDirty { set { isDirty = value; } get{ return isDirty; } }

	void Start ()
	{
		Instance = this;
		panelNextActionTime = Time.time + panelRefreshPeriod;

		GameObject navigationPanel = GameObject.Find("NavigationPanel");
		addButton = navigationPanel.transform.FindChild("AddGeoSound").gameObject;		
		selectGeoSoundFromMapModeButton = navigationPanel.transform.FindChild("SelectGeoSoundFromMap").gameObject;

		EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(this.DispatchEvent);		 
	}


	// Update is called once per frame
	void Update ()
	{
		// isDirty forces a refresh at once, e.g. after a RefreshNavigationPanel event, without
		// waiting for the timer.
		if (Time.time > panelNextActionTime || isDirty) {
			isDirty = false;
			// The next timed refresh comes one period after this one, whether it was timed or
			// asked for.
			panelNextActionTime = Time.time + panelRefreshPeriod;

			CUser user = CUser.Instance;
			if(user != null) {
				// Creating a sound is offered only to connected users; with no user the button
				// keeps its last state.
				addButton.SetActive(user.IsConnected?true:false);
			}

			selectGeoSoundFromMapModeButton.SetActive(IxnoTor.Instance.SelectGeoSoundFromMapMode?true:false);
		}
	}

	/// <summary>
	/// Dispatchs the event.
	/// </summary>
	/// <param name="e">E.</param>
	public virtual void DispatchEvent(EVENTS.GameEvent e)
	{
		if(e.target != typeof(NavigationPanel).Name)
			return;

		switch(e.gameEvent)	{
			case EVENTS.GameEventType.RefreshNavigationPanel:
				isDirty = true;
				break;
		}
	}


	/**
	 * @method OnClick
	 * @brief When one on the navigation cell is touched
	 */
	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Any tap on the bar first leaves moving-marker mode.
		IxnoTor.Instance.StopMovingMarkerMode();

		switch(control.name) {
		case "About":
			break;
		case "Legal":
			IxnoTor.Instance.GetComponent<CGuiLegalInfo>().OpenPanel();
			break;
		case "Agreement":
			IxnoTor.Instance.GetComponent<CGuiAgreement>().OpenPanel();
			break;
		case "Login":
			IxnoTor.Instance.GetComponent<CGuiUser>().OpenLoginPanel();
			break;
		case "Logout":
			IxnoTor.Instance.GetComponent<CGuiUser>().DoLogout();
			break;
		case "Account":
			IxnoTor.Instance.GetComponent<CGuiUserAccount>().OpenUserAccountPanel();
			break;
		case "Profile":
			break;
		case "AddGeoSound":
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().CreateGeoSound();
			break;
			
		case "GoToLoc":
			UnitySlippyMap.Map.Instance.CenterOnLocation();
			break;
		case "BringToLoc":
			// The map centre is read as longitude first, then latitude, in the order
			// JumpToPosition takes them.
			double[] loc = UnitySlippyMap.Map.Instance.CenterWGS84;
			GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(loc[0], loc[1]);
			break;
			
		case "SelectGeoSoundFromMap":
			// The mode is cleared before the sound course panel reopens, so the next refresh hides
			// this button.
			IxnoTor.Instance.SelectGeoSoundFromMapMode = false;
			var soundCourse = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
			soundCourse.OpenSoundCoursePanel(soundCourse.CurrentMonoSoundCourse != null);
			IxnoTor.Instance.GetComponent<CGuiGeoSound>().ResetSoundCoursePath();
			break;

		case "Test":
			Debug.Log("=========== TEST ===============");
			break;
		case "ImportSDScene":

			// test SD
			UniFileBrowser.use.OpenFileWindow(ImportSDFile);

			break;
		}
	}

	public void test() {
		
		Debug.Log("=========== TEST ===============");
		CImageSelector.Instance.OpenSoundSelector();
	}

	private void ImportSDFile(string filePath)
	{

		var container = new GameObject("SDImporter");
		var importer = container.AddComponent<SDImporter>();
		importer.Import(filePath);
	}
}
