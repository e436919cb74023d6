using System;
using System.Diagnostics;
using System.IO;

namespace Octopus.Tentacle.Integration.Iis
{
    /// <summary>
    /// Changes IIS settings through IIS's command-line tool, appcmd.exe.
    /// </summary>
    public class WebServerSupport
    {
        public static WebServerSupport Create()
        {
            return new WebServerSupport();
        }

        /// <summary>
        /// Points the site, or its virtual directory when one is given, at path; true when appcmd
        /// succeeded.
        /// </summary>
        public bool ChangeHomeDirectory(string webSiteName, string virtualDirectoryPath, string path)
        {
            var appcmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv", "appcmd.exe");
            var arguments = string.Format("set vdir \"{0}/{1}\" -physicalPath:\"{2}\"", webSiteName, virtualDirectoryPath, path);
            using (var process = Process.Start(new ProcessStartInfo(appcmd, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
