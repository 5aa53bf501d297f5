/*
 * Delegates for turning named values into metadata slots and back, plus two sets of folder and
 * file names used when packaging templates.
 */
using RLUS.DataTypes.Metadata;
using Metadata = RLUS.DataTypes.Metadata;

namespace MinoTia.aFine.Utils
{
    /// <summary>
    /// Pairs with SlotExtractorDelegate: this one builds a Slot from a name and a value, and the
    /// other reads the value back out of a Slot.
    /// </summary>
    public delegate Slot SlotCreatorDelegate(string name, object o);
    public delegate object SlotExtractorDelegate(Slot slot);

    /// <summary>
    /// Long folder names for the older package layout; several entries share "Source" or
    /// "SimpObjects", so the same name appears under different parent folders.
    /// </summary>
    public static class OldTemplatePackageConstants
    {
        public const string SimpPath = "Simp";
        public const string SimpSourcePath = "Source";
        public const string SubformPath = "Subform";
        public const string SubformSourcePath = "Source";
        public const string SubformSimpPath = "SimpObjects";

        public const string FormularPath = "Formular";
        public const string FormularSourcePath = "Source";
        public const string FormularSimpPath = "SimpObjects";
        public const string FormularSubformPath = "Subforms";

        public const string Silverlight = "Silverlight";
        public const string SilverlightExtension = "Silverlight.dll";
        public const string DottedSilverlightExtension = ".Silverlight.dll";

        // URI for package relationship, document belongs to package
        public const string PackageRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/document";
        // URI for depending resources
        public const string ResourceRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/required-resource";
    }

    /// <summary>
    /// Short names for the newer package layout, sharing most member names with the older class but
    /// lacking its subform source and subform object entries; it adds a rendering source file name
    /// and a separator for sub-page names.
    /// </summary>
    public static class NewTemplatePackageConstants
    {
        public const string SimpPath = "S";        
        public const string SimpSourcePath = "Src";
        public const string SubformPath = "SF";

        public const string FormularPath = "F";
        public const string FormularSourcePath = "Src";
        public const string FormularSimpPath = "SO";
        public const string FormularSubformPath = "SBF";

        public const string Silverlight = "SL";
        public const string SilverlightExtension = "SL.dll";
        /// <summary>
        /// Suffix with its leading dot, for appending to a base name; SilverlightExtension holds
        /// the same text without the dot.
        /// </summary>
        public const string DottedSilverlightExtension = ".SL.dll";

        public const string RenderingEventerFile = "RenderingEventer.cs";

        public const string SubPageNameSeparator = "$";

        // URI for package relationship, document belongs to package
        public const string PackageRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/document";
        // URI for depending resources
        public const string ResourceRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/required-resource";
    }
}
