/*
 * Panel kinds with explicit, gapped values, where related panels share a tens range, such as
 * INFO_* at 50 to 53 and MENU_* at 80 to 82. UNDEFINED = 0 is the default value.
 */
namespace Zalvivo.UI
{
    public enum UIPanelType
    {
        UNDEFINED = 0,

        DEFAULT = 10,
        BUILD = 20,
        CONFIRMATION = 30,
        ENTITY_NOTIFICATION = 40,
        INFO_POWERPLANT = 50,
        INFO_CABLE = 51,
        INFO_HOUSE = 52,
        INFO_ENTITY = 53,
        MODAL_WINDOW = 60,
        GAME_OVER = 70,
        MENU = 80,
        MENU_PAUSE = 81,
        MENU_LANGUAGE = 82,
        TUTORIAL = 90,
        SPLASH = 100,

        EDITOR = 200,
        COMMUNITY = 210,
        VOTE = 220
    }
}
