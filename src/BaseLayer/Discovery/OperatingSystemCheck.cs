/*
 * Identifies the host operating system from Environment.OSVersion.Platform. Windows platform
 * values map directly to enum members. For Unix-like platforms it runs uname -s to tell Linux from
 * Darwin. All work is static, and any platform or kernel name that is not matched yields Unknown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DRADEVIO.OpenAPISDK.BaseLayer.Discovery
{
    public class OperatingSystemCheck
    {
        public enum EnumOperatingSystem
        {
            Unknown,
            Win32NT,
            WinCE,
            Win32Windows,
            Win32S,
            Linux,
            Darwin
        }

        public OperatingSystemCheck()
        {
        }

        /// <summary>
        ///  OS種別取得
        /// </summary>
        public static EnumOperatingSystem GetOS()
        {
            System.OperatingSystem OS = Environment.OSVersion;
            // Switching on the int value lets 128 be handled together with PlatformID.Unix.
            switch ((int)OS.Platform)
            {
                case (int)PlatformID.Win32NT:
                    return EnumOperatingSystem.Win32NT;
                case (int)PlatformID.WinCE:
                    return EnumOperatingSystem.WinCE;
                case (int)PlatformID.Win32Windows:
                    return EnumOperatingSystem.Win32Windows;
                case (int)PlatformID.Win32S:
                    return EnumOperatingSystem.Win32S;
                case (int)PlatformID.Unix:
                case 128:
                    String Kernel = DiscoverUnixKernel();
                    // A null result (every uname attempt failed) or any kernel name other than
                    // these two falls through to Unknown.
                    switch (Kernel)
                    {
                        case "Linux":
                            return EnumOperatingSystem.Linux;
                        case "Darwin":
                            return EnumOperatingSystem.Darwin;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            return EnumOperatingSystem.Unknown;
        }

        private static String DiscoverUnixKernel()
        {
            // The paths are tried in order, and the first one that starts and prints a line
            // decides the result.
            String[] ExeList = {"/usr/bin/uname", "/bin/uname"};
            foreach (String Exe in ExeList)
            {
                try
                {
                    ProcessStartInfo pInfo = new ProcessStartInfo();
                    pInfo.Arguments = "-s";
                    pInfo.RedirectStandardOutput = true;
                    pInfo.RedirectStandardError = true;
                    pInfo.UseShellExecute = false;
                    pInfo.FileName = Exe;
                    using Process p = Process.Start(pInfo);
                    // The first line of output is taken as the kernel name. If there is no line,
                    // Trim throws, and the catch treats this like a failed start and tries the
                    // next path. The using statement disposes the process once the value is read.
                    return p.StandardOutput.ReadLine().Trim();
                }
                catch
                {
                    continue;    // 失敗したら次を試してみる
                }
            }
            return null;        // 全部だめだったら知らない
        }
    }

}
