/*
 * Static lookup data: a map from component names to relative folder paths, a component XML file
 * name, and a list of allowed DLL names read from a string table. The type holds no logic. Its
 * fields are filled during type initialization, so an exception in any initializer fails the whole
 * type on first use.
 */
using System.Collections.Generic;

namespace JaldeMex.SoftwareUpdate
{
    public static class WhiteListDlls
    {
        /// <summary>
        /// Maps 18 component names to folder paths relative to some base, each ending in a
        /// backslash so a file name can be appended directly. Common sits at the root, seven
        /// entries sit under Core, and the rest sit under Addons, with "AddOns" itself mapping to
        /// the Addons folder. Keys must stay unique, because a duplicate in the initializer throws
        /// during type initialization. The default comparer is case-sensitive, so lookups must
        /// match the key's exact casing.
        /// </summary>
        internal static readonly Dictionary<string, string> DllMappings = new Dictionary<string, string>
        {
            { "Common", @"Common\"},
            { "Help", @"Core\Help\"},
            { "Instruction", @"Core\Instruction\"},
            { "MachineEditor", @"Core\MachineEditor\"},
            { "Passport", @"Core\Passport\"},
            { "RestService", @"Core\RestService\"},
            { "Simulation", @"Core\Simulation\"},
            { "Support", @"Core\Support\"},
            { "AddOns", @"Addons\"},
            { "InteractiveGraphicalObjects", @"Addons\InteractiveGraphicalObjects\"},
            { "Machine", @"Addons\Machine\"},
            { "MachineUpload", @"Addons\MachineUpload\"},
            { "PlcUpload", @"Addons\PlcUpload\"},
            { "ReplaceVariableNames", @"Addons\ReplaceVariableNames\"},
            { "BussInjection", @"Addons\BussInjection\"},
            { "MachineEnhancements", @"Addons\MachineEnhancements\"},
            { "MachineMonitoringDashboard", @"Addons\MachineMonitoringDashboard\"},
            { "HmiCsvvExport", @"Addons\HmiCsvvExport\"},
           };
        /// <summary>
        /// File name only, with no folder. It is readonly rather than const, so its value is read
        /// at run time.
        /// </summary>
        public static readonly string ComponentXmlFile = @"component.xml";

        /// <summary>
        /// Holds 75 entries taken from consecutive StringTable getters, in index order. Each getter
        /// runs once, when the type is initialized.
        /// </summary>
        internal static readonly List<string> AllowedDlls = new List<string>
        {
            StringTable.GetString203(),
            StringTable.GetString204(),
            StringTable.GetString205(),
            StringTable.GetString206(),
            StringTable.GetString207(),
            StringTable.GetString208(),
            StringTable.GetString209(),
            StringTable.GetString210(),
            StringTable.GetString211(),
            StringTable.GetString212(),
            StringTable.GetString213(),
            StringTable.GetString214(),
            StringTable.GetString215(),
            StringTable.GetString216(),
            StringTable.GetString217(),
            StringTable.GetString218(),
            StringTable.GetString219(),
            StringTable.GetString220(),
            StringTable.GetString221(),
            StringTable.GetString222(),
            StringTable.GetString223(),
            StringTable.GetString224(),
            StringTable.GetString225(),
            StringTable.GetString226(),
            StringTable.GetString227(),
            StringTable.GetString228(),
            StringTable.GetString229(),
            StringTable.GetString230(),
            StringTable.GetString231(),
            StringTable.GetString232(),
            StringTable.GetString233(),
            StringTable.GetString234(),
            StringTable.GetString235(),
            StringTable.GetString236(),
            StringTable.GetString237(),
            StringTable.GetString238(),
            StringTable.GetString239(),
            StringTable.GetString240(),
            StringTable.GetString241(),
            StringTable.GetString242(),
            StringTable.GetString243(),
            StringTable.GetString244(),
            StringTable.GetString245(),
            StringTable.GetString246(),
            StringTable.GetString247(),
            StringTable.GetString248(),
            StringTable.GetString249(),
            StringTable.GetString250(),
            StringTable.GetString251(),
            StringTable.GetString252(),
            StringTable.GetString253(),
            StringTable.GetString254(),
            StringTable.GetString255(),
            StringTable.GetString256(),
            StringTable.GetString257(),
            StringTable.GetString258(),
            StringTable.GetString259(),
            StringTable.GetString260(),
            StringTable.GetString261(),
            StringTable.GetString262(),
            StringTable.GetString263(),
            StringTable.GetString264(),
            StringTable.GetString265(),
            StringTable.GetString266(),
            StringTable.GetString267(),
            StringTable.GetString268(),
            StringTable.GetString269(),
            StringTable.GetString270(),
            StringTable.GetString271(),
            StringTable.GetString272(),
            StringTable.GetString273(),
            StringTable.GetString274(),
            StringTable.GetString275(),
            StringTable.GetString276(),
            StringTable.GetString277(),
       };
    }
}
