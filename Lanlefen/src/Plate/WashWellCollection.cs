/*
 * Pairs a sequence of wash wells with the plate they belong to, enumerating the wells as given and
 * reading the plate's width and height in millimetres on each call. The sequence is stored by
 * reference, so enumeration follows it as passed in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Lanlefen.Plate
{
    public class WashWellCollection : IWashWellCollection
    {
        private IWashPlate plate;
        private IEnumerable<IWashWell> washWells;

        public WashWellCollection(IWashPlate plate, IEnumerable<IWashWell> washWells)
        {
            this.plate = plate;
            this.washWells = washWells;
        }
        public double Height
        {
            get
            {
                return plate.Size.Y.ToMillimeter();
            }
        }

        public double Width
        {
            get
            {
                return plate.Size.X.ToMillimeter();
            }
        }

        public IEnumerator<IWashWell> GetEnumerator()
        {
            return washWells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
