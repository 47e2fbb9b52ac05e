/*
 * Enumerates message identifiers as implicit sequential values from zero, with MESS_default last;
 * inserting a member shifts every later value.
 */
namespace IXNOTOR
{
	public enum MessageID
	{
		MESS_logout,

		MESS_lostpassword,

		MESS_deletecontact,

		MESS_deletegeosound,

		MESS_deletesoundcourse,

		MESS_deletefavorites,

		MESS_deleteallfavorites,

		MESS_unlinkgeosound,

		MESS_thanksforregisterpremium,

		MESS_thanksforregisterbasic,

		MESS_loadinginprogress,

		MESS_notonyourchannel,

		MESS_norightsonthischannel,

		MESS_quit,

		MESS_default,
	}
}
