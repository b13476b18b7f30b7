/*
 * Declares a callback type that receives one line of vision log text.
 */
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public delegate void ShowVisionLog(string Str);
}
