/*
 * Declares one bool check for location permission, implemented per platform.
 */
namespace ralrovio.Interfaces
{
    public interface IPermission
    {
        bool CheckLocationPermission();
    }
}
