/*
 * Three rules for handling unavailable conversation participants.
 */
namespace LORVEVEX.ScenarioSpecific.CommandDemo
{
    public enum ConverationType
    {
        STOP_AT_FIRST_UNAVAILABLE_PARTICIPANT,
        FILTER_OUT_UNAVAILABLE_PARTICIPANTS,
        ALL_PARTICIPANTS_MUST_BE_AVAILABLE
    }
}
