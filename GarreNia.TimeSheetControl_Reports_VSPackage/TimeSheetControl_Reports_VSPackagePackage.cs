/*
 * Adds a menu command when Visual Studio initializes the package; the command's handler finds or
 * creates the report tool window and shows its frame. The base Initialize runs first, before the
 * command service is requested. If that service is unavailable, no command is added and nothing
 * fails.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    /// <summary>
    /// The package Visual Studio loads: it registers the report tool window and the command that
    /// opens it under View > Other Windows.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(MyToolWindow))]
    [Guid(GuidList.guidTimeSheetControl_Reports_VSPackagePkgString)]
    public sealed class TimeSheetControl_Reports_VSPackagePackage : Package
    {
        protected override void Initialize()
        {
            base.Initialize();

            // The `as` cast gives null when the service is missing or is not an
            // `OleMenuCommandService`, and the command is then silently skipped.
            var commandService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (commandService != null)
            {
                var commandId = new CommandID(GuidList.guidTimeSheetControl_Reports_VSPackageCmdSet, (int)PkgCmdIDList.cmdidTFSTimesheetReport);
                commandService.AddCommand(new MenuCommand(ShowToolWindow, commandId));
            }
        }

        private void ShowToolWindow(object sender, EventArgs e)
        {
            // Instance 0 with create set to true returns the existing window or makes it, so
            // repeated clicks reuse one window.
            ToolWindowPane window = FindToolWindow(typeof(MyToolWindow), 0, true);
            if (window == null || window.Frame == null)
                throw new NotSupportedException("Cannot create the tool window");
            // A failing HRESULT from `Show` becomes an exception.
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }
    }
}
