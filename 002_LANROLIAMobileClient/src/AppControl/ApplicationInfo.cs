namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Version and publisher of the installed app, as the platform reports them.
    /// </summary>
    public class ApplicationInfo
    {
        public string Version { get; set; }
        public int VersionCode { get; set; }
        public string AppURL { get; set; }
        public string Company { get; set; }
        public string CompanyURL { get; set; }
    }
}
