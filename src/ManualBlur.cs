/*
 * Bundles a blur flag, a radius and an OpenCvSharp Point into one object set by its constructor.
 */
using OpenCvSharp;

namespace GalbeLor
{
    class ManualBlur
    {
        internal bool Blur;
        internal int Radius;
        internal Point Coordinated;
        public ManualBlur(bool _blur, int _radius, Point _coordinate)
        {
            Blur = _blur;
            Radius = _radius;
            Coordinated = _coordinate;
        }
    }
}
