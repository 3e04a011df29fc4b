using System;
using System.Collections.Generic;

namespace Lanlefen
{
    public static class SettingsHelper
    {
        /// <summary>
        /// A user change of the value calls setter; running the action added to unregister stops
        /// that.
        /// </summary>
        public static void RegisterSyncHandler<T>(QuantifiedValueT<T> quantifiedValue, Action<T> setter, IList<Action> unregister) where T : struct
        {
            quantifiedValue.UserChanged += setter;
            unregister.Add(() => quantifiedValue.UserChanged -= setter);
        }
    }
}
