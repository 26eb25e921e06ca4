/*
 * Describes one zone defined in Python: its shape, how many points it should receive, and a text
 * label taken once from the object's __str__ for ToString and logs.
 */
using Slipways.General;

namespace Slipways.Main.Things.Maps.Generation
{
    public class ZoneSpec
    {
        public ZoneShape Shape { get; }
        public int TargetCount { get; }
        public string ShapeDescription { get; }

        public ZoneSpec(object pyZoneShape, int signalCount)
        {
            Shape = new ZoneShape(pyZoneShape);
            TargetCount = signalCount;
            ShapeDescription = G.Scripting.GetMethodOf<System.Func<string>>(pyZoneShape, "__str__")();
        }


    }
}
