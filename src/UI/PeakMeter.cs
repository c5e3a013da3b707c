using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// A vertical level meter. The bar shows <see cref="ValueDB"/> on a linear dB scale from
    /// <see cref="FloorDB"/> (bottom) to 0 dB (top): green, yellow from -12 dB, red from -3 dB.
    /// Values below the floor, -999, negative infinity and NaN included, show an empty bar, and
    /// values above 0 dB a full one. Tick marks and level texts sit at the levels of
    /// <see cref="LevelTexts"/>.
    /// </summary>
    public class PeakMeter : Control
    {
        public enum LayoutPresets { Custom }

        public enum ShowMarkerStyle { None, BothSides }

        private const double FloorDB = -60.0;
        private const double YellowDB = -12.0;
        private const double RedDB = -3.0;

        private static readonly LevelTextEntry[] LevelTexts =
        {
            new LevelTextEntry(0, "0"), new LevelTextEntry(-6, "-6"), new LevelTextEntry(-12, "-12"),
            new LevelTextEntry(-20, "-20"), new LevelTextEntry(-30, "-30"), new LevelTextEntry(-40, "-40"),
            new LevelTextEntry(-60, "-60"),
        };

        private static readonly Color MarkColor = Color.Gainsboro;

        private double _valueDB = double.NegativeInfinity;
        private bool _showLevelText;
        private ContentAlignment _levelTextAlign = ContentAlignment.MiddleCenter;
        private ShowMarkerStyle _showMarkers = ShowMarkerStyle.None;
        private Size _markerSize = new Size(6, 1);

        public PeakMeter()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;
        }

        /// <summary>The level in dB, 0 at full scale; anything below -60 dB shows as no signal.</summary>
        public double ValueDB
        {
            get { return _valueDB; }
            set
            {
                if (value.Equals(_valueDB)) return;
                _valueDB = value;
                Invalidate();
            }
        }

        /// <summary>The same level as a linear amplitude, 1 at full scale; 0 or less is no signal.</summary>
        public float ValueFloat
        {
            get { return double.IsNaN(_valueDB) ? 0f : (float)Math.Pow(10.0, _valueDB / 20.0); }
            set { ValueDB = value > 0f ? 20.0 * Math.Log10(value) : double.NegativeInfinity; }
        }

        /// <summary>Kept for the designer; only <see cref="LayoutPresets.Custom"/> exists.</summary>
        public LayoutPresets Preset { get; set; } = LayoutPresets.Custom;

        public bool ShowLevelText
        {
            get { return _showLevelText; }
            set { _showLevelText = value; Invalidate(); }
        }

        /// <summary>
        /// Where each level text sits: left, centre or right across the bar, and above (Top),
        /// centred on (Middle) or below (Bottom) its level.
        /// </summary>
        public ContentAlignment LevelTextAlign
        {
            get { return _levelTextAlign; }
            set { _levelTextAlign = value; Invalidate(); }
        }

        public ShowMarkerStyle ShowMarkers
        {
            get { return _showMarkers; }
            set { _showMarkers = value; Invalidate(); }
        }

        /// <summary>Length (Width) and thickness (Height) of each tick mark.</summary>
        public Size MarkerSize
        {
            get { return _markerSize; }
            set { _markerSize = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle client = ClientRectangle;
            if (client.Width <= 0 || client.Height <= 0) return;

            bool markers = _showMarkers == ShowMarkerStyle.BothSides;
            int markerW = markers ? Math.Max(0, _markerSize.Width) : 0;
            int inset = _showLevelText ? (Font.Height + 1) / 2 : Math.Max(1, _markerSize.Height);
            var bar = new Rectangle(client.X + markerW + (markers ? 1 : 0), client.Y + inset,
                client.Width - 2 * (markerW + (markers ? 1 : 0)), client.Height - 2 * inset);
            if (bar.Width <= 0 || bar.Height <= 0) return;

            FillZone(g, bar, FloorDB, YellowDB, Color.FromArgb(0, 200, 0), Color.FromArgb(0, 56, 0));
            FillZone(g, bar, YellowDB, RedDB, Color.FromArgb(235, 205, 0), Color.FromArgb(64, 56, 0));
            FillZone(g, bar, RedDB, 0.0, Color.FromArgb(235, 0, 0), Color.FromArgb(64, 0, 0));

            if (markers)
            {
                lock (Utils.GDICache.SyncRoot)
                {
                    Pen pen = Utils.GDICache.Instance.GetColorPen(MarkColor, Math.Max(1, _markerSize.Height), LineCap.Flat, LineCap.Flat);
                    foreach (LevelTextEntry entry in LevelTexts)
                    {
                        int y = LevelToY(bar, entry.Level);
                        g.DrawLine(pen, client.Left, y, client.Left + markerW, y);
                        g.DrawLine(pen, client.Right - markerW - 1, y, client.Right - 1, y);
                    }
                }
            }

            if (_showLevelText)
            {
                DrawLevelTexts(g, client, bar);
            }
        }

        /// <summary>Fills the part of the bar between two levels: lit up to the value, dim above it.</summary>
        private void FillZone(Graphics g, Rectangle bar, double fromDB, double toDB, Color lit, Color dim)
        {
            int top = LevelToY(bar, toDB);
            int bottom = LevelToY(bar, fromDB);
            int litTop = bottom;
            if (!double.IsNaN(_valueDB) && _valueDB >= FloorDB && _valueDB > fromDB)
            {
                litTop = LevelToY(bar, Math.Min(_valueDB, toDB));
            }
            using (var dimBrush = new SolidBrush(dim))
            {
                g.FillRectangle(dimBrush, bar.X, top, bar.Width, litTop - top);
            }
            using (var litBrush = new SolidBrush(lit))
            {
                g.FillRectangle(litBrush, bar.X, litTop, bar.Width, bottom - litTop);
            }
        }

        private void DrawLevelTexts(Graphics g, Rectangle client, Rectangle bar)
        {
            StringAlignment horizontal;
            switch (_levelTextAlign)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    horizontal = StringAlignment.Near;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    horizontal = StringAlignment.Far;
                    break;
                default:
                    horizontal = StringAlignment.Center;
                    break;
            }
            bool above = (_levelTextAlign & (ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight)) != 0;
            bool below = (_levelTextAlign & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0;

            using (var format = new StringFormat(StringFormatFlags.NoWrap) { Alignment = horizontal, LineAlignment = StringAlignment.Center })
            using (var shadow = new SolidBrush(Color.FromArgb(160, 0, 0, 0)))
            using (var text = new SolidBrush(MarkColor))
            {
                foreach (LevelTextEntry entry in LevelTexts)
                {
                    if (string.IsNullOrEmpty(entry.Text)) continue;
                    SizeF size = g.MeasureString(entry.Text, Font, PointF.Empty, format);
                    // Across the bar; a text wider than the bar is centred on it instead.
                    float x = bar.X, w = bar.Width;
                    if (size.Width > w)
                    {
                        x = bar.X + (bar.Width - size.Width) / 2f;
                        w = size.Width;
                    }
                    float h = size.Height;
                    int level = LevelToY(bar, entry.Level);
                    float y = above ? level - h : below ? level : level - h / 2f;
                    y = Math.Max(client.Top, Math.Min(client.Bottom - h, y));
                    var rect = new RectangleF(x, y, w, h);
                    rect.Offset(1, 1);
                    g.DrawString(entry.Text, Font, shadow, rect, format);
                    rect.Offset(-1, -1);
                    g.DrawString(entry.Text, Font, text, rect, format);
                }
            }
        }

        /// <summary>The y coordinate of a level inside the bar, clamped to the bar.</summary>
        private static int LevelToY(Rectangle bar, double db)
        {
            double fraction = (Math.Min(0.0, Math.Max(FloorDB, db)) - FloorDB) / -FloorDB;
            return bar.Bottom - (int)Math.Round(fraction * bar.Height);
        }
    }
}
