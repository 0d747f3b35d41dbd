// Starts the device stand-in with one EtherNet/IP device and one TORRELIO module. Not a device.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main()
        {
            Device adapter = new Device { IpAddr = "127.0.0.2", MacAddr = "02-00-00-00-00-02", HostName = "adapter", ProductName = "Stand-in adapter" };
            Device module = new Device { IpAddr = "127.0.0.3", MacAddr = "02-00-00-00-00-03", HostName = "module", ProductName = "IO16", IsModule = true, Password = "secret" };
            using (new StandIn(adapter, module))
            {
                Console.WriteLine("Device stand-in: " + adapter.IpAddr + " (EtherNet/IP), " + module.IpAddr + " (TORRELIO module). Ctrl+C ends it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
