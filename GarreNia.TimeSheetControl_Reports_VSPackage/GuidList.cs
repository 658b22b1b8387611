/*
 * Holds the GUID strings that identify the package, its command set and its tool window
 * persistence, together with the command set's GUID already parsed into a Guid value.
 */
using System;

namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    static class GuidList
    {
        public const string guidTimeSheetControl_Reports_VSPackagePkgString = "45f9dcfc-497a-46ff-9514-974faf3b13d5";
        public const string guidTimeSheetControl_Reports_VSPackageCmdSetString = "071adf7b-ff9a-4928-9713-699d2eb422ef";
        public const string guidToolWindowPersistanceString = "23999121-4f2d-442b-8948-4b84b8f6d148";
        public static readonly Guid guidTimeSheetControl_Reports_VSPackageCmdSet = new Guid(guidTimeSheetControl_Reports_VSPackageCmdSetString);
    };
}
