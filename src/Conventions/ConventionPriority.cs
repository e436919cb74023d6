namespace Octopus.Tentacle.Conventions
{
    /// <summary>
    /// Readonly fields rather than const, so other assemblies read these values at run time instead
    /// of compiling them in.
    /// </summary>
    public static class ConventionPriority
    {
        /// <summary>
        /// The priority used for pre deploy scripts.
        /// </summary>
        public static readonly int PreDeployScript = 0;

        /// <summary>
        /// The priority used for copying a package into the installation directory.
        /// </summary>
        public static readonly int CopyPackage = 500;

        /// <summary>
        /// The priority used for config files transforms. 
        /// </summary>
        public static readonly int ConfigTransforms = 1000;

        /// <summary>
        /// The priority used for applying variables. 
        /// </summary>
        public static readonly int ConfigVariables = 1001;

        /// <summary>
        /// The priority used for deploy scripts.
        /// </summary>
        public static readonly int DeployScript = 2000;

        /// <summary>
        /// The priority used for installers.
        /// </summary>
        public static readonly int Installers = 4000;

        /// <summary>
        /// The priority used to create IIS sites.
        /// </summary>
        public static readonly int IisWebSite = 5000;

        /// <summary>
        /// The priority used to delete package files (.nupkg) after deployment.
        /// </summary>
        public static readonly int DeletePackageFile = 9000;

        /// <summary>
        /// The priority used for post deploy scripts.
        /// </summary>
        public static readonly int PostDeployScript = 10000;
    }
}
