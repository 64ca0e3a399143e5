namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A position on the screen, in device-independent units.</summary>
    public class Point
    {
        /// <summary>
        /// Both coordinates are fixed here; the class has no setters.
        /// </summary>
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
