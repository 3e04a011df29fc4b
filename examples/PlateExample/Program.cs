/*
 * Takes the plate API end to end: a plate comes from the file named by the first argument or from
 * BuildPlate, is validated, has its wash wells printed with their positions and, only when
 * validation passed, is saved as example-plate.xml in the temp folder.
 */
using System;
using System.IO;
using Lanlefen;
using Lanlefen.Plate;

namespace PlateExample
{
    /// <summary>
    /// Loads the user plate named on the command line, or builds one, validates it, lists its wash
    /// wells and saves it when it is valid.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Main catches nothing, so any exception Deserialize throws for a bad file ends the
            // program.
            UserPlate plate = args.Length > 0 ? UserPlate.Deserialize(args[0]) : BuildPlate();
            bool valid = plate.Validate();
            Console.WriteLine("Plate '{0}' ({1}) is {2}", plate.Name, plate.Size, valid ? "valid" : "invalid");

            // The wells are listed before the validity check, so an invalid plate still shows
            // them.
            foreach (IWashWell well in plate.WashWellSet)
                Console.WriteLine("Wash well {0} at ({1}, {2})", well.UIName, well.WashPosition.X, well.WashPosition.Y);

            if (!valid)
            {
                Console.WriteLine("An invalid plate is not saved");
                return;
            }
            // The fixed name makes each valid run overwrite the file of the previous one.
            string file = Path.Combine(Path.GetTempPath(), "example-plate.xml");
            plate.Save(file);
            Console.WriteLine("Saved to " + file);
        }

        private static UserPlate BuildPlate()
        {
            var plate = new UserPlate("Example", "2 x 3 wash wells", Length.FromMillimeter(15));
            var layer = new ZLayer("wells", Length.FromMillimeter(3));
            var well = new Lanlefen.Plate.Rectangle(new Size2D(Length.FromMillimeter(9), Length.FromMillimeter(9)));
            layer.Patterns.Add(new Pattern("wash", new PlatePos2D(Length.FromMillimeter(15), Length.FromMillimeter(15)),
                3, 2, Length.FromMillimeter(12), Length.FromMillimeter(12), well));
            plate.Layers.Add(layer);
            return plate;
        }
    }
}
