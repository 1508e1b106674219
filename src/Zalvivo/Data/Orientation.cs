/*
 * Lists two orientations; Horizontal comes first, so it is the zero default.
 */
namespace Zalvivo.Data
{
	public enum Orientation
	{
		Horizontal,
		Vertical
	}
}
