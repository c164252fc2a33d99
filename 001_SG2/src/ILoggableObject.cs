/*
 * Lets an object supply its own text for log output.
 */
namespace SG2
{
    public interface ILoggableObject
    {
        string ToLogString();
    }
}
