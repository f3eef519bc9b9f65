/*
 * Defines the one event category, reported under the name Configuration.
 */
namespace MelraZo.AppEventDefinition
{
    public enum EventCategories
    {
        [EventName("Configuration")]
        Configuration,
    }
}
