using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Utils
{
    /// <summary>
    /// A shared cache of pens, so controls that repaint often do not create and dispose GDI
    /// objects on every paint. Pens are kept for the life of the process. Callers hold
    /// <see cref="SyncRoot"/> while they get and use a pen, since a pen is not safe to use from
    /// two threads at once.
    /// </summary>
    internal sealed class GDICache
    {
        public static readonly object SyncRoot = new object();

        public static readonly GDICache Instance = new GDICache();

        private readonly Dictionary<(int Argb, float Width, LineCap StartCap, LineCap EndCap), Pen> _pens =
            new Dictionary<(int, float, LineCap, LineCap), Pen>();

        private GDICache()
        {
        }

        /// <summary>
        /// Returns the cached pen of this colour, width and caps, creating it on first use. The
        /// pen belongs to the cache: callers must not dispose or change it.
        /// </summary>
        public Pen GetColorPen(Color color, float width, LineCap startCap, LineCap endCap)
        {
            var key = (color.ToArgb(), width, startCap, endCap);
            lock (SyncRoot)
            {
                if (!_pens.TryGetValue(key, out Pen pen))
                {
                    pen = new Pen(color, width) { StartCap = startCap, EndCap = endCap };
                    _pens.Add(key, pen);
                }
                return pen;
            }
        }
    }
}
