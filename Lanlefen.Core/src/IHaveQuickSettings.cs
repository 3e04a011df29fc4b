/*
 * Declares a source of quick settings that raises an event when they change.
 */
using System;
using System.Collections.Generic;
using Lanlefen.Drivers;

namespace Lanlefen
{
    public interface IHaveQuickSettings
    {
        event EventHandler<QuickSettingsChangedArgs> QuickSettingsChanged;

        IEnumerable<QuickSetting> QuickSettings { get; }
    }
}
