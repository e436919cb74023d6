/*
 * Points an IIS web site, or one of its virtual directories, at a new home directory. It splits
 * the combined "site/dir" name and delegates the change to WebServerSupport.
 */
using System.IO;
using System.Linq;
using log4net;

namespace Octopus.Tentacle.Integration.Iis
{
    public class InternetInformationServer : IInternetInformationServer
    {
        readonly ILog log;
        readonly WebServerSupport server = WebServerSupport.Create();

        public InternetInformationServer(ILog log)
        {
            this.log = log;
        }

        public bool OverwriteHomeDirectory(string iisWebSiteNameAndVirtualDirectory, string path)
        {
            var parts = iisWebSiteNameAndVirtualDirectory.Split('/');
            var webSiteName = parts.First();

            // Empty segments are dropped, so "Site//app/" gives site "Site" and virtual directory
            // "app", while "Site" alone passes null.
            var virtualDirPart = parts.Skip(1).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            var virtualDirectoryPath = virtualDirPart.Length > 0 ? string.Join("/", virtualDirPart) : null;

            return server.ChangeHomeDirectory(webSiteName, virtualDirectoryPath, path);
        }
    }
}
