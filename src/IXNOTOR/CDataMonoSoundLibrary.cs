/*
 * Names one sound library by doi, with a title that starts empty.
 */
namespace IXNOTOR
{
	public class CDataMonoSoundLibrary : CDataMono
	{
		public string doi;
		public string title = string.Empty;
	}
}
