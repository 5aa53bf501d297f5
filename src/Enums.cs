/*
 * Shared enumerations naming file kinds in folder tree nodes, report render formats, shell
 * launcher extensions and runtime modes.
 */
namespace MinoTia.aFine.Utils
{
    /// <summary>
    /// Enumeration that specifies the types of the file in the node.
    /// </summary>
    public enum FOLDER_TREE_FILE_TYPES { SMP, AFM };

    public enum RenderFormat { Pdf, Excel, Image }

    /// <summary>
    /// Enumeration that defines the different types of shell launcher extensions.
    /// </summary>
    public enum SHELL_LAUNCHER_EXTENSIONS { RDLC };

    public enum RuntimeMode { HM3, aFine };
}
