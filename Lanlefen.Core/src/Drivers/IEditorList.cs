/*
 * Declares a collection of quantified values that can produce a duplicate of itself.
 */
using System.Collections.Generic;

namespace Lanlefen.Drivers
{
    public interface IEditorList<T> : ICollection<T> where T:QuantifiedValue
    {
        IEditorList<T> Duplicate();
    }
}
