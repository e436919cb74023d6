/*
 * Declares one IIS operation that points a site or virtual directory at a new path and returns a
 * bool.
 */
namespace Octopus.Tentacle.Integration.Iis
{
    public interface IInternetInformationServer
    {
        bool OverwriteHomeDirectory(string iisWebSiteNameAndVirtualDirectory, string path);
    }
}
