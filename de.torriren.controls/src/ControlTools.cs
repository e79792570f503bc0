using System;
using System.Drawing;

namespace de.torriren.controls
{
    public static class ControlTools
    {
        /// <summary>
        /// The rectangle spanned by two corner points, given in any order.
        /// </summary>
        public static Rectangle CalcRectangle(Point p1, Point p2)
        {
            return Rectangle.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
        }
    }
}
