/*
 * Tests the plate model on one sample plate from WellPlate: a grid of rectangular wells, each
 * holding a grid of points, and a round well, with extra patterns added per test. The tests cover
 * the XML round trip, overlap validation, wash-well naming, point-in-area and shape geometry,
 * cloning, and PlateLoader reading a custom plates folder. Plates are compared through their
 * serialized XML, and the loader test swaps the static custom folder and restores it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Lanlefen;
using Lanlefen.Plate;
using Xunit;
using Rectangle = Lanlefen.Plate.Rectangle;

namespace Cora.Tests
{
    public class PlateTests
    {
        private static Length Mm(double mm) => Length.FromMillimeter(mm);

        private static PlatePos2D Pos(double x, double y) => new PlatePos2D(Mm(x), Mm(y));

        /// <summary>
        /// A 3 x 2 grid of 8 mm wells with a grid of points in each, and a round well apart.
        /// </summary>
        internal static UserPlate WellPlate(params Pattern[] more)
        {
            var plate = new UserPlate("Wells", "test plate", Mm(20));
            var layer = new ZLayer("bottom", Mm(5));
            var points = new Pattern("spots", Pos(-2, -2), 3, 3, Mm(2), Mm(2), new Lanlefen.Plate.Point());
            layer.Patterns.Add(new Pattern("wells", Pos(20, 20), 3, 2, Mm(10), Mm(10), new Rectangle(new Size2D(Mm(8), Mm(8)), points)));
            layer.Patterns.Add(new Pattern("round", Pos(100, 60), new Ellipse(new Size2D(Mm(6), Mm(6)))));
            layer.Patterns.AddRange(more);
            plate.Layers.Add(layer);
            return plate;
        }

        /// <summary>
        /// Two plates compare equal here when they write the same XML, whatever their object
        /// identity.
        /// </summary>
        private static string Xml(UserPlate plate)
        {
            var doc = new XmlDocument();
            plate.Serialize(doc);
            return doc.OuterXml;
        }

        [Fact]
        public void SavedPlateLoadsBackTheSame()
        {
            var plate = WellPlate();
            // GetTempFileName creates an empty file, which Save overwrites; finally removes it
            // even when the assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                plate.Save(file);
                Assert.Equal(Xml(plate), Xml(UserPlate.Deserialize(file)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ValidationPassesAGoodPlateAndFailsOverlaps()
        {
            Assert.True(WellPlate().Validate());

            // A 30 x 4 bar and a 4 x 30 post at the same position cross, so validation must fail.
            var crossing = WellPlate(
                new Pattern("bar", Pos(60, 40), new Rectangle(new Size2D(Mm(30), Mm(4)))),
                new Pattern("post", Pos(60, 40), new Rectangle(new Size2D(Mm(4), Mm(30)))));
            Assert.False(crossing.Validate());

            // The 4 mm tall bar at (60, 60) and the 6 mm drop at (70, 64.5) come close, and the
            // test requires this to count as an overlap.
            var touchingEllipse = WellPlate(
                new Pattern("bar", Pos(60, 60), new Rectangle(new Size2D(Mm(40), Mm(4)))),
                new Pattern("drop", Pos(70, 64.5), new Ellipse(new Size2D(Mm(6), Mm(6)))));
            Assert.False(touchingEllipse.Validate());
        }

        [Fact]
        public void WashWellsAreFoundAndNamed()
        {
            // Rows are lettered from the top of the plate: the round well is highest, rightmost.
            var names = WellPlate().WashWellSet.Select(w => w.UIName).OrderBy(n => n);
            // Seven names: the six grid wells in rows B and C, columns 1 to 3, plus the round well
            // as A4; the test requires that the point patterns inside the wells add no wash wells.
            Assert.Equal(new[] { "A4", "B1", "B2", "B3", "C1", "C2", "C3" }, names);
        }

        [Fact]
        public void PositionsOnThePatternEdgeAndNearTheOriginResolve()
        {
            var plate = WellPlate();
            // The far corner of the grid's bounding box lies in its last cell, outside the well.
            Assert.False(plate.IsPointInSampleArea(Pos(44, 34)));
            // A point in the same last cell, but at (40, 30), must count as sample area.
            Assert.True(plate.IsPointInSampleArea(Pos(40, 30)));

            var well = (Rectangle)plate.Layers[0].Patterns[0].Repeatable;
            var nearest = well.GetNearestPoint(Pos(20, 20), Pos(0, 0));
            Assert.Equal(Pos(18, 18), nearest);

            // The oval is 10 mm wide and 4 mm high; the expectations treat positions as relative
            // to its centre, so (4, 0) is inside and (0, 3) is past the 2 mm half-height.
            var oval = new Ellipse(new Size2D(Mm(10), Mm(4)));
            Assert.True(oval.IsPointInShape(Pos(4, 0)));
            Assert.False(oval.IsPointInShape(Pos(0, 3)));
        }

        [Fact]
        public void ClonesLeaveTheirSourceAlone()
        {
            var plate = WellPlate();
            ((UserPlate)plate.Clone()).Layers.Add(new ZLayer("top", Mm(10)));
            Assert.Single(plate.Layers);

            var empty = new EmptyPlate { Name = "Blank", TravelHeight = Mm(40) };
            var copy = empty.Clone();
            Assert.Equal("Blank", copy.Name);
            // The travel height must come back as 40 mm through ToMillimeter.
            Assert.Equal(40, copy.TravelHeight.ToMillimeter());
        }

        [Fact]
        public void LoaderPicksUpCustomPlatesAndReportsBrokenOnes()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // CustomPlatesDirectory is static and shared by the whole run, so its previous value
            // is restored in finally; anything reading it meanwhile sees the temporary folder.
            var previous = PlateLoader.CustomPlatesDirectory;
            PlateLoader.CustomPlatesDirectory = folder;
            try
            {
                Directory.CreateDirectory(folder);
                WellPlate().Save(Path.Combine(folder, "good.xml"));
                // The text ends inside its opening tag, so it cannot be parsed as XML.
                File.WriteAllText(Path.Combine(folder, "broken.xml"), "<UserPlate Name=\"x\"");

                var loader = new PlateLoader();
                // Init returns the load errors instead of throwing; here exactly one, naming the
                // broken file.
                var errors = loader.Init();

                // A custom plate's name gets its file name added: "Wells" from good.xml becomes
                // "Wells (good.xml)".
                Assert.Equal("Wells (good.xml)", Assert.Single(loader.CustomPlates).Name);
                Assert.Contains("broken.xml", Assert.Single(errors).Message);
                // Plates also holds a ProbePlate that no file in the folder provides.
                Assert.Contains(loader.Plates, p => p is ProbePlate);
            }
            finally
            {
                PlateLoader.CustomPlatesDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
