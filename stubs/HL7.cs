/*
 * Stand-in for the HL7 data types and model classes (MinoTia.HL7.ITS, MinoTia.HL7.RMIM) and the
 * HL7 helpers (MinoTia.Utilities), which can't be had here: only the members that aFine.Utils uses.
 */
using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace MinoTia.HL7.ITS
{
    /// <summary>
    /// Instance identifier: a root (an OID or GUID) and an extension within it.
    /// </summary>
    public class II
    {
        public string root;
        public string extension;
    }

    /// <summary>
    /// Coded value.
    /// </summary>
    public class CE
    {
        public string code;
    }

    /// <summary>
    /// Entity name, as its parts.
    /// </summary>
    public class EN
    {
        public List<string> Text = new List<string>();
    }
}

namespace MinoTia.HL7.RMIM
{
    /// <summary>
    /// The person or organisation that created a registry entry.
    /// </summary>
    public class AssignedEntity
    {
        public II id;
        public CE roleClassCode;
        public EN Item;
    }
}

namespace MinoTia.Utilities
{
    public static class HL7Util
    {
        /// <summary>
        /// The name's parts joined by spaces; null for no name.
        /// </summary>
        public static string GetENText(EN name)
        {
            return name == null ? null : string.Join(" ", name.Text);
        }
    }
}
