/*
 * Builds three display strings about the host computer: the OS version with its bitness, the
 * processor name with its core count, and the total physical memory in MB. Each method first tries
 * one source and falls back to another: an environment variable or /proc/cpuinfo for the
 * processor, and /proc/meminfo or the Windows GlobalMemoryStatusEx call for memory. The methods
 * share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sincronizador.Services.Pdv
{
    /// <summary>
    /// Describes the computer the sincronizador runs on, for its Dispositivo record.
    /// </summary>
    public static class Maquina
    {
        public static string GetOSInformation()
        {
            // For example, a 64-bit OS gives its VersionString followed by " 64 bits".
            return $"{Environment.OSVersion.VersionString} {(Environment.Is64BitOperatingSystem ? "64" : "32")} bits";
        }

        public static string GetProcessorInformation()
        {
            var nome = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            // /proc/cpuinfo is read only when the environment variable is unset or empty; the
            // first "model name" line is used, and the text after its first colon is trimmed.
            if (string.IsNullOrEmpty(nome) && File.Exists("/proc/cpuinfo"))
                nome = File.ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("model name"))
                    .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
            // Trim drops the leading space when no name was found, so the result is then, for
            // example, "(4 núcleos)".
            return $"{nome} ({Environment.ProcessorCount} núcleos)".Trim();
        }

        /// <summary>
        /// Total physical memory in MB, for example "8192 MB".
        /// </summary>
        public static string GetPhysicalMemory()
        {
            // This stays 0 when neither source gives a value, and the result is then "0 MB".
            ulong bytes = 0;
            if (File.Exists("/proc/meminfo"))
            {
                // "MemTotal:       16314500 kB"
                var linha = File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:"));
                // Joining the line's digits gives kB, and multiplying by 1024 gives bytes; for
                // example, 16314500 kB becomes 16706048000 bytes, which is 15932 MB after the
                // integer division below.
                if (linha != null)
                    bytes = ulong.Parse(new string(linha.Where(char.IsDigit).ToArray())) * 1024;
            }
            else
            {
                // dwLength must hold the struct's size before the call, because the native
                // function checks it.
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                if (GlobalMemoryStatusEx(ref status))
                    bytes = status.ullTotalPhys;
            }
            // Integer division drops any fraction of a MB.
            return $"{bytes / (1024 * 1024)} MB";
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the native structure uses, so
        /// ullTotalPhys is read from the right offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);
    }
}
