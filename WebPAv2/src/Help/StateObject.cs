/*
 * Lists object states, with Disarm as 0 and the default, then Arm, Technical and Deactivation as 1
 * to 3.
 */
namespace WebPAv2.Help
{
    public enum StateObject
    {
        Disarm = 0,
        Arm,
        Technical,
        Deactivation

    }
}
