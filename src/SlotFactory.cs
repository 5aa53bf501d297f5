using System.Collections.Generic;
using MinoTia.aFine.Utils;
using RLUS.DataTypes.Metadata;

namespace MinoTia.Util
{
    /// <summary>
    /// Turns registry entry slots into item properties: one SlotExtractorDelegate for each slot
    /// name that folders and files are read with.
    /// </summary>
    public static class SlotFactory
    {
        private static readonly Dictionary<string, SlotExtractorDelegate> _extractors = new Dictionary<string, SlotExtractorDelegate>
        {
            { "title", FirstValue },
            { "hasChildren", FirstValue },
            { "recordTarget", FirstValue },
            { "creationTime", FirstValue },
            { "description", FirstValue },
        };

        public static bool HasSlotExtractor(string name)
        {
            return _extractors.ContainsKey(name);
        }

        public static object GetObject(string name, Slot slot)
        {
            return _extractors[name](slot);
        }

        /// <summary>
        /// The slot's first value, or null for a slot without values.
        /// </summary>
        private static object FirstValue(Slot slot)
        {
            return slot.slotValues.Item.Count > 0 ? slot.slotValues.Item[0] : null;
        }
    }
}
