namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Common settings shared across the all the process of SupportAssist Client.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// 64-bit Root folder under Program Files to store all the installation related content.
        /// </summary>
        public const string ProgramFileRootFolder = "SupportAssistAgent";

        /// <summary>
        /// Root folder under ProgramData to store all the user specific data, logs, config, settings, etc.
        /// </summary>
        public const string ProgramDataRootFolder = "SupportAssist";

        /// <summary>
        /// Registry key under which all the registries are stored.
        /// </summary>
        public const string RegistryRootFolder = "SupportAssistAgent";

        /// <summary>
        /// Client ProductCode used to identity the 'installed version' on x64 platform.
        /// Note: Product Code has to change between major version.
        /// </summary>
        /// <remarks>DO NOT MODIFY as MSIX installer depends on this value.</remarks>
        public const string ProductCodeX64 = "{93D44311-C3E0-4FCD-A924-BFAD0AD80525}";
        /// <summary>
        /// Header text shown on the splash screen.
        /// </summary>
        public const string SplashScreenHeader = "SupportAssist for Business PCs";
    }
}
