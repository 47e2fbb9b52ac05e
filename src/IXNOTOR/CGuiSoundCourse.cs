using EVENTS;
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

		public override void DispatchEvent(GameEvent e)
		{
			if (e.target != GetType().Name)
				return;
			switch (e.gameEvent) {
			case GameEventType.Open:
				// The course is the current sound-course channel; its markers are the course's.
				if (CChannel.Instance.isSoundCourse) {
					CurrentMonoSoundCourse = new CDataSoundCourse() { doi = CChannel.Instance.CurrentChannel.doi, title = CChannel.Instance.CurrentChannel.title };
					foreach (MarkerInfo info in CDisplaySoundCourseMarker.GeoMarkers.Values)
						info.marker.MarkerLinkedToSoundCourse = true;
					OpenSoundCoursePanel(true);
				}
				break;
			case GameEventType.SelectGeoSoundFromMap:
				// The map shows the course's markers to pick from; the navigation bar brings the panel back.
				IxnoTor.Instance.SelectGeoSoundFromMapMode = true;
				ClosePanel();
				break;
			default:
				// Close, as every dialog.
				base.DispatchEvent(e);
				break;
			}
		}

		public void OpenSoundCoursePanel(bool editing)
		{
			Debug.Log("CGuiSoundCourse: open (editing " + editing + ")");
			OpenPanel();
		}
	}
}
