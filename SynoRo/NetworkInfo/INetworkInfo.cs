/*
 * Declares checks for whether a network is available and whether it is connected.
 */
namespace NetworkInfo
{
    public interface INetworkInfo
    {
        bool NetworkIsAvailable();
        bool NetworkIsConnected();
    }
}
