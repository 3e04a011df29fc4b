/*
 * A user-defined plate made of Z layers of patterns, with XML save and load. It also answers
 * position queries: which pattern or shape lies under a point, its height, and whether two points
 * share one shape instance. Validation runs a collision visitor and then a restrictions visitor.
 * Save refuses to write a plate that fails either check. Serialization and deserialization switch
 * the thread to the invariant culture so that length text round-trips. Wash wells are gathered by
 * a visitor on first access and named in a grid scheme of row letters and column numbers.
 */
namespace Lanlefen.Plate
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    public class UserPlate : IElement, IPlate, IWashPlate
    {
        private string name;

        private IWashWellCollection washWellSet;

        private string description;

        public List<ZLayer> Layers { get; private set; }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Name");
                }

                this.name = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Description");
                }

                this.description = value;
            }
        }

        public Size3D Size { get; private set; }

        public Length PlateHeight
        {
            get
            {
                return this.Size.Z;
            }

            set
            {
                if (value < PlateConstraints.MinPlateDimensions.Z || value > PlateConstraints.MaxPlateDimensions.Z)
                {
                    throw new ArgumentOutOfRangeException("PlateHeight", "Must be in range from " + PlateConstraints.MinPlateDimensions.Z + " to " + PlateConstraints.MaxPlateDimensions.Z + ".");
                }

                // Setting the height also resets X and Y to the maximum plate dimensions. On this
                // path, Size always has the maximum footprint.
                this.Size = new Size3D(PlateConstraints.MaxPlateDimensions.X, PlateConstraints.MaxPlateDimensions.Y, value);
            }
        }

        public Length TravelHeight { get; set; }

        public Length ContentOffset { get; set; }

        public PlateType Type { get; set; } = PlateType.Custom;
        public IWashWellCollection WashWellSet
        {
            get
            {
                // Built on first read and cached. Later changes to Layers do not rebuild the
                // collection.
                if (this.washWellSet == null)
                {
                    washWellSet = GetWashWells();
                }
                return washWellSet;
            }
        }

        public UserPlate()
            : this(string.Empty)
        {
        }

        public UserPlate(string name)
            : this(name, string.Empty)
        {
        }

        public UserPlate(string name, string description)
            : this(name, description, PlateConstraints.MaxPlateDimensions.Z)
        {
        }

        public UserPlate(string name, string description, Length plateHeight)
        {
            this.Name = name;
            this.Description = description;
            this.Layers = new List<ZLayer>();
            this.TravelHeight = PlateConstraints.TravelHeight;
            this.ContentOffset = PlateConstraints.ContentOffset;
            // The validated PlateHeight setter runs last and is what gives Size its first value.
            this.PlateHeight = plateHeight;
        }

        public bool Validate()
        {
            return this.Validate(new CancellationToken());
        }

        /// <summary>
        /// The restrictions check runs only if the collision check passes. The parameterless
        /// overload passes a default token, which never cancels.
        /// </summary>
        public bool Validate(CancellationToken token)
        {
            var collisionVisitor = new CollisionDetectionVisitor(token);
            this.Accept(collisionVisitor);

            bool valid = collisionVisitor.IsValid;
            if (valid)
            {
                var restrictionsVisitor = new PlateValidationVisitor(token);
                this.Accept(restrictionsVisitor);
                valid = restrictionsVisitor.IsValid;
            }

            return valid;
        }

        public void Accept(IPlateVisitor visitor)
        {
            if (visitor.IsCancelled)
            {
                return;
            }

            visitor.Visit(this);

            // Cancellation is rechecked before each layer, so a cancelled visitor stops walking
            // the remaining layers.
            for (var i = 0; i < this.Layers.Count && !visitor.IsCancelled; i++)
            {
                this.Layers[i].Accept(visitor);
            }
        }

        public void Serialize(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            var prevCulture = CultureInfo.CurrentCulture;
            try
            {
                // Under the invariant culture, the Length values are written with a
                // culture-independent number format, which Deserialize reads back under the same
                // culture. The finally block restores the caller's culture even if writing throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                var plateElement = doc.CreateElement("UserPlate");
                plateElement.SetAttribute("Name", this.Name.Trim());
                plateElement.SetAttribute("Size.X", this.Size.X.ToString());
                plateElement.SetAttribute("Size.Y", this.Size.Y.ToString());
                plateElement.SetAttribute("Size.Z", this.Size.Z.ToString());
                plateElement.SetAttribute("Description", this.Description);

                foreach (var layer in this.Layers)
                {
                    layer.Serialize(doc, plateElement);
                }

                // The plate element becomes the document root. An XmlDocument accepts only one
                // root element, so doc must not already have one.
                doc.AppendChild(plateElement);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            }
        }

        public static UserPlate Deserialize(string path)
        {
            return Deserialize(XDocument.Load(path));
        }

        public static UserPlate Deserialize(XDocument doc)
        {
            UserPlate plate = null;

            var prevCulture = CultureInfo.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                // Only Size.Z is read back. X and Y come from the maximum plate dimensions through
                // the PlateHeight setter. A missing Name, Description or Size.Z attribute throws a
                // NullReferenceException.
                plate = new UserPlate(doc.Root.Attribute("Name").Value, doc.Root.Attribute("Description").Value, Length.FromUnitString(doc.Root.Attribute("Size.Z").Value));
                // Every child element of the root is treated as a layer, in document order.
                foreach (var layerElement in doc.Root.Elements())
                {
                    plate.Layers.Add(ZLayer.Deserialize(layerElement));
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            }

            return plate;
        }

        /// <summary>
        /// Returns true only when the position lies in a shape whose pattern has points.
        /// shapePattern can be non-null even when the result is false.
        /// </summary>
        public static bool FindPointPattern(IPlate plate, PlatePos2D platePos, out Pattern shapePattern, out Pattern pointPattern)
        {
            UserPlate userPlate = plate as UserPlate;
            shapePattern = null;
            pointPattern = null;

            if (userPlate == null)
            {
                return false;
            }

            shapePattern = userPlate.GetPatternWithShapeUnderPos(platePos);

            if (shapePattern == null)
            {
                return false;
            }

            pointPattern = (shapePattern.Repeatable as Shape)?.Points;

            return pointPattern != null;
        }

        public void Save(string outputPath)
        {
            this.Save(outputPath, new CancellationToken());
        }

        public void Save(string outputPath, CancellationToken token)
        {
            if (outputPath == null)
            {
                throw new ArgumentNullException("outputPath");
            }

            var doc = new XmlDocument();

            // An invalid plate throws InvalidOperationException before any file is opened. That
            // exception sits outside the try block, so it is not wrapped.
            if (!this.Validate(token))
            {
                throw new InvalidOperationException("The plate is not valid.");
            }

            // Any failure while building or writing the XML is rethrown as a
            // SerializationException that carries the original as its inner exception.
            try
            {
                this.Serialize(doc);
                using (var writer = XmlWriter.Create(outputPath, new XmlWriterSettings() { Indent = true }))
                {
                    doc.WriteTo(writer);
                }
            }
            catch (Exception ex)
            {
                throw new SerializationException("An error occured during the serialization of the plate.", ex);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public bool ArePointsInSameArea(PlatePos2D a, PlatePos2D b)
        {
            var result = false;
            int x1, y1;
            int x2, y2;
            Pattern patternA = this.GetShape(a, out x1, out y1);
            Pattern patternB = this.GetShape(b, out x2, out y2);
            // Both points must fall in the same pattern and the same repetition cell, and each
            // must lie inside the shape there, not just inside the pattern's area.
            if (patternA != null && patternA == patternB && x1 == x2 && y1 == y2 && patternA.IsPointInShape(a, x1, y1) && patternB.IsPointInShape(b, x2, y2))
            {
                result = true;
            }

            return result;
        }

        public bool IsPointInSampleArea(PlatePos2D bbOffset)
        {
            int xRepetition;
            int yRepetition;
            Pattern shapePattern = this.GetShape(bbOffset, out xRepetition, out yRepetition);
            return shapePattern != null && shapePattern.IsPointInShape(bbOffset, xRepetition, yRepetition);
        }

        public List<Pattern> GetPatterns(PlatePos2D pos)
        {
            List<Pattern> patterns = new List<Pattern>();

            // Matches are collected layer by layer in list order, so earlier layers come first in
            // the result.
            foreach (ZLayer layer in this.Layers)
            {
                foreach (var pattern in layer.Patterns)
                {
                    if (pattern.IsPointInPattern(pos))
                    {
                        patterns.Add(pattern);
                    }
                }
            }

            return patterns;
        }

        public Pattern GetPatternWithShapeUnderPos(PlatePos2D pos)
        {
            var patterns = GetPatterns(pos);

            // The first pattern in layer order that has the position inside any shape wins.
            foreach (var pattern in patterns)
            {
                if (pattern.IsPointInAnyShape(pos))
                {
                    return pattern;
                }
            }

            return null;
        }

        public bool SnapInSampleArea(PlatePos2D bbOffset, out PlatePos2D correctedOffset)
        {
            correctedOffset = bbOffset;
            bool result = false;
            var pattern = this.GetPatternWithShapeUnderPos(bbOffset);
            if (pattern != null)
            {
                // A shape at least as large as the minimum size on both axes accepts the position
                // as given, returning true with the offset unchanged. Smaller shapes must snap to
                // one of their points.
                if (pattern.Repeatable.Size.X >= PlateConstraints.MinShapeSizeForRelativePositioning.X && pattern.Repeatable.Size.Y >= PlateConstraints.MinShapeSizeForRelativePositioning.Y)
                {
                    result = true;
                }
                else
                {
                    result = pattern.SnapToPointInShape(bbOffset, out correctedOffset);
                }
            }

            return result;
        }

        public Length GetHeightFromPos(PlatePos2D pos)
        {
            foreach (var layer in this.Layers)
            {
                foreach (var pattern in layer.Patterns)
                {
                    // Uses the pattern's area rather than its shapes, and returns the Z level of
                    // the first layer that matches.
                    if (pattern.IsPointInPattern(pos))
                    {
                        return layer.ZLevel;
                    }
                }
            }

            throw new InvalidOperationException("No shape under position ( " + pos.X + " / " + pos.Y + " ) ");
        }

        public IPlate Clone()
        {
            UserPlate cloned = new UserPlate();

            // Starts from an empty plate and copies every property across through MergeFrom.
            cloned.MergeFrom(this);

            return cloned;
        }

        public void MergeFrom(IPlate p)
        {
            if (!(p is UserPlate))
            {
                throw new ArgumentException("Argument is not of type " + this.GetType());
            }

            var other = (UserPlate)p;

            // Only the list is new. The ZLayer objects in it are shared by both plates.
            this.ContentOffset = other.ContentOffset;
            this.Description = other.Description;
            // The layer list is copied, so adding or removing layers on a clone leaves its source
            // alone.
            this.Layers = new List<ZLayer>(other.Layers);
            this.Name = other.Name;
            // Setting PlateHeight resets Size to the maximum footprint, and the next line then
            // overwrites it with the source's exact Size.
            this.PlateHeight = other.PlateHeight;
            this.Size = other.Size;
            this.TravelHeight = other.TravelHeight;
            this.Type = other.Type;
        }

        private Pattern GetShape(PlatePos2D bbOffset, out int xRep, out int yRep)
        {
            // Both indexes are 0 when no pattern lies under the position. Otherwise they hold
            // whatever the pattern's GetShape wrote.
            xRep = 0;
            yRep = 0;
            Pattern pattern = this.GetPatternWithShapeUnderPos(bbOffset);
            if (pattern != null && pattern.GetShape(bbOffset, out xRep, out yRep))
            {
                return pattern;
            }

            return null;
        }

        private IWashWellCollection GetWashWells()
        {
            // The visitor's well list is named in place before being wrapped, so the collection
            // holds wells that already have their UI names.
            WashWellVisitor washWellVisitor = new WashWellVisitor();
            Accept(washWellVisitor);
            GenerateWellNames(washWellVisitor.WashWells);
            return new WashWellCollection(this, washWellVisitor.WashWells);
        }

        private void GenerateWellNames(List<IWashWell> washWells)
        {
            // Each well must be a UserPlateWashWell, or the foreach cast throws. Example: wells at
            // X 10 and 5 with the same Y get sorted X values 5 and 10, so they are named "A2" and
            // "A1".
            var xLocationsDistinct = new List<double>();
            var yLocationsDistinct = new List<double>();
            var xSymbols = new List<string>();
            var ySymbols = new List<string>();

            foreach (UserPlateWashWell washWell in washWells)
            {
                if (!xLocationsDistinct.Contains(washWell.UILocation.X))
                {
                    xLocationsDistinct.Add(washWell.UILocation.X);
                }

                if (!yLocationsDistinct.Contains(washWell.UILocation.Y))
                {
                    yLocationsDistinct.Add(washWell.UILocation.Y);
                }

                // A new symbol is added only when a new distinct location appears. The symbol
                // lists therefore always match the location counts and read "1", "2", ... and "A",
                // "B", ....
                if (xLocationsDistinct.Count != xSymbols.Count)
                {
                    xSymbols.Add(xLocationsDistinct.Count.ToString());
                }

                if (yLocationsDistinct.Count != ySymbols.Count)
                {
                    ySymbols.Add(this.GetNameFromNumber(yLocationsDistinct.Count));
                }
            }

            // After sorting, a location's index is its rank, and the symbol at that index is the
            // rank's label. Coordinates are compared for exact double equality.
            xLocationsDistinct.Sort();
            yLocationsDistinct.Sort();

            foreach (UserPlateWashWell washWell in washWells)
            {
                var xIndex = xLocationsDistinct.IndexOf(washWell.UILocation.X);
                var yIndex = yLocationsDistinct.IndexOf(washWell.UILocation.Y);
                washWell.UIName = ySymbols[yIndex] + xSymbols[xIndex];
            }
        }

        private String GetNameFromNumber(int n)
        {
            // Converts a 1-based number to spreadsheet-style letters. 1 gives "A" and 26 gives
            // "Z". For 27, i = 0 and nextN = 1, so the result is "A" + "A" = "AA".
            int i = (n - 1) % 26;     //a = 0, b = 1, c = 2 ... z = 25
            char c = (char)(65 + i);   //calculate the letter
            int nextN = (n - 1) / 26;  //need to do one multi-letter
            if (nextN > 0)
            {
                return GetNameFromNumber(nextN) + c.ToString(); //recurse, adding on each letter
            }
            else
            {
                return c.ToString();
            }
        }
    }
}
