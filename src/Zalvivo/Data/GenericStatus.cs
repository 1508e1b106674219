/*
 * Lists sixteen shared status words; NONE comes first, so it is the zero value an unset field
 * holds.
 */
namespace Zalvivo.Data
{
	public enum GenericStatus
	{
		NONE,
		ADD,
		BEGIN,
		CONNECT,
		CURRENT,
		CUSTOM,
		DELETE,
		END,
		LOST,
		MOVE,
		NEXT,
		OFF,
		ON,
		SET,
		SPEND,
		WON
	}
}
