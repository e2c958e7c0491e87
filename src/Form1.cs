/*
 * Runs a signature-pad demo on a 240-by-128 LCD tablet. The Start button sets up the tablet, draws
 * a checkbox screen from bitmap files and registers touch hotspots. The pen-down handler then acts
 * as a small state machine: checkbox hotspots 0–3 lead to a signing screen with hotspots 4–6, and
 * a signed "done" shows a thank-you screen and exits the application. The GDI bitmap handles are
 * kept in fields so that handlers can redraw images after Start returns, and the pen-up handler
 * re-enables events after each touch.
 */
namespace sigplus_csharp_lcd43_demo
{
   using System;
   using System.Drawing;
   using System.ComponentModel;
   using System.Windows.Forms;
   using System.Drawing.Imaging;
   using System.IO;

   /// <summary>
   /// Start must be clicked before any pen event, because the handlers draw from handle fields that
   /// only Start fills.
   /// </summary>
   public class Form1 : System.Windows.Forms.Form
   {
      private AxSIGPLUSLib.AxSigPlus axSigPlus1;
      private System.Windows.Forms.Button cmdStart;
      /// <summary>
      /// Each handle comes from Bitmap.GetHbitmap, so the form owns it and must release it with
      /// DeleteObject.
      /// </summary>
      IntPtr screen2;
      IntPtr prescription;
      IntPtr checkboxes;
      IntPtr next_clear;
      IntPtr check;
      IntPtr topazlogo;
      IntPtr prescnums;
      /// <summary>
      /// Receives the tablet's SigString only when "done" is pressed with signature points present.
      /// </summary>
      string strSig;
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Frees GDI bitmap handles that were created by GetHbitmap.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("gdi32.dll")]
      static extern bool DeleteObject( IntPtr hObject );
      
      protected override void Dispose( bool disposing )
      {
         if( disposing && components != null )
            components.Dispose();
         base.Dispose( disposing );
      }

