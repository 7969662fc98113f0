/*
 * Message categories, of which there are two: Event and Action.
 */
namespace Telnorex.Models.Enums
{
    public enum MessageCategory
    {
        Event,
        Action
    }
}
