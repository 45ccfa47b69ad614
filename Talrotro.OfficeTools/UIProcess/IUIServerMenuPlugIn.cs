using System;

namespace Talrotro.OfficeTools.UIProcess
{
    /// <summary>
    /// A menu entry that the add-in's host shows while DisplayAsMenu is true, labelled
    /// TriggerText, and that runs Trigger when chosen.
    /// </summary>
    public interface IUIServerMenuPlugIn
    {
        bool DisplayAsMenu { get; }

        string TriggerText { get; }

        EventHandler Trigger { get; }
    }
}
