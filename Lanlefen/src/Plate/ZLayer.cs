using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Lanlefen.Plate
{
    /// <summary>
    /// Class representing a ZLayer within a <see cref="UserPlate"/>
    /// </summary>
    public class ZLayer : IElement
    {
        private string name;

        private Length zLevel;
        
        /// <summary>
        /// Gets or sets the name. Cannot be NULL.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="value"/>  is <c>NULL</c></exception>
        public string Name
        {
            get { return name; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Name");
                }

                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the z level.
        /// </summary>
        /// <value>
        /// The height of this instance.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// ZLevel
        /// Cannot be negative.
        /// </exception>
        public Length ZLevel
        {
            get { return zLevel; }
            set
            {
                // A zero level is allowed; only negative levels are rejected.
                if (value < Length.Zero)
                {
                    throw new ArgumentOutOfRangeException("ZLevel", "Cannot be negative.");
                }

                zLevel = value;
            }
        }

        /// <summary>
        /// Gets the patterns.
        /// </summary>
        /// <value>
        /// The patterns.
        /// </value>
        public List<Pattern> Patterns { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZLayer" /> class.
        /// </summary>
        /// <param name="name">The name. Cannot be NULL.</param>
        /// <param name="zLevel">The z level.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// zLevel
        /// or
        /// ZLevel
        /// Cannot be negative.
        /// </exception>
        /// <exception cref="ArgumentNullException">name</exception>
        public ZLayer(string name, Length zLevel)
        {
            Name = name;
            ZLevel = zLevel;
            Patterns = new List<Pattern>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZLayer" /> with an empty <see cref="Name"/>.
        /// </summary>
        /// <param name="zLevel">The z level.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// zLevel
        /// Cannot be negative.
        /// </exception>
        public ZLayer(Length zLevel)
            : this(string.Empty, zLevel)
        { }

        /// <inheritdoc />
        public void Accept(IPlateVisitor visitor)
        {
            if (visitor.IsCancelled)
            {
                return;
            }

            visitor.Visit(this);
            // Cancellation is checked between patterns so a long layer stops early.
            for (int i = 0; i < Patterns.Count && !visitor.IsCancelled; i++)
            {
                Patterns[i].Accept(visitor);
            }
        }
        
        /// <inheritdoc />
        public void Serialize(XmlDocument doc, XmlElement parentNode)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            if (parentNode == null)
            {
                throw new ArgumentNullException("parentNode");
            }

            XmlElement node = doc.CreateElement("ZLayer");

            // The name is trimmed on save, so a name with surrounding spaces does not round-trip
            // exactly.
            node.SetAttribute("Name", Name.Trim());
            node.SetAttribute("ZLevel", ZLevel.ToString());

            foreach (Pattern pattern in Patterns)
            {
                pattern.Serialize(doc, node);
            }

            parentNode.AppendChild(node);
        }

        /// <summary>
        /// Deserializes the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Deserialized <see cref="ZLayer"/>.</returns>
        /// <exception cref="ArgumentNullException">element</exception>
        public static ZLayer Deserialize(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // A missing Name or ZLevel attribute causes a NullReferenceException rather than a
            // descriptive error.
            var layer = new ZLayer(element.Attribute("Name").Value,
                Length.FromUnitString(element.Attribute("ZLevel").Value));

            // Every child element is read as a Pattern, with no check of its element name.
            foreach (var child in element.Elements())
            {
                layer.Patterns.Add(Pattern.Deserialize(child));
            }

            return layer;
        }
    }
}
