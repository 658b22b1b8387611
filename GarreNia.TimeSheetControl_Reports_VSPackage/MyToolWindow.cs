namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class MyToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MyToolWindow"/> class.
        /// </summary>
        public MyToolWindow() : base(null)
        {
            // The caption comes from the package resources, so renaming the window means editing
            // the resource string, not this line.
            this.Caption = Resources.ToolWindowTitle;

            // This is the user control hosted by the tool window; Note that, even if this class implements IDispose, 
            // we are not calling Dispose on this object. This is because ToolWindowPane calls Dispose on 
            // the object returned by the Content property.
            this.Content = new TFSTimesheetReportControl();

            // Set the toolbar
            this.BitmapResourceID = 301;
            // The toolbar image is taken from bitmap resource 301 at index 1; both must match an
            // entry in the package resources or the window shows no icon.
            this.BitmapIndex = 1;
        }
    }
}
