using UnityEngine;

namespace IXNOTOR
{
	// Sound course panel: a course is a path through geosounds picked on the map.
	public class CGuiSoundCourse : CGuiDialog
	{
		private CDataSoundCourse currentMonoSoundCourse;
		private bool editing;

		// The course being made or edited; null when none.
		public CDataSoundCourse CurrentMonoSoundCourse {
			get { return currentMonoSoundCourse; }
			set { currentMonoSoundCourse = value; }
		}

		public bool Editing {
			get { return editing; }
		}

		public override void Init()
		{
		}

		public void OpenSoundCoursePanel(bool editing)
		{
			this.editing = editing;
			Debug.Log("CGuiSoundCourse: open (editing " + editing + ")");
			OpenPanel();
		}
	}
}
