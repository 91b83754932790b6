/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace TheseusAD.Extensions
{
    internal class SMStream { }
}
