using UnityEngine;

namespace IXNOTOR
{
	// Sound course panel: a course is a path through geosounds picked on the map.
	public class CGuiSoundCourse : CGuiDialog
	{
		private CDataSoundCourse currentMonoSoundCourse;

		// The course being made or edited; null when none.
		public CDataSoundCourse CurrentMonoSoundCourse {
			get { return currentMonoSoundCourse; }
			set { currentMonoSoundCourse = value; }
		}

		public override void Init()
		{
		}

		public void OpenSoundCoursePanel(bool editing)
		{
			Debug.Log("CGuiSoundCourse: open (editing " + editing + ")");
			OpenPanel();
		}
	}
}
