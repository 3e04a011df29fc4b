/*
 * Event data that carries one read-only return value chosen when the event is raised.
 */
using System;

namespace Lanlefen.Controls
{
    public class CloseRequestArgs : EventArgs
    {
        public object ReturnValue { get; }

        public CloseRequestArgs(object returnValue)
        {
            ReturnValue = returnValue;
        }
    }
}
