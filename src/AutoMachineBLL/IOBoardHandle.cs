/*
 * Singleton access to the IOC0640 digital I/O: it reads and writes single bits and keeps the input
 * array held by DeviceManager's IO board in step with the hardware. IoBoardInPutThread starts a
 * background poll over inputs 0 to 5. It compares each fresh reading with the stored one and calls
 * IoInPutMethod on rising and falling edges. IoInPutMethod advances the shared CurrentInfo.Trigger
 * station counter and fires a vision trigger on one input, and resets the counter on another.
 */
using csIOC0640;
using System.Threading.Tasks;
using AutoMachineModel;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public class IOBoardHandle
    {
        /// <summary>
        /// Invoked whenever the station counter wraps past StationNumber or is reset by the IN3
        /// input.
        /// </summary>
        public DelResetLight DelResetLight;

        private static IOBoardHandle instance = new IOBoardHandle();
        public static IOBoardHandle Instance
        {
            get
            {
                return instance;
            }
        }
        private IOBoardHandle() { }

        public bool[] InPut
        {
            get
            {
                return DeviceManager.Instance.DeviceIOBoard.InPut;
            }
            set
            {
                DeviceManager.Instance.DeviceIOBoard.InPut = value;
            }
        }
        public bool[] Output
        {
            get
            {
                return DeviceManager.Instance.DeviceIOBoard.Output;
            }
        }
        //设置OUT
        public  void SetOutPut(int i, bool b)
        {
            // The output bit is active-low: b true writes 0 and b false writes 1.
            if (!b)
            {
                IOC0640.ioc_write_outbit(0, (ushort)i, 1);
            }
            if (b)
            {
                IOC0640.ioc_write_outbit(0, (ushort)i, 0);
            }
        }
        public  void SetOutPut2(int i)
        {
            // Pulses the output on (0) for 200 ms and then off (1) on a pool thread, so the caller
            // is not blocked.
            Task.Run(() =>
            {
                IOC0640.ioc_write_outbit(0, (ushort)i, 0);
                System.Threading.Thread.Sleep(200);
                IOC0640.ioc_write_outbit(0, (ushort)i, 1);
            });
        }
        //读IN
        public  bool ReadInPut(int i)
        {
            // The reading is the inverse of the bit level: 0 reads as true, 1 as false, and any
            // other return code as false.
            switch (IOC0640.ioc_read_inbit(0, (ushort)i))
            {
                case 0: return true;
                case 1: return false;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// 读取传感器触发
        /// </summary>
        public  void IoBoardInPutThread()
        {
            
            Task.Run(() =>
            {
                // Seeds the stored states before edge detection starts, so levels present at
                // startup are not taken as edges.
                for (int i = 0; i < 6; i++)
                {
                    InPut[i] = ReadInPut(i);
                    System.Threading.Thread.Sleep(10);
                }
                while (true)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        // While this flag is false, inputs are not read and the stored state keeps
                        // its old value. A change made during that time is therefore reported as
                        // an edge once reading resumes.
                        if (VisionHandle.VisionRuning)
                        {
                            bool zt = InPut[i];
                            InPut[i] = ReadInPut(i);
                            if (InPut[i] && zt == false)//上升
                            {
                                IoInPutMethod(i, true);
                            }
                            if (InPut[i] == false && zt == true)//下降
                            {
                                IoInPutMethod(i, false);
                            }
                        }
                        // At 10 ms per input, one pass over all six inputs takes roughly 60 ms.
                        System.Threading.Thread.Sleep(10);
                    }
                }
            });
        }
        /// <summary>
        /// 传感器触发
        /// </summary>
        /// <param name="i"></param>
        public  void IoInPutMethod(int i, bool UpOrDown)
        {
            switch (i)
            {
                case (int)EquipmentInPut.PROGRAM_BOARD_IN2:
                    // Only the rising edge counts, and only when a vision run is not already
                    // marked as running.
                    if (UpOrDown)
                    {
                        if (VisionHandle.VisionRunning)
                        {
                            break;
                        }
                        else
                        {
                            VisionHandle.VisionRunning = true;
                            SetOutPut(4, true);
                            // The station counter advances only when In.安全光栅 is false. With
                            // StationNumber 4, Trigger 4 becomes 5, wraps to 1 and fires
                            // DelResetLight.
                            if (!InPut[In.安全光栅])
                            {
                                CurrentInfo.Trigger++;
                                if (CurrentInfo.Trigger > ConfigManager.Instance.ConfigSave.StationNumber)
                                {
                                    CurrentInfo.Trigger = 1;
                                    DelResetLight?.Invoke();
                                }
                            }
                            // After a reset to 0 while In.安全光栅 is true, no increment happens, so
                            // this step keeps the station index at least 1.
                            if (CurrentInfo.Trigger == 0)//特殊情况执行
                            {
                                CurrentInfo.Trigger = 1;
                            }
                            VisionHandle.Instance.Trigger(!InPut[In.安全光栅]);
                        }
                    }
                    break;
                case (int)EquipmentInPut.PROGRAM_BOARD_IN3_UpDown:
                    // This case runs on both edges of the input because UpOrDown is not checked.
                    // The next counted IN2 rise then starts again at station 1.
                    CurrentInfo.Trigger = 0;
                    SetOutPut((int)EquipmentOutPut.PROGRAM_BOARD_OUT1_Beta, false);
                    DelResetLight?.Invoke();
                    break;

                case (int)EquipmentInPut.PROGRAM_BOARD_IN4_Line2:
                    break;
                case (int)EquipmentInPut.PROGRAM_BOARD_IN5_Cylinder2:
                    break;
                default:
                    break;
            }
        }
    }
}
