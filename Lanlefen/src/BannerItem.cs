using System;
using System.Runtime.Serialization;


namespace Lanlefen
{
    /// <summary>
    /// One banner of a BannerIndex: the image to show and the page a click on it opens.
    /// </summary>
    [DataContract]
    public class BannerItem
    {
        [DataMember]
        public Uri ImageUri { get; set; }

        [DataMember]
        public Uri TargetUri { get; set; }
    }
}
