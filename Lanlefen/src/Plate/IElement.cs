namespace Lanlefen.Plate
{
    /// <summary>
    /// Element interface for the visitor pattern.
    /// </summary>
    public interface IElement
    {
        /// <summary>
        /// Implementations call the Visit overload that matches their own type.
        /// </summary>
        void Accept(IPlateVisitor visitor);
    }
}
