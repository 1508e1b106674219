/*
 * Message trigger that fires its events whenever an NLevelLoaded message is dispatched.
 */
namespace Zalvivo.EventTriggers
{
    public class LevelLoadedMessageTrigger : MessageTrigger<NLevelLoaded>
    {

    }
}
