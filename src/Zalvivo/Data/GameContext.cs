/*
 * Lists three game contexts; DEFAULT comes first, so it is the zero value an unset field holds.
 */
namespace Zalvivo.Data
{
	public enum GameContext
	{
		DEFAULT,
		CAMERA_CONTROL,
		BUILD_ENTITY
	}
}
