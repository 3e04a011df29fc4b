namespace Lanlefen.Plate
{
    /// <summary>
    /// Visitor interface for plate contents.
    /// </summary>
    public interface IPlateVisitor
    {
        /// <summary>
        /// A visitor reports cancellation here so that traversal can stop early.
        /// </summary>
        bool IsCancelled { get; }

        /// <summary>
        /// There is one overload per concrete element, so adding an element type means adding a
        /// Visit overload.
        /// </summary>
        void Visit(UserPlate element);
        void Visit(ZLayer element);
        void Visit(Pattern element);
        void Visit(Shape element);
        void Visit(Point element);
    }
}
