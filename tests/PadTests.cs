/*
 * Runs each test against a freshly shown Form1 and finds its pad control by name. Most tests press
 * Start, then feed strokes to the pad by calling Control's protected mouse handlers through
 * reflection. They judge the result by rendering the pad into a bitmap and testing pixel
 * brightness. A static setup first rewrites every shipped .bmp as a white picture with a black
 * frame, so drawn art leaves dark pixels to find. Parallel runs are turned off, so tests run one
 * at a time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using AxSIGPLUSLib;
using sigplus_csharp_lcd43_demo;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

// Drives Form1 as Program.Main shows it, and touches the pad through the stand-in's mouse handling.
public class PadTests : IDisposable
{
   readonly Form1 form = new Form1();
   readonly AxSigPlus pad;

   /// <summary>
   /// Runs once, before the first test. It overwrites the files in the startup folder in place.
   /// </summary>
   static PadTests()
   {
      // Blank art would hide what is drawn: each bitmap gets a black frame at its own size.
      foreach( string file in Directory.GetFiles( Application.StartupPath, "*.bmp" ) )
      {
         Bitmap art;
         // The shipped bitmap is disposed before Save because GDI+ keeps a loaded file locked
         // while its Bitmap lives, and saving over it would fail.
         using( Bitmap shipped = new Bitmap( file ) )
            art = new Bitmap( shipped.Width, shipped.Height );
         using( Graphics g = Graphics.FromImage( art ) )
         {
            g.Clear( Color.White );
            // The right and bottom lines fall on the last column and row: for a 240x128 image, on
            // x=239 and y=127.
            g.DrawRectangle( Pens.Black, 0, 0, art.Width - 1, art.Height - 1 );
         }
         art.Save( file, System.Drawing.Imaging.ImageFormat.Bmp );
         art.Dispose();
      }
   }

   public PadTests()
   {
      form.Show();
      // The cast throws if the control named axSigPlus1 is not an AxSigPlus.
      pad = (AxSigPlus)form.Controls["axSigPlus1"];
   }

   public void Dispose()
   {
      // Disposing the form also disposes its child controls, the pad among them.
      form.Dispose();
   }

   void Start()
   {
      ( (Button)form.Controls["cmdStart"] ).PerformClick();
   }

   /// <summary>
   /// The stroke is x,y pairs: the first pair is the pen-down point, each later pair a move, and
   /// the last pair is repeated for the pen-up. A single pair such as (200, 58) gives a down and an
   /// up with no move. An odd count throws at stroke[i + 1].
   /// </summary>
   void Touch( params int[] stroke )
   {
      Mouse( "OnMouseDown", stroke[0], stroke[1] );
      for( int i = 2; i < stroke.Length; i += 2 )
         Mouse( "OnMouseMove", stroke[i], stroke[i + 1] );
      Mouse( "OnMouseUp", stroke[stroke.Length - 2], stroke[stroke.Length - 1] );
   }

   void Mouse( string handler, int x, int y )
   {
      // The handlers are protected, so they are found on Control; Invoke still dispatches to the
      // AxSigPlus overrides.
      typeof( Control ).GetMethod( handler, BindingFlags.NonPublic | BindingFlags.Instance )
         .Invoke( pad, new object[] { new MouseEventArgs( MouseButtons.Left, 1, x, y, 0 ) } );
   }

   Bitmap Shown()
   {
      Bitmap shown = new Bitmap( pad.Width, pad.Height );
      // Captures what OnPaint draws: the pad's shown picture at the control's top left.
      pad.DrawToBitmap( shown, new Rectangle( Point.Empty, shown.Size ) );
      return shown;
   }

   static bool Dark( Bitmap shown, int x, int y )
   {
      // Uses the same 0.5 brightness threshold as the pad.
      return shown.GetPixel( x, y ).GetBrightness() < 0.5f;
   }

   static bool AnyDark( Bitmap shown, int x, int y, int width, int height )
   {
      for( int py = y; py < y + height; py++ )
         for( int px = x; px < x + width; px++ )
            if( Dark( shown, px, py ) )
               return true;
      return false;
   }

   // Taps Done and takes what the pad shows while Form1 sleeps in its handler.
   Bitmap TapDoneAndWatch( out TimeSpan took )
   {
      // The delayed capture runs on a pool thread while the UI thread is held inside the Done
      // handler, so it sees the page shown during the wait.
      Task<Bitmap> during = Task.Run( async () => { await Task.Delay( 1500 ); return Shown(); } );
      Stopwatch clock = Stopwatch.StartNew();
      Touch( 200, 58 );
      // Times the whole tap, including the handler's wait.
      took = clock.Elapsed;
      return during.Result;
   }

   [Fact]
   public void TheStartShowsTheWindowWithThePadAndStart()
   {
      Assert.Equal( "LCD 4x3 Demo", form.Text );
      Assert.True( pad.Visible );
      Assert.Equal( "Start", form.Controls["cmdStart"].Text );
   }

   [Fact]
   public void StartDrawsTheConsentPageAndTurnsTheTabletOn()
   {
      Start();
      Bitmap shown = Shown();
      Assert.True( Dark( shown, 10, 0 ) && Dark( shown, 10, 11 ) && Dark( shown, 10, 64 ) && Dark( shown, 70, 110 ) );
      Assert.False( Dark( shown, 0, 0 ) ); // the signing page stays in the store
      Assert.Equal( 2, pad.LCDCaptureMode );
      Assert.Equal( 1, pad.TabletState );
   }

   [Fact]
   public void TappingABoxChecksIt()
   {
      Start();
      Touch( 15, 65 );
      Assert.True( Dark( Shown(), 12, 65 ) );
      Assert.False( Dark( Shown(), 12, 88 ) );
      Touch( 15, 90 );
      Assert.True( Dark( Shown(), 12, 88 ) );
   }

   [Fact]
   public void ClearOnTheConsentPageEmptiesTheBoxes()
   {
      Start();
      Touch( 15, 65 );
      Touch( 150, 110 );
      Bitmap shown = Shown();
      Assert.False( Dark( shown, 12, 65 ) );
      Assert.True( Dark( shown, 10, 64 ) && Dark( shown, 150, 110 ) );
   }

   [Fact]
   public void NextShowsTheSigningPageWithItsHotspots()
   {
      Start();
      Touch( 85, 110 );
      Assert.True( Dark( Shown(), 0, 0 ) );
      Touch( 15, 65 ); // box 0's hotspot is gone
      Assert.False( Dark( Shown(), 12, 65 ) );
      // Expects 2 points: the pen-down and one move. OnMouseUp adds no point.
      Touch( 30, 68, 40, 70 );
      Assert.Equal( 2, pad.NumberOfTabletPoints() );
   }

   [Fact]
   public void InkInTheSigningAreaStaysAndTapsLeaveNone()
   {
      Start();
      Touch( 200, 20 );
      Assert.Equal( 0, pad.NumberOfTabletPoints() );
      Touch( 85, 110 );
      Touch( 40, 100, 80, 100, 120, 100 );
      Touch( 120, 20 );
      // The three points are the stroke's down and two moves. The taps are expected to leave none.
      Assert.Equal( 3, pad.NumberOfTabletPoints() );
      // The point (80, 100) lies on the line the pad draws between the stroke's points.
      Assert.True( Dark( Shown(), 80, 100 ) );
   }

   [Fact]
   public void ClearOnTheSigningPageErasesTheInk()
   {
      Start();
      Touch( 85, 110 );
      Touch( 40, 100, 120, 100 );
      Touch( 120, 58 );
      Assert.Equal( 0, pad.NumberOfTabletPoints() );
      Assert.False( Dark( Shown(), 80, 100 ) );
      Assert.True( Dark( Shown(), 0, 0 ) );
   }

   [Fact]
   public void YesGoesBackToTheConsentPage()
   {
      Start();
      Touch( 85, 110 );
      Touch( 45, 60 );
      Assert.False( Dark( Shown(), 0, 0 ) );
      Assert.True( Dark( Shown(), 10, 64 ) );
      Touch( 15, 65 );
      Assert.True( Dark( Shown(), 12, 65 ) );
   }

   [Fact]
   public void DoneWithoutInkAsksForASignature()
   {
      Start();
      Touch( 85, 110 );
      TimeSpan took;
      Bitmap during = TapDoneAndWatch( out took );
      Assert.True( AnyDark( during, 55, 38, 90, 16 ) && AnyDark( during, 30, 63, 150, 16 ) );
      Assert.True( took >= TimeSpan.FromSeconds( 2.9 ) );
      Assert.True( Dark( Shown(), 0, 0 ) );
      Assert.False( form.IsDisposed );
   }

   [Fact]
   public void DoneAfterSigningKeepsTheSignatureAndEnds()
   {
      Start();
      Touch( 85, 110 );
      Touch( 40, 100, 120, 100 );
      // Read before Done; with this stroke it is "40,100 120,100".
      string signature = pad.SigString;
      TimeSpan took;
      Bitmap during = TapDoneAndWatch( out took );
      Assert.True( AnyDark( during, 23, 49, 180, 18 ) && Dark( during, 58, 90 ) );
      Assert.True( took >= TimeSpan.FromSeconds( 4.4 ) );
      Assert.NotEmpty( signature );
      // The private field stays readable by reflection after the form is disposed.
      Assert.Equal( signature, typeof( Form1 ).GetField( "strSig", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form ) );
      Assert.Equal( 1, pad.LCDCaptureMode );
      Assert.Equal( 0, pad.TabletState );
      Assert.True( form.IsDisposed );
   }
}
