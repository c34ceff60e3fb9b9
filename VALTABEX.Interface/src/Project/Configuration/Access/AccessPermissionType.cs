/*
 * Four permission kinds plus alias names; each alias shares a value, so Write, Add and Modify all
 * equal aptReadWrite.
 */
namespace VALTABEX.Interface.Project.Configuration.Access
{
	public enum AccessPermissionType : int
	{
		aptDenyAny			= 0,
		aptReadOnly			= 1,
		aptReadWrite		= 2,
		aptLevelBased		= 3,
		ReadWrite = aptReadWrite,
		Deny = aptDenyAny, Read = aptReadOnly, Reading = aptReadOnly,
		Write = aptReadWrite, Writing = aptReadWrite, Add = aptReadWrite, Modify = aptReadWrite,
		CheckAccessLevel = aptLevelBased
	}
}
