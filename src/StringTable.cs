namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// The code hides its own strings behind this table, and the table is not in the source. Each
    /// method returns a placeholder of ours, never the hidden text: in the form its caller needs
    /// (a GUID, a URL, a file pattern, a template, a path piece), and neutral otherwise. The URLs
    /// name hosts under .invalid, so they are reached only through a proxy setting.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString2() => "StringTable 2";

        /// <summary>Placeholder: a template with one hole for the attempt number.</summary>
        internal static string GetString3() => "StringTable 3 {Attempt}";

        internal static string GetString4() => "StringTable 4";

        /// <summary>Placeholder: a template with one hole for the attempt number.</summary>
        internal static string GetString5() => "StringTable 5 {Attempt}";

        internal static string GetString6() => "StringTable 6";

        /// <summary>Placeholder: a registry value name.</summary>
        internal static string GetString7() => "StringTable7";

        /// <summary>Placeholder: a file name.</summary>
        internal static string GetString10() => "StringTable10";

        /// <summary>Placeholder: the name of an environment variable that holds a folder.</summary>
        internal static string GetString14() => "HOME";

        /// <summary>Placeholder: a folder name.</summary>
        internal static string GetString17() => "StringTable17";

        /// <summary>Placeholder: a folder name.</summary>
        internal static string GetString18() => "StringTable18";

        /// <summary>Placeholder: a folder name.</summary>
        internal static string GetString19() => "StringTable19";

        /// <summary>Placeholder: a log property name.</summary>
        internal static string GetString20() => "StringTable20";

        /// <summary>Placeholder: a log property name.</summary>
        internal static string GetString21() => "StringTable21";

        /// <summary>Placeholder: a log file name.</summary>
        internal static string GetString23() => "StringTable23";

        /// <summary>Placeholder: a log file name.</summary>
        internal static string GetString24() => "StringTable24";

        /// <summary>Placeholder: a library file name.</summary>
        internal static string GetString42() => "StringTable42.dll";

        /// <summary>Placeholder: a SHA-256 placeholder, 64 hex digits.</summary>
        internal static string GetString43() => "0000000000000000000000000000000000000000000000000000000000000000";

        /// <summary>Placeholder: a library file name.</summary>
        internal static string GetString44() => "StringTable44.dll";

        /// <summary>Placeholder: a SHA-256 placeholder, 64 hex digits.</summary>
        internal static string GetString45() => "0000000000000000000000000000000000000000000000000000000000000000";

        /// <summary>Placeholder: the pattern that matches library files.</summary>
        internal static string GetString47() => "*.dll";

        /// <summary>Placeholder: a URL on a name that resolves nowhere.</summary>
        internal static string GetString48() => "http://stringtable48.invalid/";

        /// <summary>Placeholder: a URL on a name that resolves nowhere.</summary>
        internal static string GetString50() => "http://stringtable50.invalid/";

        /// <summary>Placeholder: a URL on a name that resolves nowhere.</summary>
        internal static string GetString60() => "http://stringtable60.invalid/";

        /// <summary>Placeholder: a product GUID of ours.</summary>
        internal static string GetString69() => "8dbe17f2-27ae-4d4a-a056-11d713be5083";

        internal static string GetString70() => "StringTable70";

        internal static string GetString77() => "StringTable 77";

        internal static string GetString78() => "StringTable78";

        internal static string GetString79() => "StringTable 79";

        internal static string GetString80() => "StringTable 80";

        /// <summary>Placeholder: the marker of a version that was not found.</summary>
        internal static string GetString86() => "StringTable86";

        /// <summary>Placeholder: the trust API's generic-verify action (WINTRUST_ACTION_GENERIC_VERIFY_V2).</summary>
        internal static string GetString166() => "00AAC56B-CD44-11d0-8CC2-00C04FC295EE";

        /// <summary>Placeholders 203 to 277: path pieces that start with a backslash, appended to a folder.</summary>
        internal static string GetString203() => @"\StringTable203.dll";
        internal static string GetString204() => @"\StringTable204.dll";
        internal static string GetString205() => @"\StringTable205.dll";
        internal static string GetString206() => @"\StringTable206.dll";
        internal static string GetString207() => @"\StringTable207.dll";
        internal static string GetString208() => @"\StringTable208.dll";
        internal static string GetString209() => @"\StringTable209.dll";
        internal static string GetString210() => @"\StringTable210.dll";
        internal static string GetString211() => @"\StringTable211.dll";
        internal static string GetString212() => @"\StringTable212.dll";
        internal static string GetString213() => @"\StringTable213.dll";
        internal static string GetString214() => @"\StringTable214.dll";
        internal static string GetString215() => @"\StringTable215.dll";
        internal static string GetString216() => @"\StringTable216.dll";
        internal static string GetString217() => @"\StringTable217.dll";
        internal static string GetString218() => @"\StringTable218.dll";
        internal static string GetString219() => @"\StringTable219.dll";
        internal static string GetString220() => @"\StringTable220.dll";
        internal static string GetString221() => @"\StringTable221.dll";
        internal static string GetString222() => @"\StringTable222.dll";
        internal static string GetString223() => @"\StringTable223.dll";
        internal static string GetString224() => @"\StringTable224.dll";
        internal static string GetString225() => @"\StringTable225.dll";
        internal static string GetString226() => @"\StringTable226.dll";
        internal static string GetString227() => @"\StringTable227.dll";
        internal static string GetString228() => @"\StringTable228.dll";
        internal static string GetString229() => @"\StringTable229.dll";
        internal static string GetString230() => @"\StringTable230.dll";
        internal static string GetString231() => @"\StringTable231.dll";
        internal static string GetString232() => @"\StringTable232.dll";
        internal static string GetString233() => @"\StringTable233.dll";
        internal static string GetString234() => @"\StringTable234.dll";
        internal static string GetString235() => @"\StringTable235.dll";
        internal static string GetString236() => @"\StringTable236.dll";
        internal static string GetString237() => @"\StringTable237.dll";
        internal static string GetString238() => @"\StringTable238.dll";
        internal static string GetString239() => @"\StringTable239.dll";
        internal static string GetString240() => @"\StringTable240.dll";
        internal static string GetString241() => @"\StringTable241.dll";
        internal static string GetString242() => @"\StringTable242.dll";
        internal static string GetString243() => @"\StringTable243.dll";
        internal static string GetString244() => @"\StringTable244.dll";
        internal static string GetString245() => @"\StringTable245.dll";
        internal static string GetString246() => @"\StringTable246.dll";
        internal static string GetString247() => @"\StringTable247.dll";
        internal static string GetString248() => @"\StringTable248.dll";
        internal static string GetString249() => @"\StringTable249.dll";
        internal static string GetString250() => @"\StringTable250.dll";
        internal static string GetString251() => @"\StringTable251.dll";
        internal static string GetString252() => @"\StringTable252.dll";
        internal static string GetString253() => @"\StringTable253.dll";
        internal static string GetString254() => @"\StringTable254.dll";
        internal static string GetString255() => @"\StringTable255.dll";
        internal static string GetString256() => @"\StringTable256.dll";
        internal static string GetString257() => @"\StringTable257.dll";
        internal static string GetString258() => @"\StringTable258.dll";
        internal static string GetString259() => @"\StringTable259.dll";
        internal static string GetString260() => @"\StringTable260.dll";
        internal static string GetString261() => @"\StringTable261.dll";
        internal static string GetString262() => @"\StringTable262.dll";
        internal static string GetString263() => @"\StringTable263.dll";
        internal static string GetString264() => @"\StringTable264.dll";
        internal static string GetString265() => @"\StringTable265.dll";
        internal static string GetString266() => @"\StringTable266.dll";
        internal static string GetString267() => @"\StringTable267.dll";
        internal static string GetString268() => @"\StringTable268.dll";
        internal static string GetString269() => @"\StringTable269.dll";
        internal static string GetString270() => @"\StringTable270.dll";
        internal static string GetString271() => @"\StringTable271.dll";
        internal static string GetString272() => @"\StringTable272.dll";
        internal static string GetString273() => @"\StringTable273.dll";
        internal static string GetString274() => @"\StringTable274.dll";
        internal static string GetString275() => @"\StringTable275.dll";
        internal static string GetString276() => @"\StringTable276.dll";
        internal static string GetString277() => @"\StringTable277.dll";
    }
}
