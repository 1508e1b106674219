/*
 * Lists the kinds of entity notification; NONE comes first, so it is the zero value an unset field
 * holds.
 */
namespace Zalvivo.Data
{
	public enum EntityNotificationType
	{
		NONE,
		BREAKDOWN,
		HAPPY,
		NOT_CONNECTED,
		OVERLOADED,
		POWER_SHORTAGE,
		PRODUCER,
		UNDER_CONSTRUCTION
	}
}
