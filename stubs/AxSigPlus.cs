// Stand-in for the signature pad with its 240x128 LCD and for its ActiveX control, which are a
// device and Windows-only code that can't be had here. It holds only the members that
// src/Form1.cs calls. The LCD's picture is shown at the control's top left, one LCD pixel to one
// screen pixel; the left mouse button on it is the pen.
namespace AxSIGPLUSLib
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using System.Linq;
   using System.Windows.Forms;

   public class AxSigPlus : Control, ISupportInitialize
   {
      const int PenDownEvent = 1;
      const int PenUpEvent = 2;
      static readonly Rectangle LcdArea = new Rectangle( 0, 0, 240, 128 );

      // LCD destinations: 0 is the picture that the pad shows, 1 the store behind it.
      readonly Bitmap[] lcd = { NewLcd(), NewLcd() };
      readonly List<Point> points = new List<Point>();
      readonly Dictionary<int, Rectangle> hotSpots = new Dictionary<int, Rectangle>();
      Rectangle sigWindow = LcdArea;
      Rectangle inkWindow = LcdArea;
      Font font;
      int eventMask;
      bool penIsDown;
      Point lastPoint;

      public event EventHandler PenDown;
      public event EventHandler PenUp;

      public AxHost.State OcxState { get; set; }
      public int TabletXStart { get; set; }
      public int TabletXStop { get; set; }
      public int TabletYStart { get; set; }
      public int TabletYStop { get; set; }
      public int TabletLogicalXSize { get; set; }
      public int TabletLogicalYSize { get; set; }
      public int TabletState { get; set; }
      public int LCDCaptureMode { get; set; }
      public int JustifyMode { get; set; }

      public string SigString
      {
         get { return string.Join( " ", points.Select( p => p.X + "," + p.Y ) ); }
      }

      public void BeginInit() { }

      public void EndInit() { }

      public void SetEventEnableMask( int mask )
      {
         eventMask = mask;
      }

      public void ClearTablet()
      {
         points.Clear();
      }

      public int NumberOfTabletPoints()
      {
         return points.Count;
      }

      public void KeyPadAddHotSpot( int id, int coords, int x, int y, int width, int height )
      {
         hotSpots[id] = new Rectangle( x, y, width, height );
      }

      public void KeyPadClearHotSpotList()
      {
         hotSpots.Clear();
      }

      public int KeyPadQueryHotSpot( int id )
      {
         Rectangle area;
         return hotSpots.TryGetValue( id, out area ) ? points.Count( area.Contains ) : 0;
      }

      public void SetSigWindow( int coords, int x, int y, int width, int height )
      {
         sigWindow = new Rectangle( x, y, width, height );
      }

      public void ClearSigWindow( int coords )
      {
         points.RemoveAll( p => !sigWindow.Contains( p ) );
      }

      public void LCDSetWindow( int x, int y, int width, int height )
      {
         inkWindow = new Rectangle( x, y, width, height );
      }

      public void LCDRefresh( int mode, int x, int y, int width, int height )
      {
         Rectangle area = Rectangle.Intersect( new Rectangle( x, y, width, height ), LcdArea );
         for( int py = area.Top; py < area.Bottom; py++ )
            for( int px = area.Left; px < area.Right; px++ )
            {
               // mode 0 clears, 1 inverts, 2 copies the store
               Color color = Color.White;
               if( mode == 1 && !IsDark( lcd[0].GetPixel( px, py ) ) )
                  color = Color.Black;
               if( mode == 2 )
                  color = lcd[1].GetPixel( px, py );
               lcd[0].SetPixel( px, py, color );
            }
         ShowPicture();
      }

      public void LCDWriteBitmap( int dest, int mode, int x, int y, int width, int height, int hBitmap )
      {
         // Form1 passes GetHbitmap().ToInt32(); on a 64-bit Mono that keeps the low half of a
         // pointer, and the high half is that of any handle made now.
         long high;
         using( Bitmap probe = new Bitmap( 1, 1 ) )
            high = probe.GetHbitmap().ToInt64() & ~0xFFFFFFFFL;
         using( Image image = Image.FromHbitmap( new IntPtr( high | (uint)hBitmap ) ) )
         using( Bitmap sized = new Bitmap( image, width, height ) )
         {
            for( int py = 0; py < height; py++ )
               for( int px = 0; px < width; px++ )
               {
                  bool dark = IsDark( sized.GetPixel( px, py ) );
                  // mode 2 is opaque, mode 3 draws the dark pixels only
                  if( ( dark || mode == 2 ) && LcdArea.Contains( x + px, y + py ) )
                     lcd[dest].SetPixel( x + px, y + py, dark ? Color.Black : Color.White );
               }
         }
         ShowPicture();
      }

      public void LCDSetFont( int height, int width, int bold, int italic, int underline, int strikeout, string name )
      {
         font = new Font( name, height, GraphicsUnit.Pixel );
      }

      public void LCDWriteString( int dest, int mode, int x, int y, int width, int height, int option, string text )
      {
         using( Graphics g = Graphics.FromImage( lcd[dest] ) )
            g.DrawString( text, font, Brushes.Black, x, y );
         ShowPicture();
      }

      public void LCDWriteFile( int dest, int mode, int x, int y, int width, int height, int option, string fileName )
      {
         using( Graphics g = Graphics.FromImage( lcd[dest] ) )
            g.FillRectangle( Brushes.White, x, y, width, height );
         ShowPicture();
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         e.Graphics.DrawImage( lcd[0], 0, 0 );
      }

      protected override void OnMouseDown( MouseEventArgs e )
      {
         if( e.Button != MouseButtons.Left || TabletState != 1 || !TakePoint( e.Location ) )
            return;
         penIsDown = true;
         if( ( eventMask & PenDownEvent ) != 0 && PenDown != null )
            PenDown( this, EventArgs.Empty );
      }

      protected override void OnMouseMove( MouseEventArgs e )
      {
         if( penIsDown && TabletState == 1 )
            TakePoint( e.Location );
      }

      protected override void OnMouseUp( MouseEventArgs e )
      {
         if( !penIsDown )
            return;
         penIsDown = false;
         if( ( eventMask & PenUpEvent ) != 0 && PenUp != null )
            PenUp( this, EventArgs.Empty );
      }

      // Takes the point where it lies on the LCD, and echoes the stroke from the pen's last point to
      // it where it lies in the ink window.
      bool TakePoint( Point point )
      {
         if( !LcdArea.Contains( point ) )
            return false;
         points.Add( point );
         if( inkWindow.Contains( point ) )
         {
            using( Graphics g = Graphics.FromImage( lcd[0] ) )
            {
               g.SetClip( inkWindow );
               g.DrawLine( Pens.Black, penIsDown ? lastPoint : point, point );
               g.FillRectangle( Brushes.Black, point.X, point.Y, 1, 1 );
            }
            ShowPicture();
         }
         lastPoint = point;
         return true;
      }

      // A pad's screen changes at once, even while Form1 sleeps on the UI thread.
      void ShowPicture()
      {
         Refresh();
         using( Graphics g = CreateGraphics() )
            g.Flush( System.Drawing.Drawing2D.FlushIntention.Sync );
      }

      static bool IsDark( Color color )
      {
         return color.GetBrightness() < 0.5f;
      }

      static Bitmap NewLcd()
      {
         Bitmap bitmap = new Bitmap( LcdArea.Width, LcdArea.Height );
         using( Graphics g = Graphics.FromImage( bitmap ) )
            g.Clear( Color.White );
         return bitmap;
      }
   }
}