      /// <summary>
      /// Subscribes the PenDown, PenUp and Start click handlers.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
         this.axSigPlus1 = new AxSIGPLUSLib.AxSigPlus();
         this.cmdStart = new System.Windows.Forms.Button();
         ((System.ComponentModel.ISupportInitialize)(this.axSigPlus1)).BeginInit();
         this.SuspendLayout();
         // 
         // axSigPlus1
         // 
         this.axSigPlus1.Enabled = true;
         this.axSigPlus1.Location = new System.Drawing.Point(8, 8);
         this.axSigPlus1.Name = "axSigPlus1";
         this.axSigPlus1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axSigPlus1.OcxState")));
         this.axSigPlus1.Size = new System.Drawing.Size(280, 168);
         this.axSigPlus1.TabIndex = 0;
         this.axSigPlus1.PenDown += new System.EventHandler(this.axSigPlus1_PenDown);
         this.axSigPlus1.PenUp += new System.EventHandler(this.axSigPlus1_PenUp);
         // 
         // cmdStart
         // 
         this.cmdStart.Location = new System.Drawing.Point(294, 8);
         this.cmdStart.Name = "cmdStart";
         this.cmdStart.Size = new System.Drawing.Size(89, 33);
         this.cmdStart.TabIndex = 1;
         this.cmdStart.Text = "Start";
         this.cmdStart.UseVisualStyleBackColor = true;
         this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
         // 
         // Form1
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(387, 190);
         this.Controls.Add(this.cmdStart);
         this.Controls.Add(this.axSigPlus1);
         this.Name = "Form1";
         this.Text = "LCD 4x3 Demo";
         ((System.ComponentModel.ISupportInitialize)(this.axSigPlus1)).EndInit();
         this.ResumeLayout(false);

      }

      private void cmdStart_Click(object sender, System.EventArgs e)
      {
         // Each logical size equals its stop minus its start: 2650 − 500 = 2150 and 2100 − 400 =
         // 1700.
         axSigPlus1.TabletXStart = 500;
         axSigPlus1.TabletXStop = 2650;
         axSigPlus1.TabletYStart = 400;
         axSigPlus1.TabletYStop= 2100;
         axSigPlus1.TabletLogicalXSize = 2150;
         axSigPlus1.TabletLogicalYSize = 1700;

         // Shrinks the LCD and signature windows to 1 by 1 at the origin, which is the same pair
         // the "yes" branch restores when it returns to this screen.
         axSigPlus1.LCDSetWindow(0,0,1,1);
         axSigPlus1.SetSigWindow(1,0,0,1,1);

         axSigPlus1.LCDRefresh(0, 0, 0, 240, 128); // show the LCD prompt with a clear screen
         axSigPlus1.LCDCaptureMode = 2; // enable LCD (app) capture mode

         axSigPlus1.TabletState = 1;
         axSigPlus1.ClearTablet();

         // add the keypad areas of the screen that I care about detecting pressure
         axSigPlus1.KeyPadAddHotSpot(0, 1, 11, 55, 15, 25 );
         // The hotspot IDs 0–3 here are the ones PenDown queries, and the "yes" branch re-adds
         // them with the same rectangles.
         axSigPlus1.KeyPadAddHotSpot(1, 1, 11, 75, 15, 25 );
         axSigPlus1.KeyPadAddHotSpot(2, 1, 70, 95, 30, 30 );
         axSigPlus1.KeyPadAddHotSpot(3, 1, 132, 95, 40, 30 );

         // The images load from the application folder, and the Bitmap constructor throws if a
         // file is missing, which stops Start before any handle field changes.
         Bitmap B1 = new Bitmap( Path.Combine( Application.StartupPath, "screen2.bmp" ) );
         Bitmap B2 = new Bitmap( Path.Combine( Application.StartupPath, "prescription.bmp" ) );
         Bitmap B3 = new Bitmap( Path.Combine( Application.StartupPath, "checkboxes.bmp" ) );
         Bitmap B4 = new Bitmap( Path.Combine( Application.StartupPath, "next_clear.bmp" ) );
         Bitmap B5 = new Bitmap( Path.Combine( Application.StartupPath, "check.bmp" ) );
         Bitmap B6 = new Bitmap( Path.Combine( Application.StartupPath, "topazlogo.bmp" ) );
         Bitmap B7 = new Bitmap( Path.Combine( Application.StartupPath, "prescnums.bmp" ) );

         // Handles are kept in fields because the pen-down handler redraws these images later; those
         // of an earlier Start are deleted here.
         foreach( IntPtr old in new IntPtr[] { screen2, prescription, checkboxes, next_clear, check, topazlogo, prescnums } )
            DeleteObject( old );
         // Each GetHbitmap call creates a new GDI object, so a repeated Start would otherwise
         // accumulate handles.
         screen2 = B1.GetHbitmap();
         prescription = B2.GetHbitmap();
         checkboxes = B3.GetHbitmap();
         next_clear = B4.GetHbitmap();
         check = B5.GetHbitmap();
         topazlogo = B6.GetHbitmap();
         prescnums = B7.GetHbitmap();

         // screen2 is written only here. The other four images are written again by the "yes"
         // branch.
         axSigPlus1.LCDWriteBitmap(1, 2, 0, 0, 240, 128, screen2.ToInt32());
         axSigPlus1.LCDWriteBitmap(0, 2, 10,0, 100, 10, prescription.ToInt32() );
         axSigPlus1.LCDWriteBitmap(0, 3, 10,11, 237, 69, prescnums.ToInt32() );
         axSigPlus1.LCDWriteBitmap(0, 2, 10,64, 130, 40, checkboxes.ToInt32() );
         axSigPlus1.LCDWriteBitmap(0, 2, 70, 110, 100, 10, next_clear.ToInt32() );

         // PenUp sets this same mask again after each touch.
         axSigPlus1.SetEventEnableMask(3); // enable miscellaneous events (penup and pendown)
      }

      /// <summary>
      /// The hotspot checks run one after another, so one touch can trigger several branches. The
      /// signature window is cleared at the end whatever matched.
      /// </summary>
      private void axSigPlus1_PenDown(object sender, System.EventArgs e)
      {
         // Hotspots 0 and 1 draw the check image at y 65 and y 88, which both fall inside the
         // checkbox bitmap's area (y 64 to 104).
         if( axSigPlus1.KeyPadQueryHotSpot(0) > 0 )
         {
            axSigPlus1.ClearSigWindow(1);
            axSigPlus1.ClearTablet();
            axSigPlus1.LCDWriteBitmap(0, 3, 12, 65, 14, 13, check.ToInt32() );
         }
         if( axSigPlus1.KeyPadQueryHotSpot(1) > 0 )
         {
            axSigPlus1.ClearSigWindow(1);
            axSigPlus1.ClearTablet();
            axSigPlus1.LCDWriteBitmap(0, 3, 12, 88, 14, 13, check.ToInt32() );
         }
         // Switches to signing: hotspots 0–3 are removed and replaced by 4–6.
         if( axSigPlus1.KeyPadQueryHotSpot(2) > 0 )
         {
            // erase the signature in case it's not already been cleared
            axSigPlus1.ClearSigWindow(1);
            axSigPlus1.ClearTablet();

            // move to standard signing mode
            axSigPlus1.KeyPadClearHotSpotList(); // don't need to detect checkbox hotspots any more

            axSigPlus1.KeyPadAddHotSpot(4, 1, 17, 53, 60, 15 ); // yes
            axSigPlus1.KeyPadAddHotSpot(5, 1, 106, 51, 36, 16); // clear
            axSigPlus1.KeyPadAddHotSpot(6, 1, 187, 52, 30, 15); // done

            axSigPlus1.LCDRefresh( 1, 70, 110, 30, 15 ); // remove the two conditionals

            axSigPlus1.LCDRefresh(2, 0,0,240,128);
            axSigPlus1.LCDSetWindow(1, 74, 237, 50);

            // The signature window starts at row 68 and is 60 rows high, so it covers rows 68 to
            // 127 of the 128-row screen.
            axSigPlus1.SetSigWindow(1, 0, 68, 240, 60);
         }

         // Rewriting the checkbox bitmap over x 10–140 and y 64–104 covers both check marks, which
         // resets the choices.
         if( axSigPlus1.KeyPadQueryHotSpot(3) > 0 )
         {
            axSigPlus1.ClearSigWindow( 1 );
            axSigPlus1.ClearTablet();
            axSigPlus1.LCDRefresh( 1, 132, 110, 40, 15 );
            axSigPlus1.LCDWriteBitmap( 0, 2, 10, 64, 130, 40, checkboxes.ToInt32() );
            axSigPlus1.LCDRefresh( 1, 132, 110, 40, 15 );
         }
         // Returns to the first screen: it restores hotspots 0–3, redraws the images from Start
         // and shrinks the windows to 1 by 1 again.
         if( axSigPlus1.KeyPadQueryHotSpot(4) > 0 )
         {
            axSigPlus1.ClearSigWindow( 1 );
            axSigPlus1.ClearTablet();
            axSigPlus1.KeyPadClearHotSpotList();
            axSigPlus1.KeyPadAddHotSpot(0, 1, 11, 55, 15, 25 );
            axSigPlus1.KeyPadAddHotSpot(1, 1, 11, 75, 15, 25 );
            axSigPlus1.KeyPadAddHotSpot(2, 1, 70, 95, 30, 30 );
            axSigPlus1.KeyPadAddHotSpot(3, 1, 132, 95, 40, 30 );

            axSigPlus1.LCDRefresh( 1, 18, 53, 58, 15);
            axSigPlus1.LCDRefresh( 0,0,0,240,128);
            axSigPlus1.LCDWriteBitmap(0, 2, 10,0, 100, 10, prescription.ToInt32() );
            axSigPlus1.LCDWriteBitmap(0, 3, 10,11, 237, 69, prescnums.ToInt32() );
            axSigPlus1.LCDWriteBitmap(0, 2, 10,64, 130, 40, checkboxes.ToInt32() );
            axSigPlus1.LCDWriteBitmap(0, 2, 70, 110, 100, 10, next_clear.ToInt32() );

            axSigPlus1.LCDSetWindow(0, 0, 1, 1);
            axSigPlus1.SetSigWindow(1, 0, 0, 1, 1);

         }
         // Erases the ink and redisplays the screen stored by the earlier LCDRefresh(2, …) call.
         if( axSigPlus1.KeyPadQueryHotSpot(5) > 0 )
         {
            axSigPlus1.ClearSigWindow( 1 );
            axSigPlus1.ClearTablet();
            axSigPlus1.LCDRefresh( 1, 106, 52, 40, 16);
            axSigPlus1.LCDRefresh( 2, 0,0,240,128 );
         }
         if( axSigPlus1.KeyPadQueryHotSpot(6) > 0 )
         {
            axSigPlus1.ClearSigWindow( 1 );
            axSigPlus1.LCDRefresh( 1, 186, 53, 35, 15);
            // This sleep and the later ones run on the UI thread, so the form does not respond
            // while they last.
            System.Threading.Thread.Sleep(500);
            axSigPlus1.LCDRefresh(0,0,0,240,128); // clear entire screen (the OK button should be gone now)

            // A signature counts as present only if the tablet holds at least one point.
            if( axSigPlus1.NumberOfTabletPoints() > 0 ) // had signature data
            {
               // 1. cache the signature
               strSig = axSigPlus1.SigString;

               // 2. Show the gratitude screen

               // 2b. write some static text "Thank you..." etc...
               axSigPlus1.LCDSetFont(18,8,1,0,0,0,"Arial");
               axSigPlus1.LCDWriteString(0, 2, 23,49, 0,0,0, "Thank You For Signing!");

               // 2a. write the logo
               axSigPlus1.LCDWriteBitmap(0,2,58,90,107,32, topazlogo.ToInt32() );

               axSigPlus1.TabletState = 0;
               axSigPlus1.JustifyMode = 5;

               // Keeps the thank-you screen up for four seconds before the device is reset.
               System.Threading.Thread.Sleep(4000);

               axSigPlus1.ClearTablet();
               axSigPlus1.TabletState = 1;

               // Puts the tablet back to a full-screen window with no hotspots and capture mode 1,
               // then turns it off before the application exits.
               axSigPlus1.LCDRefresh(0,0,0,240,128);
               axSigPlus1.LCDWriteFile(1, 0,0,0,240,128,0,"");

               axSigPlus1.LCDSetWindow( 0,0,240,128);
               axSigPlus1.SetSigWindow(1,0,0,240,128);
               axSigPlus1.KeyPadClearHotSpotList();
               axSigPlus1.LCDCaptureMode = 1;
               axSigPlus1.TabletState = 0;
               Application.Exit();
            }
            else // no signature
            {
               // The hotspot list is left unchanged, so "yes", "clear" and "done" stay active
               // after this message.
               axSigPlus1.LCDSetFont(16, 9, 1, 0, 0, 0, "Arial");
               axSigPlus1.LCDWriteString(0, 2, 55, 38, 0,0,0, "Please Sign");
               axSigPlus1.LCDWriteString(0, 2, 30, 63, 0,0,0, "Before Continuing...");
               System.Threading.Thread.Sleep(2500);
               axSigPlus1.ClearTablet();
               axSigPlus1.LCDRefresh( 2, 0,0, 240,128); // show the level 2 screen again
            }
         }

         // Runs after every pen-down, including when no hotspot matched.
         axSigPlus1.ClearSigWindow(1);
      }

      private void axSigPlus1_PenUp(object sender, System.EventArgs e)
      {
         // reenable miscellaneous events (PenUp and PenDown)
         // delay to make sure values are properly set
         System.Threading.Thread.Sleep(5);

         axSigPlus1.ClearSigWindow(1); // get rid of any inking
         axSigPlus1.SetEventEnableMask(3);
         axSigPlus1.ClearSigWindow(1); // get rid of first point (which may register on an older tablet)
      }

      public Form1()
      {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
      }
   }
}
