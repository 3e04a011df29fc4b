using System.Xml;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Interface used for repeatable elements.
    /// </summary>
    public interface IRepeatable : IElement
    {
        /// <summary>
        /// UI size of the element.
        /// </summary>
        Size2D Size { get; }

        /// <summary>
        /// Serializes an item into a given xml node.
        /// </summary>
        void Serialize(XmlDocument doc, XmlElement parentNode);
    }
}
