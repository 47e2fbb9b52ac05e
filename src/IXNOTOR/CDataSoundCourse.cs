/*
 * Names one sound course by doi, with a title that starts empty.
 */
namespace IXNOTOR
{
	public class CDataSoundCourse : CData
	{
		public string doi;
		public string title = string.Empty;
	}
}
