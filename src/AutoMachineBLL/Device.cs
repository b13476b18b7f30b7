/*
 * Abstract base for devices. The public Init, Start, Stop and Release methods each forward to a
 * matching abstract Do method that subclasses implement. DeviceID returns 0 unless a subclass
 * overrides it.
 */
namespace AutoMachineBLL
{
    public abstract class Device : IDevice
    {
        /// <summary>
        /// 创建连续抽象方法
        /// </summary>
        public abstract void DoInit();
        public abstract void DoStart();
        public abstract void DoStop();
        public abstract void DoRelease();
        public abstract string DeviceType { get; }
        public abstract override string ToString();

        /// <summary>
        /// 实现
        /// </summary>
        public Device()
        {
        }
        public  void Init()
        {
            DoInit();
        }
        public  void Start()
        {
           DoStart();
        }
        public  void Stop()
        {
            DoStop();
        }
        public  void Release()
        {
            DoRelease();
        }
        public virtual int DeviceID { get { return 0; } }
    }
    
}
