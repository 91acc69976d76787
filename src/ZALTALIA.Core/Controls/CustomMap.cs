using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace ZALTALIA.Core
{
    /// <summary>
    /// A map that also carries the pins and circles the platform renderer draws
    /// </summary>
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public List<CustomPin> CustomPins { get; set; }

        public CustomCircle Circle { get; set; }

        public List<CustomCircle> CustomCircleList { get; set; }
    }

    public class CustomPin : Pin
    {
        public string ID { get; set; }
    }

    public class CustomCircle
    {
        public Position Position { get; set; }

        public double Radius { get; set; }
    }
}
