namespace IXNOTOR
{
	// Holder of the language list named by CGuiHRTF's alias; same members and values as IXNOTOR.Language.
	public class CLanguage
	{
		public enum Language
		{
			fr = 0,
			en = 1,
			nl = 2,
			fi = 3
		}
	}
}
