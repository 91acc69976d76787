/*
 * Declares a platform call that applies primary-dark and accent colours, given as strings, to the
 * native interface.
 */
namespace ZALTALIA.Core
{
    public interface IUpdateNativeColours
    {
        void UpdateColour(string PrimaryDarkColour, string AccentColour);
    }
}
