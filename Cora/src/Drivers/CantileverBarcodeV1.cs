using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlefen.Drivers
{

    /// <summary>
    /// Class to store and parse cantilever barcodes of Version 1
    /// </summary>
    public class CantileverBarcodeV1
    {

        /// <summary>
        /// Initializes a barcode with standard data
        /// </summary>
        public CantileverBarcodeV1()
        {
            CantileverName = "name";
            Manufacturer = "manufacturer";
            ServerPath = "http://www.vendor.example/shop/getcantilever.php";
            CantileverId = 1019;
            SpringConstant = 0.5;
            Length = 0.5;
            Width = 0.5;
            ResonanceAirFrequency = 1000;
            QAir = 1;
            ResonanceLiquidFrequency = 2000;
            QLiquid = 2;  
        }

        /// <summary>
        /// Initializes a barcode and parses the data
        /// </summary>
        public CantileverBarcodeV1(IEnumerable<byte> data)
        {

            // Materialize once, because GetString counts and skips the sequence again for every
            // field.
            var bytes = data.ToArray();

            // Empty input is rejected here rather than reported as a missing Version field.
            if (!bytes.Any())
                throw new ArgumentException("Invalid data format");

            // Every field starts reading at Item2 of the previous result, so this seed starts the
            // first read at offset 0.
            var start = new Tuple<string, int>(null, 0);

            // parse all fields of the barcode sequentially
            var version = GetString(bytes, start);
            CheckField(version, "Version");
            // The version is compared as text, so "01" or "1.0" is rejected.
            if (version.Item1 != "1")
                throw new ArgumentException("Cannot parse data format of version " + version.Item1);

            var manufacturer = GetString(bytes, version);
            CheckField(manufacturer, "Manufacturer");

            var serverPath = GetString(bytes, manufacturer);
            CheckField(serverPath, "ServerPath");

            var cantileverId = GetString(bytes, serverPath);
            CheckField(cantileverId, "CantileverId");

            var name = GetString(bytes, cantileverId);
            CheckField(name, "Name");

            var springConstant = GetString(bytes, name);
            CheckField(springConstant, "SpringConstant");

            var length = GetString(bytes, springConstant);
            CheckField(length, "Length");

            var width = GetString(bytes, length);
            CheckField(width, "Width");

            var resonanceAirFrequency = GetString(bytes, width);
            CheckField(resonanceAirFrequency, "Resonance Air Frequency");

            var resonanceLiquidFrequency = GetString(bytes, resonanceAirFrequency);
            CheckField(resonanceLiquidFrequency, "Resonance Liquid Frequency");

            var qAir = GetString(bytes, resonanceLiquidFrequency);
            CheckField(qAir, "QAir");

            var qLiquid = GetString(bytes, qAir);
            CheckField(qLiquid, "QLiquid");

            // The stream must end with '<' right after QLiquid. For example, "…<5<" ends at Item2
            // == length, while any extra bytes make Item2 smaller.
            if (qLiquid.Item2 != bytes.Count())
                throw new ArgumentException("Too long data stream " + qLiquid.Item2 + " " + bytes.Count());

            // assign the parsed fields
            CantileverName = name.Item1;
            Manufacturer = manufacturer.Item1;
            ServerPath = serverPath.Item1;
            // Numbers are read in the invariant culture: the barcode's format does not depend on
            // the machine's culture.
            CantileverId = uint.Parse(cantileverId.Item1, CultureInfo.InvariantCulture);
            SpringConstant = double.Parse(springConstant.Item1, CultureInfo.InvariantCulture);
            Length = double.Parse(length.Item1, CultureInfo.InvariantCulture);
            Width = double.Parse(width.Item1, CultureInfo.InvariantCulture);
            ResonanceAirFrequency = double.Parse(resonanceAirFrequency.Item1, CultureInfo.InvariantCulture);
            ResonanceLiquidFrequency = double.Parse(resonanceLiquidFrequency.Item1, CultureInfo.InvariantCulture);
            QAir = double.Parse(qAir.Item1, CultureInfo.InvariantCulture);
            QLiquid = double.Parse(qLiquid.Item1, CultureInfo.InvariantCulture);


        }

        /// <summary>
        /// Gets the name of the cantilever
        /// </summary>
        public string CantileverName { get; private set; }

        /// <summary>
        /// Get the manufacturer
        /// </summary>
        public string Manufacturer { get; private set; }

        /// <summary>
        /// Gets the server path used to get cantilever data
        /// </summary>
        public string ServerPath { get; private set; }

        /// <summary>
        /// Gets the ID of the cantilever
        /// </summary>
        public uint CantileverId { get; private set; }

        /// <summary>
        /// Gets the value of the spring constant in N/m
        /// </summary>
        public double SpringConstant { get; private set; }

        /// <summary>
        ///  Gets the length of the cantilever in m
        /// </summary>
        public double Length { get; private set; }
        
        /// <summary>
        /// Gets the width of the cantilever in m
        /// </summary>
        public double Width { get; private set; }

        /// <summary>
        ///  Gets the resonance frequency of the cantilever in air in Hz
        /// </summary>
        public double ResonanceAirFrequency { get; private set; }

        /// <summary>
        /// Gets the resonance frequency of the cantilever in liquid in Hz
        /// </summary>
        public double ResonanceLiquidFrequency { get; private set; }

        /// <summary>
        /// Gets the Q factor of the cantilever in air
        /// </summary>
        public double QAir { get; private set; }

        /// <summary>
        /// Gets the Q factor of the cantilever in liquid
        /// </summary>
        public double QLiquid { get; private set; }


        #region private methods
        
        /// <summary>
        /// Only a null field counts as missing. An empty field between two '&lt;' passes this
        /// check.
        /// </summary>
        private void CheckField(Tuple<string, int> data, string field)
        {
            if (data.Item1 == null)
                throw new ArgumentException("Missing field '" + field + "' at position " + data.Item2);
        }

        /// <summary>
        /// Parses the input data and gets all characters until &lt; is reached
        /// </summary>
        /// <param name="data">A data array containing the data on the barcode of the cantilever</param>
        /// <param name="previousBlock">Last characters parsed</param>
        private Tuple<string, int> GetString(IEnumerable<byte> data, Tuple<string, int> previousBlock)
        {

            // get characters
            var pos = previousBlock.Item2;

            // all characters processed: a read at the very end finds no field
            if (data.Count() <= pos)
                return new Tuple<string, int>(null, pos);

            // Get the sub array from range
            var extract = data.Skip(pos).TakeWhile(b => b != (byte)'<');

            // Convert stream to string
            var result = string.Join("", extract.Select(b => (char)b));

            // Result tuple
            return new Tuple<string, int>(result, pos + result.Count() + 1);
        }
        #endregion
    }
}
