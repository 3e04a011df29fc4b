/*
 * Data contract for a list of banner items; the constructor starts the list empty rather than
 * null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Lanlefen
{
    [DataContract]
    public class BannerIndex
    {
        public BannerIndex()
        {
            Banners = new List<BannerItem>();
        }

        [DataMember]
        public IList<BannerItem> Banners { get; set; }
    }
}
