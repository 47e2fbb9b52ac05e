/*
 * Plain counterpart of CDataMonoSoundLibrary: a library's doi and its title, empty by default.
 */
namespace IXNOTOR
{
	public class CDataSoundLibrary : CData
	{
		public string doi;
		public string title = string.Empty;
	}
}
