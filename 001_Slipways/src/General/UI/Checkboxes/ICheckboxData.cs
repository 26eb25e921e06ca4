/*
 * Declares checkbox state: a label, a checked flag, toggling, and a change callback.
 */
using System;

namespace Slipways.General.UI.Checkboxes
{
    public interface ICheckboxData
    {
        string Label { get; }

        bool IsChecked { get; }

        void Toggle();

        void ListenToChanges(Action callback);
    }
}
