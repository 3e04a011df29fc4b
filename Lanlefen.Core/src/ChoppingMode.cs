/*
 * Names the two chopping modes a caller can select: Average and NthElement.
 */
namespace Lanlefen
{
    public enum ChoppingMode
    {
        Average,
        NthElement
    }
}
