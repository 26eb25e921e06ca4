/*
 * Declares combobox data over untyped options: the option list, the current selection, selecting,
 * a change callback, and per-option label, tooltip, enabled and visible checks.
 */
using System;
using System.Collections.Generic;
using Slipways.General.UI.Tooltips;

namespace Slipways.General.UI.Comboboxes
{
    public interface IComboboxData
    {
        IList<object> Options { get; }

        object SelectedOption { get; }

        void Select(object option);

        void ListenToChanges(Action callback);

        string OptionToString(object option);

        Tooltip OptionToTooltip(object option);

        bool IsOptionEnabled(object option);

        bool IsOptionVisible(object option);
    }
}
