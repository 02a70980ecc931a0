/*
 * Declares two enums whose members carry Description attributes with display text; code that reads
 * the attribute gets that text rather than the member name.
 */
using System;
using System.ComponentModel;

namespace BrilaTro.FromERP.U8.Enum
{
    public class EnumClass
    {
    }

    public enum ApiType
    {
        [Description("ABP")]
        ABP,

        [Description("其他")]
        Other
    }


    public enum WorkCenterEnum
    {
        [Description("TQPPQC")]
        TQPPQC,
        [Description("STEAM")]
        STEAM,
        [Description("LATHE")]
        LATHE,
        [Description("MP")]
        MP,
        [Description("PMI")]
        PMI,
        [Description("TESTING")]
        TESTING,
        /// <summary>
        /// The description here is CNC-1 while the member name is CNC, so lookups by description
        /// and by name give different strings.
        /// </summary>
        [Description("CNC-1")]
        CNC,
        [Description("ASSEMBLY")]
        ASSEMBLY,
        [Description("MILL")]
        MILL,
        [Description("JL")]
        JL,
        [Description("SY")]
        SY,
        [Description("PAINT")]
        PAINT,
        [Description("PACK")]
        PACK
    }
}
