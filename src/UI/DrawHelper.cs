/*
 * Paints one seven-segment character cell with GDI+ lines. Every segment is drawn in either the
 * first (lit) or the second (unlit) colour, so each redraw fully overwrites the previous glyph.
 * SetAreaAndColors, which the constructor runs, sizes the stroke from the cell width and computes
 * the fourteen segment endpoints and two dot squares; it must run again whenever the cell moves or
 * resizes. DrawCharacter maps a character to a mask index and calls DrawGlyph, which skips
 * painting when that index equals the cached one. Drawing holds the lock on
 * Utils.GDICache.SyncRoot and takes its pens from that shared cache.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace UI
{
	internal sealed class DrawHelper
	{
		/// <summary>
		/// One bit mask per drawable glyph; bit i set means segment i is drawn in the first colour.
		/// The index is chosen by DrawCharacter.
		/// </summary>
		private static int[] SegmentMasks = new int[36]
		{
			63, 12, 118, 94, 77, 91, 123, 14, 127, 95,
			111, 103, 99, 105, 121, 112, 124, 115, 59, 33,
			28, 49, 120, 79, 96, 91, 113, 56, 101, 118,
			80, 64, 82, 109, 61, 104
		};

		/// <summary>
		/// Cell bounds last passed to SetAreaAndColors; all endpoint and dot geometry is derived
		/// from them.
		/// </summary>
		internal Rectangle _rect;

		/// <summary>
		/// Seven segments stored as endpoint pairs: segment i runs from _points[2i] to
		/// _points[2i+1], so bit i of a mask controls that pair.
		/// </summary>
		private Point[] _points;

		/// <summary>
		/// Holds 2^i for the segment currently being tested in DrawGlyph.
		/// </summary>
		private int _segmentBit;

		private Rectangle _upperRect;

		private Rectangle _lowerRect;

		private Color _color1;

		private Color _color2;

		/// <summary>
		/// Stroke width in pixels, clamped to 1..20. It also sets how far segment ends are pulled
		/// in and how far the right and bottom edges are inset.
		/// </summary>
		private float _width = 20f;

		/// <summary>
		/// -10 matches no valid index, so the next DrawGlyph always paints.
		/// </summary>
		private int _currentIndex = -10;

		private char _currentChar = '@';

		/// <summary>
		/// Allocates the endpoint array and then lets SetAreaAndColors fill it, so a new helper can
		/// draw immediately.
		/// </summary>
		internal DrawHelper(Rectangle rect, Color color1, Color color2)
		{
			_points = new Point[14];
			for (int i = 0; i <= 13; i++)
			{
				_points[i] = new Point(0, 0);
			}
			SetAreaAndColors(rect, color1, color2);
		}

		internal void DrawGlyph(int index, Graphics graphics)
		{
            // Lock the GDI resources
            lock (Utils.GDICache.SyncRoot)
			{
                // The same index as the last paint means the cell already shows this glyph.
                // Callers that need a forced repaint clear the cache first, as ResetCache,
                // DrawBlank and DrawCharacter do.
                if (index == _currentIndex)
                {
                    return;
                }
                _currentIndex = index;
                for (int i = 0; i <= 6; i++)
                {
                    // For i = 0..6 this gives 1, 2, 4 … 64, the mask bit for segment i.
                    _segmentBit = Convert.ToInt32(Math.Pow(2.0, i));
                    // A failure while drawing one segment is swallowed and the loop moves on;
                    // _currentIndex is already updated at that point.
                    try
                    {
                        if ((_segmentBit & SegmentMasks[index]) == 0)
                        {
                            graphics.DrawLine(Utils.GDICache.Instance.GetColorPen(_color2, _width, LineCap.Triangle, LineCap.Triangle), _points[i * 2], _points[i * 2 + 1]);
                        }
                        else
                        {
                            graphics.DrawLine(Utils.GDICache.Instance.GetColorPen(_color1, _width, LineCap.Triangle, LineCap.Triangle), _points[i * 2], _points[i * 2 + 1]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
		}

		internal void DrawBlank(Graphics graphics)
		{
            lock (Utils.GDICache.SyncRoot)
            {
                // Clearing the cache ensures the glyph drawn after a blank is always painted.
                _currentIndex = -10;
                _currentChar = '@';
                try
                {
                    for (int i = 0; i <= 6; i++)
                    {
                        graphics.DrawLine(Utils.GDICache.Instance.GetColorPen(_color2, _width, LineCap.Triangle, LineCap.Triangle), _points[i * 2], _points[i * 2 + 1]);
                    }
                }
                catch { }
            }
		}

		internal void DrawCharacter(char character, Graphics graphics)
		{
			_currentChar = character;
			// Invalidating first makes DrawGlyph repaint even when the same glyph was shown last.
			_currentIndex = -10;
			// char.ToUpper lets lower-case letters share the upper-case glyphs. Characters in the
			// final group, and any unlisted character, draw nothing and leave the cell as it was.
			switch (char.ToUpper(character))
			{
			case '-':
				DrawGlyph(31, graphics);
				break;
			case '=':
				DrawGlyph(30, graphics);
				break;
			case '?':
				DrawGlyph(32, graphics);
				break;
			case '0':
				DrawGlyph(0, graphics);
				break;
			case '1':
				DrawGlyph(1, graphics);
				break;
			case '2':
				DrawGlyph(2, graphics);
				break;
			case '3':
				DrawGlyph(3, graphics);
				break;
			case '4':
				DrawGlyph(4, graphics);
				break;
			case '5':
				DrawGlyph(5, graphics);
				break;
			case '6':
				DrawGlyph(6, graphics);
				break;
			case '7':
				DrawGlyph(7, graphics);
				break;
			case '8':
				DrawGlyph(8, graphics);
				break;
			case '9':
				DrawGlyph(9, graphics);
				break;
			case 'A':
				DrawGlyph(10, graphics);
				break;
			case 'B':
				DrawGlyph(14, graphics);
				break;
			case 'C':
				DrawGlyph(15, graphics);
				break;
			case 'D':
				DrawGlyph(16, graphics);
				break;
			case 'E':
				DrawGlyph(17, graphics);
				break;
			case 'F':
				DrawGlyph(12, graphics);
				break;
			case 'G':
				DrawGlyph(18, graphics);
				break;
			case 'H':
				DrawGlyph(13, graphics);
				break;
			case 'I':
				DrawGlyph(19, graphics);
				break;
			case 'J':
				DrawGlyph(20, graphics);
				break;
			case 'K':
				DrawGlyph(33, graphics);
				break;
			case 'L':
				DrawGlyph(21, graphics);
				break;
			case 'N':
				DrawGlyph(35, graphics);
				break;
			case 'O':
				DrawGlyph(22, graphics);
				break;
			case 'P':
				DrawGlyph(11, graphics);
				break;
			case 'Q':
				DrawGlyph(23, graphics);
				break;
			case 'R':
				DrawGlyph(24, graphics);
				break;
			case 'S':
				DrawGlyph(25, graphics);
				break;
			case 'T':
				DrawGlyph(26, graphics);
				break;
			case 'U':
				DrawGlyph(27, graphics);
				break;
			case 'V':
				DrawGlyph(34, graphics);
				break;
			case 'Y':
				DrawGlyph(28, graphics);
				break;
			case 'Z':
				DrawGlyph(29, graphics);
				break;
			case '.':
			case '/':
			case ':':
			case ';':
			case '<':
			case '>':
			case '@':
			case 'M':
			case 'W':
			case 'X':
			default:
				break;
			}
		}

		internal void ResetCache()
		{
			_currentIndex = -10;
			_currentChar = '@';
		}

		internal void SetAreaAndColors(Rectangle rect, Color color1, Color color2)
		{
			_rect = rect;
			_color1 = color1;
			_color2 = color2;

			// The stroke is a fifth of the cell width, clamped: width 60 gives 12, width 3 gives
			// 1, and width 200 gives 20.
			_width = (float)(rect.Width / 5.0);
			if (_width < 1.0)
			{
				_width = 1f;
			}
			else if (_width > 20.0)
			{
				_width = 20f;
			}

			// The points depend on _width, so the width must be set before this call.
			CalculatePoints(rect);
			CalculateDotRects(rect);

			// -1 also matches no glyph, so the first DrawGlyph paints.
			_currentIndex = -1;
			_currentChar = '@';
		}

		private void CalculatePoints(Rectangle rect)
		{
			// The left column is rect.Left, and the right column sits one stroke width inside
			// rect.Right. The middle row is centred in (Height − width), and the bottom row sits
			// one stroke width above the bottom. The resulting segments are 0 upper left, 1 top, 2
			// upper right, 3 lower right, 4 bottom, 5 lower left and 6 middle.
			_points[0].X = _points[1].X = _points[2].X = _points[9].X = _points[10].X = _points[11].X = _points[12].X = rect.Left;
			_points[3].X = _points[4].X = _points[5].X = _points[6].X = _points[7].X = _points[8].X = _points[13].X = rect.Right - Convert.ToInt32(_width);
			_points[1].Y = _points[2].Y = _points[3].Y = _points[4].Y = rect.Top;
			_points[0].Y = _points[11].Y = _points[12].Y = _points[13].Y = _points[5].Y = _points[6].Y = rect.Top + Convert.ToInt32((rect.Height - _width) / 2.0);
			_points[7].Y = _points[8].Y = _points[9].Y = _points[10].Y = rect.Top + Convert.ToInt32(rect.Height - _width);
			OrderAndShortenSegments();
		}

		private void OrderAndShortenSegments()
		{
			for (int i = 0; i <= 6; i++)
			{
				// The swap makes every segment run left-to-right or top-to-bottom. Segments 0, 4
				// and 5 are built in reverse and get swapped here.
				if (_points[i * 2].X > _points[i * 2 + 1].X || _points[i * 2].Y > _points[i * 2 + 1].Y)
				{
					Point point = _points[i * 2];
					_points[i * 2] = _points[i * 2 + 1];
					_points[i * 2 + 1] = point;
				}
				// Each end moves inward by width/1.6 along the segment's axis, leaving gaps at the
				// corners so neighbouring triangle-capped strokes stay apart. With width 16, each
				// end moves 10 px.
				if (_points[i * 2].X != _points[i * 2 + 1].X)
				{
					_points[i * 2].X += Convert.ToInt32(_width / 1.6);
					_points[i * 2 + 1].X -= Convert.ToInt32(_width / 1.6);
				}
				if (_points[i * 2].Y != _points[i * 2 + 1].Y)
				{
					_points[i * 2].Y += Convert.ToInt32(_width / 1.6);
					_points[i * 2 + 1].Y -= Convert.ToInt32(_width / 1.6);
				}
			}
		}

		private void CalculateDotRects(Rectangle rect)
		{
			_lowerRect = _upperRect = rect;
			// Both dots are stroke-sized squares centred horizontally, with their tops at one
			// third and two thirds of the cell height.
			_upperRect.X = _lowerRect.X = rect.X + Convert.ToInt32((rect.Width - _width) / 2.0);
			_upperRect.Y = Convert.ToInt32(rect.Y + rect.Height / 3.0);
			_lowerRect.Y = Convert.ToInt32(rect.Y + rect.Height * 2.0 / 3.0);
			_upperRect.Height = _upperRect.Width = _lowerRect.Width = _lowerRect.Height = Convert.ToInt32(_width);
		}
	}
}
