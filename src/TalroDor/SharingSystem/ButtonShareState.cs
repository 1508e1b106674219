/*
 * Declares ButtonShareState with no members, so its fields start at 0, which has no name.
 */
namespace TalroDor.SharingSystem
{
	public enum ButtonShareState
	{
	}
}
