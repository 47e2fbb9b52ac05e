/*
 * Plain user record with doi, names, email, company, avatar file and type; strings start empty and
 * the type starts as Part, as in CDataMonoUser.
 */
namespace IXNOTOR
{
	public class CDataUser : CData
	{
		public string userdoi = string.Empty;
		public string firstname = string.Empty;
		public string lastname = string.Empty;
		public string fullname = string.Empty;
		public string email = string.Empty;
		public string company = string.Empty;
		public UserType userType = UserType.Part;
		public string avatarfilename = string.Empty;
	}
}
