namespace IXNOTOR
{
	// Values of group_type in the group service replies (parsed by name, case-insensitive).
	public enum GroupType
	{
		none,
		trigger_show,
		trigger_hide
	}
}
