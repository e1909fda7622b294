// Stand-in for AutoUpdater.NET (not served). Start reads the update description (a local file or an
// address), hands it to ParseUpdateInfoEvent to be turned into UpdateInfoEventArgs, and when the
// version there is newer than the running program's, downloads DownloadURL to the temporary folder
// and opens it. The library's own update dialogs and installer are not rebuilt.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal,
        Forced,
        ForcedDownload
    }

    public class Mandatory
    {
        public bool Value { get; set; }
        public Mode UpdateMode { get; set; }
        public string MinimumVersion { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public string CurrentVersion { get; set; }
        public string ChangelogURL { get; set; }
        public string DownloadURL { get; set; }
        public Mandatory Mandatory { get; set; } = new Mandatory();
    }

    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public ParseUpdateInfoEventArgs(string remoteData)
        {
            RemoteData = remoteData;
        }

        public string RemoteData { get; }
        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        public static event ParseUpdateInfoHandler ParseUpdateInfoEvent;
        public static bool Mandatory;
        public static Mode UpdateMode;

        public static void Start(string appCast)
        {
            string remoteData;
            if (File.Exists(appCast))
                remoteData = File.ReadAllText(appCast);
            else
                using (var client = new WebClient())
                    remoteData = client.DownloadString(appCast);

            var args = new ParseUpdateInfoEventArgs(remoteData);
            ParseUpdateInfoEvent?.Invoke(args);
            var info = args.UpdateInfo;
            if (info == null || string.IsNullOrEmpty(info.DownloadURL))
                return;

            var instalada = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            if (!Version.TryParse(info.CurrentVersion, out var disponivel) || disponivel <= instalada)
                return;

            var nome = Path.GetFileName(new Uri(info.DownloadURL).LocalPath);
            var destino = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(nome) ? "update" : nome);
            using (var client = new WebClient())
                client.DownloadFile(info.DownloadURL, destino);
            Process.Start(destino);
        }
    }
}
