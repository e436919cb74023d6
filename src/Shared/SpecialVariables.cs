namespace Octopus.Shared
{
    public static class SpecialVariables
    {
        /// <summary>
        /// "True" makes a deployment extract and run a package version that is already installed.
        /// </summary>
        public static readonly string ForcePackageRedeployment = "ForcePackageRedeployment";
    }
}
