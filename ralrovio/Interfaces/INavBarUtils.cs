/*
 * Declares one query returning the navigation bar height as float.
 */
namespace ralrovio.Interfaces
{
    public interface INavBarUtils
    {
        float GetNavigationBarHeight();
    }
}
