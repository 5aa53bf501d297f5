/*
 * Shared constant file extensions, names and resource settings used across the application.
 */
using System;

namespace MinoTia.aFine.Utils {
  public class aFineConstants {

    public const String TargetFrameworkVersion = "v3.5";

    public const String NarrativeFileExtension = ".nrt";
    public const string SimpProjectExtension = ".smp";
    public const string SimpProjectFileExtension = ".smpproj";
    public const String SubformProjectExtension = ".asf";
    public const string SubformProjectFileExtension = ".csproj";
    public const String FormularProjectExtension = ".afm";
    public const string FormularProjectFileExtension = ".afmproj";
    public const string FormularSLProjectFileExtension = ".afmslproj";
    public const string FormularDataFileExtension = ".dfm";
    public const String SubReportPrefix = "SubRep_";
    public const string ProcessLauncher = "aFine.ProcessLauncher";

    /// <summary>
    /// Matches names ending in ".Resources", then optional underscores, letters and hyphens, then
    /// ".resources", e.g. "X.Resources_ro-RO.resources".
    /// </summary>
    public const string RESOURCE_PATTERN = "^.*\\.Resources[_]*[a-zA-Z\\-]*\\.resources$";
    public const string DEFAULT_LANG = "en-US";
    /// <summary>
    /// Semicolon-separated culture names; the trailing semicolon leaves an empty entry that
    /// AFineResourceManager skips.
    /// </summary>
    public const string SUPPORTED_LANGUAGES = "ro-RO;";

  }
}
