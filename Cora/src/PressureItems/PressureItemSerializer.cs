/*
 * Writes pressure items as a visitor, one element per item, and reads them back recursively. While
 * writing, parent is the element that new items go under. WriteToXml sets it to the root, and
 * visiting a sequence switches it to the sequence element for the children and then restores it,
 * so nesting of any depth comes out right. Reading turns Single and Sequence elements back into
 * items and rejects any other element name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Lanlefen.PressureItems
{
    /// <summary>
    /// Writes pressure items to XML and reads them back:
    /// &lt;PressureItems&gt;&lt;Single Pressure="12 mbar" Duration="∞"/&gt;&lt;Sequence Repetitions="2"&gt;...&lt;/Sequence&gt;&lt;/PressureItems&gt;
    /// </summary>
    public class PressureItemSerializer : IPressureItemVisitor
    {
        private readonly XmlDocument doc;
        private XmlElement parent;

        private PressureItemSerializer(XmlDocument doc)
        {
            this.doc = doc;
        }

        public static XmlDocument WriteToXml(IEnumerable<PressureItem> items)
        {
            var doc = new XmlDocument();
            // The private constructor and this initializer are the only place parent is first set,
            // and Append relies on it.
            var serializer = new PressureItemSerializer(doc) { parent = doc.CreateElement("PressureItems") };
            doc.AppendChild(serializer.parent);
            foreach (var item in items)
                item.Accept(serializer);
            return doc;
        }

        /// <exception cref="XmlException">An element is not a pressure item.</exception>
        public static IList<PressureItem> ReadFrom(XmlDocument doc)
        {
            var items = new List<PressureItem>();
            // A document without a root gives an empty list; non-element children such as comments
            // are skipped.
            if (doc.DocumentElement != null)
                foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                    items.Add(Read(element));
            return items;
        }

        void IPressureItemVisitor.Visit(SinglePressure item)
        {
            var element = Append("Single");
            element.SetAttribute("Pressure", item.Pressure.ToString());
            // Goes through DurationHelper, so an infinite duration is written as the infinity sign
            // and read back as one.
            element.SetAttribute("Duration", DurationHelper.ToString(item.Duration));
        }

        void IPressureItemVisitor.Visit(PressureSequence item)
        {
            var element = Append("Sequence");
            element.SetAttribute("Repetitions", item.Repetitions.ToString(CultureInfo.InvariantCulture));
            // Restoring the outer parent makes items after this sequence land beside it rather
            // than inside it.
            var outer = parent;
            parent = element;
            foreach (var subItem in item.Sequence)
                subItem.Accept(this);
            parent = outer;
        }

        private XmlElement Append(string name)
        {
            var element = doc.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        private static PressureItem Read(XmlElement element)
        {
            switch (element.Name)
            {
                case "Single":
                    Pressure pressure;
                    Time duration;
                    // If either attribute fails to parse, the element is rejected with an
                    // XmlException carrying its full markup.
                    if (!Pressure.TryParse(element.GetAttribute("Pressure"), out pressure) || !DurationHelper.TryParse(element.GetAttribute("Duration"), out duration))
                        throw new XmlException("Bad pressure item: " + element.OuterXml);
                    return new SinglePressure(pressure) { Duration = duration };
                case "Sequence":
                    // Unlike a bad Single, a bad or missing Repetitions raises uint.Parse's own
                    // FormatException or OverflowException, not an XmlException; a missing
                    // attribute reads as an empty string.
                    var sequence = new PressureSequence { Repetitions = uint.Parse(element.GetAttribute("Repetitions"), CultureInfo.InvariantCulture) };
                    foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
                        sequence.Add(Read(child));
                    return sequence;
                default:
                    throw new XmlException("Unknown pressure item: " + element.Name);
            }
        }
    }
}
