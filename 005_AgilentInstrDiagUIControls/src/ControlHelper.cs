using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// Static helpers around Win32 messages and GDI+. Any method that reads Handle creates the
    /// control's window handle if it doesn't exist yet.
    /// </summary>
    public class ControlHelper
    {
         const Int32 WM_SETREDRAW = 0xB;  //Constant for the windows API
        
          [DllImport("USER32.DLL", EntryPoint="SendMessage")]
          private extern static int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, int lParam);
        ///<summary>
          ///Gets a graphic device context (bitmap) for a control
          ///<param name="graphics">Graphics object related to the bitmap image</param>
          ///<param name="control">The control to get a DC for</param>
          ///</summary>
          public static void PaintControl(System.Drawing.Graphics graphics, Control control)
          {
              IntPtr controlHandle = control.Handle;
              IntPtr printerDeviceContext = graphics.GetHdc();
              // The flags combine to 4|16|2 = 22, which prints the client area, the child windows
              // and the non-client frame into the device context.
              SendMessage(controlHandle, WM_PRINT, printerDeviceContext, COMBINED_PRINTFLAGS);
              // The Graphics object can't be drawn on while its HDC is held, so it has to be
              // released before the caller uses graphics again.
              graphics.ReleaseHdc(printerDeviceContext);
          }

          [DllImport("user32.dll", EntryPoint="SendMessageA", ExactSpelling=true, CharSet=CharSet.Ansi, SetLastError=true)]
          private static extern int SendMessage(
              IntPtr hwnd,	// handle to destination window
              int wMsg,	// message
              int wParam,	// first message parameter
              int lParam 	// second message parameter
              );
        ///<summary>Setup the desired printflags to send to the SendMessage method</summary>
          const Int32 PRF_CLIENT = 4;
          const Int32 PRF_CHILDREN = 16;
          const Int32 PRF_NON_CLIENT = 2;
          const Int32 COMBINED_PRINTFLAGS = PRF_CLIENT | PRF_CHILDREN | PRF_NON_CLIENT;
          const Int32 WM_PRINT = 791;
      /// <summary>
      /// Turns redraw off for the window. Windows keeps a single on/off flag, not a count, so one
      /// ResumeDrawing ends any number of suspends.
      /// </summary>
      public static void SuspendDrawing( Control target )
        {
            SendMessage( target.Handle, WM_SETREDRAW, 0, 0 );
        }

        public static void ResumeDrawing( Control target )
        {
            ResumeDrawing( target, true );
        }
        
        /// <summary>
        /// Nothing is painted while redraw is off. Pass false only when the caller repaints the
        /// control itself.
        /// </summary>
        public static void ResumeDrawing( Control target, bool redraw )
        {
            SendMessage(target.Handle, WM_SETREDRAW, 1, 0 );

            if ( redraw )
            {
                target.Refresh();
            }
        }

        /// <summary>
        /// Returns a new bitmap of the same size, which the caller owns and must dispose. The
        /// original is only read.
        /// </summary>
        public static Bitmap MakeGrayscale (Bitmap original)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            Graphics g = Graphics.FromImage(newBitmap);

            //create the grayscale ColorMatrix
            ColorMatrix colorMatrix = new ColorMatrix(
               new float[][] 
              {
                 new float[] {.5f, .5f, .5f, 0, 0},
                 new float[] {.5f, .5f, .5f, 0, 0},
                 new float[] {.5f, .5f, .5f, 0, 0},
                 new float[] {0, 0, 0, 1, 0, 0},
                 new float[] {0, 0, 0, 0, 1, 0},
                 new float[] {0, 0, 0, 0, 0, 1}
              });

            //create some image attributes
            ImageAttributes attributes = new ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image on the new image
            //using the grayscale color matrix
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
               0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);

            //dispose the Graphics object
            g.Dispose();
            return newBitmap;
        }  
    }
}
