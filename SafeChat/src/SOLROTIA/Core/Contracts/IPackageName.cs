namespace SOLROTIA.Core.Contracts
{
    /// <summary>
    /// Tells the name of the deployed package, which can be Specified or Unspecified (example auto generated code). 
    /// App code can uese this to choose a corrent design/localization. 
    /// </summary>
    public interface IPackageName
    {
        /// <summary>
        /// Name of the package. 
        /// </summary>
        string PackageName { get;  }
        /// <summary>
        /// App version and build; the combined form is given as its own value.
        /// </summary>
        string AppVersion { get; }

        string Build { get; }

        string VersionAndBuild { get; }

    }
}
