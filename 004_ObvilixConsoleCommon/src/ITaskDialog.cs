/*
 * Declares a dialog bound to a task processor, with retrieve and apply switches, a status message,
 * visibility, the selected workstations and a call that blanks out its settings.
 */
using System;

using Obvilix.Console.SDK;

namespace Obvilix.Console.Common
{
    public interface ITaskDialog
    {
        bool RetrieveEnabled { get; set; }
        bool ApplyEnabled { get; set; }
        string StatusMessage { get; set; }

        void SetTaskProcessor(ITaskProcessor taskProcessor);
        TaskWorkstations SelectedWorkstations { get; set;  }
        bool Visible { get; set; }
        void BlankOutSettings();
    }
}
