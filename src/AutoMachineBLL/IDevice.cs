/*
 * Declares the lifecycle and identity members that a device exposes.
 */
namespace AutoMachineBLL
{
    public interface IDevice
    {
        void Init();
        void Start();
        void Stop();
        void Release();
        int DeviceID { get; }
        string DeviceType { get; }
        string ToString();
    }
}
