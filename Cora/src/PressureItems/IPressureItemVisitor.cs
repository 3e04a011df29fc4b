/*
 * Visitor contract with Visit overloads for single pressures and pressure sequences.
 */
namespace Lanlefen.PressureItems
{
    internal interface IPressureItemVisitor
    {
        void Visit(SinglePressure item);
        void Visit(PressureSequence item);
    }
}
