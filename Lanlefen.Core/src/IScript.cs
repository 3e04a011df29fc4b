/*
 * Declares a named script with a display order and a sequence of untyped actions.
 */
using System.Collections.Generic;

namespace Lanlefen
{
    public interface IScript
    {
        int DisplayOrder { get; }

        string Name { get; }

        IEnumerable<object> Actions { get; }
    }
}
