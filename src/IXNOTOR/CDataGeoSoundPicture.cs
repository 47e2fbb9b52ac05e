namespace IXNOTOR
{
	// One picture of a geosound's carousel (listGeoSoundPicture reply item).
	public class CDataGeoSoundPicture : CData
	{
		public string doi;
		public string url = string.Empty;
		public string localname = string.Empty;
		public bool carousel = true;
	}
}
