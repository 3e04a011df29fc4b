/*
 * Names a ruler's orientation, which is either Right or Left.
 */
namespace Lanlefen.Ruler
{
    public enum RulerOrientation
    {
        Right,
        Left
    }
}
