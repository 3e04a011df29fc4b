using System.Collections.Generic;
using System.Linq;

namespace Lanlefen
{
    /// <summary>
    /// A stream of samples taken at a fixed frequency, keeping the newest Capacity of them. One
    /// thread may add while others read.
    /// </summary>
    public class StreamDataAcquisitionFS
    {
        private readonly Queue<double> values = new Queue<double>();

        public StreamDataAcquisitionFS(double frequencyHz, int capacity)
        {
            Capacity = capacity;
        }

        public int Capacity { get; private set; }

        public int Count
        {
            get { lock (values) return values.Count; }
        }

        public void Add(double value)
        {
            lock (values)
            {
                values.Enqueue(value);
                while (values.Count > Capacity)
                    values.Dequeue();
            }
        }

        /// <summary>
        /// The newest n samples (fewer when fewer were taken), oldest first.
        /// </summary>
        public double[] GetLatestValues(int n)
        {
            lock (values)
                return values.Skip(values.Count - n).ToArray();
        }
    }
}
