/*
 * Lists the install, upgrade and uninstall actions, each reported under its EventName.
 */
namespace MelraZo.AppEventDefinition
{
    public enum EventRetentionActions
    {
        [EventName("Install")]
        Install,

        [EventName("Upgrade")]
        Upgrade,

        [EventName("Uninstall")]
        Uninstall,
    }
}
