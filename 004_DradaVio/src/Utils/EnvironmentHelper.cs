/*
 * Supplies the current Beijing time used for all date checks. The value is UTC from the machine
 * clock plus eight hours, corrected by an offset measured against an NTP server when that offset
 * exceeds five minutes. The static constructor measures the offset on first use and subscribes to
 * system time changes to measure it again. A failed query sets the offset to zero, so the plain
 * machine clock is used.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Ink;

namespace DradaVio.Utils
{
    /// <summary>
    /// 获取当前运行环境信息。 如果是 UWP 请使用 Windows.System.Profile.AnalyticsInfo
    /// </summary>
    public class EnvironmentHelper
    {
        public static bool IsUWPEnvironment
        {
            get
            {
                // True when the OS major version is above 6; for example, 10 gives true and 6
                // gives false.
                return Environment.OSVersion.Version.Major > 6;
            }
        }

        /// <summary>
        /// Network time minus machine UTC; it is positive when the machine clock is behind.
        /// </summary>
        private static TimeSpan diff = TimeSpan.Zero;
        /// <summary>
        /// 获取北京时间。
        /// </summary>
        public static DateTime GetBeijingTimeNow
        {
            get
            {
                // The value is UTC+8 whatever the machine's time zone is; the Local kind is only a
                // label.
                return DateTime.SpecifyKind(GetCorrectDateTime().AddHours(8), DateTimeKind.Local);
            }
        }

        /// <summary>
        /// 系统时间变化后重新获取系统时间相差时间差
        /// </summary>
        static EnvironmentHelper()
        {
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            SetRealTimeDiff();
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            SetRealTimeDiff();
        }

        private static void SetRealTimeDiff()
        {
            if (GetNetworkTime(out var realTime))
            {
                diff = realTime - DateTime.UtcNow;
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo($"成功获取网络时间，时间误差 {diff.TotalSeconds} 秒");
            }
            else
            {
                diff = TimeSpan.Zero;
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo($"获取网络时间失败,采用本地时间");
            }
        }

        private static DateTime GetCorrectDateTime()
        {
            // Offsets of five minutes or less are ignored: a 3-minute offset returns machine UTC,
            // while a 10-minute offset returns the corrected time.
            if (Math.Abs(diff.TotalMinutes) > 5)
            {
                if (OutPutWindow.IsDebugModel)
                    OutPutWindow.AddDebugInfo($"修正时间 本地时间{DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss.fff")}" + $"  修正时间{(DateTime.UtcNow + diff).AddHours(8).ToString("yyyy-MM-dd HH:mm:ss.fff")}");
                return DateTime.UtcNow + diff;
            }
            else
            {
                return DateTime.UtcNow;
            }
        }
        private static bool GetNetworkTime(out DateTime realTime)
        {
            var ntpData = new byte[48];
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)
            ulong intPart, fractPart;
            try
            {
                var hostEntry = Dns.GetHostEntry("time.windows.com");
                // Uses the first resolved address on NTP port 123.
                var ipEndPoint = new IPEndPoint(hostEntry.AddressList[0], 123);

                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);
                    // A reply not received within 3000 ms throws, and the catch below reports
                    // failure.
                    socket.ReceiveTimeout = 3000;
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }
            }
            catch (Exception e)
            {
                realTime = DateTime.MinValue;
                return false;
            }

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            intPart = BitConverter.ToUInt32(ntpData, 40);
            fractPart = BitConverter.ToUInt32(ntpData, 44);

            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The fraction counts units of 1/2^32 second, so 0x80000000 adds 500 ms; the result is
            // milliseconds since 1900, the NTP epoch.
            var milliseconds = (intPart * 1000ul) + ((fractPart * 1000ul) / 0x100000000ul);

            //**UTC** time
            realTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);
            return true;
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits; for example, 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) + ((x & 0x0000ff00) << 8) + ((x & 0x00ff0000) >> 8) + ((x & 0xff000000) >> 24));
        }
    }
}
