
/*
 * Thirteen colour names with implicit values 0 to 12 in declaration order.
 */
namespace Zalvivo.UI
{
    public enum ColorName
    {
        GREEN, RED, RED_FLASH, ORANGE, ORANGE_REAL, GREY, BLUE, BLACK, PURPLE,
        HZ_MAX_UNDER, HZ_MIN_UNDER, HZ_MAX_OVER, HZ_MIN_OVER
    }
}
