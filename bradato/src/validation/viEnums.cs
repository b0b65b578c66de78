/*
 * Integer-backed enumerations shared by validation: acknowledgment release, product edition,
 * exception categories, field format kinds, severity of reported items, message standard,
 * definition levels, and special elements whose values are counts or control numbers. Members
 * carry explicit numbers, so renumbering one changes what any integer cast to that enum means.
 */
namespace bradato.validation
{
    public enum vi997Release : int
    {
        X12_40X0 = 0,
        X12_50X0 = 1,
    }

    public enum viEdition : int
    {
        /// <summary>
        /// Run passes Enterprise when checking the license.
        /// </summary>
        Lite = 7,
        Enterprise = 8,
    }

    public enum viExceptionType : int
    {
        Undefined = 0,
        InvalidFormat = 1,
        Overflow = 2,
        Format = 3,
        ArgumentNull = 4,
        LoadFailed = 5,
        SaveFailed = 6,
        MalformedDataPath = 7,
        ScriptLoadFailed = 8,
        LicenseNotValid = 9,
        IniFileNotFound = 10,
        Reserved = 11,
    }

    public enum viFormatType : int
    {
        None = 0,
        Integer = 1,
        Numeric = 2,
        RegularExpression = 3,
        DateTime = 4,
    }

    public enum viInfoItemType : int
    {
        /// <summary>
        /// The error and warning list handlers each keep only items of their own severity.
        /// </summary>
        Info = 1,
        Warning = 2,
        Error = 3,
    }

    public enum viMessageType : int
    {
        EDIX12 = 0,
        EDIFACT = 1,
    }

    public enum viObjectDefType : int
    {
        Message = 0,
        Segment = 1,
        Element = 2,
        SubElement = 3,
    }

    public enum viSpecialType : int
    {
        None = 0,
        SESegmentCount = 1,
        GEGroupCount = 2,
        CNTCount = 3,
        UNTSegmentCount = 5,
        UNZGroupCount = 6,
        ISAControlNumber = 11,
        GSControlNumber = 12,
        STControlNumber = 13,
        SEControlNumber = 14,
        GEControlNumber = 15,
        IEAControlNumber = 16,
        UNBControlNumber = 20,
        UNZControlNumber = 21,
        UNHControlNumber = 22,
        UNTControlNumber = 23,
    }
}
