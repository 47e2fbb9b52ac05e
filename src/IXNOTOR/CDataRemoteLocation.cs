/*
 * Names a remote location by its doi alone; nothing else is kept.
 */
namespace IXNOTOR
{
	public class CDataRemoteLocation : CData
	{
		public string doi;
	}
}
