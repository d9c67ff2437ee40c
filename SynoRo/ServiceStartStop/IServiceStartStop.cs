/*
 * Declares starting and stopping a background service identified by its class name.
 */
namespace ServiceStartStop
{
    public interface IServiceStartStop
    {
        void Start(string Service_Class_Name_1);
        void Stop(string Service_Class_Name_1);
    }
}
