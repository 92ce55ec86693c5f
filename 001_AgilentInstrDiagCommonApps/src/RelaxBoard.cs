/*
 * Draws the current puzzle state from the rules object onto a double-buffered panel, scaled so the
 * whole level fits and centered. A 300 ms timer toggles the player marker to make it blink, and
 * Repaint forces the marker on after each move. Painter draws in layers: walls, goals, boxes with
 * a check mark when on a goal, and then the player as a triangle pointing in the last move
 * direction.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Agilent.InstrDiag.CommonApps
{
    public class RelaxBoard : Panel
    {
        private Logger log;
        private bool sokobanVisible;
        private Timer blinkTimer;     // makes sokoban blink on and off
        private RelaxRules sokoban;
        private Image lcBox;

        /// <summary>
        /// This is the code of the graphical part of the game. It paints
        /// the current state of the rules onto the panel.
        /// </summary>
        public RelaxBoard(Form form, Logger log, RelaxRules sokoban, Image box)
        {
            // Double buffering, with all painting done in WM_PAINT, avoids flicker from the
            // frequent timer invalidations.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            this.log = log;
            this.sokoban = sokoban;
            lcBox = box;

            // The timer starts here and runs for the life of the board, invalidating the whole
            // panel on each tick.
            blinkTimer = new Timer();
            blinkTimer.Interval = 300;
            blinkTimer.Tick += new EventHandler(timer_Tick);
            blinkTimer.Start();
            Paint += new PaintEventHandler(Board_Paint);
        }

        /// <summary>
        /// Makes the player appear immediately after a move instead of waiting for the next blink
        /// phase.
        /// </summary>
        public void Repaint()
        {
            sokobanVisible = true;
            Invalidate();
        }

        // Blinking sokoban; stays visible once the puzzle is solved
        private void timer_Tick(object sender, EventArgs e)
        {
            sokobanVisible = !sokobanVisible || sokoban.Solved;
            Invalidate();
        }

        private void Board_Paint(object sender, PaintEventArgs e)
        {
            Painter(e.Graphics, this.Width, this.Height, 100, false);
        }

        /// <summary>
        /// fillPercentage scales the level relative to the panel. When printing is true, the debug
        /// log is skipped and the player is always drawn.
        /// </summary>
        public void Painter(Graphics g, int panelWidth, int panelHeight, int fillPercentage, bool printing)
        {
            if (!printing) // We don't need debugging information on the printout
            {
                // Holding the right mouse button during a repaint logs the drawing geometry.
                if (System.Windows.Forms.Control.MouseButtons == MouseButtons.Right)
                {
                    log("panelSize=" + panelWidth + "*" + panelHeight);
                    log("clipBounds=" + g.ClipBounds.ToString());
                    log("dpi=" + g.DpiX);
                    log("pageScale=" + g.PageScale);
                    log("pageUnit=" + g.PageUnit);
                }
            }

            ///////////////////////////////////////////////////////////////
            //
            // All coordinates are normalized so that the while sokoban board
            // takes up 100% of the screen space. It is always centered.
            //
            ///////////////////////////////////////////////////////////////
            int levelWidth = sokoban.LevelWidth;
            int levelHeight = sokoban.LevelHeight;

            if (levelWidth < 1)
                levelWidth = 1;   // prevent dividing by 0
            if (levelHeight < 1)
                levelHeight = 1;  // prevent dividing by 0

            // The cell size is the largest whole pixel size at which the level fits in both
            // directions. Example: an 880x475 panel and a 20x16 level give 44 and 29, so fieldSize
            // is 29, size 26, size1 2, size2 5, size3 9 and the pen width 1.
            int maxDimX = panelWidth * fillPercentage / levelWidth / 100;
            int maxDimY = panelHeight * fillPercentage / levelHeight / 100;
            int fieldSize = maxDimX < maxDimY ? maxDimX : maxDimY;

            int size = fieldSize * 9 / 10;  // draw slightly smaller than full size to leave space for the grid
            int size1 = fieldSize / 10;     // distance from borders
            int size2 = fieldSize / 5;      // distance from borders
            int size3 = fieldSize / 3;      // size of the check mark
            int pensize = fieldSize / 20;

            if (pensize < 1)
                pensize = 1;
            Pen pen = new Pen(Color.Red, pensize);

            // Centers the level. With the example above, the origin moves by (880-580)/2=150 and
            // (475-464)/2=5 pixels.
            g.TranslateTransform((panelWidth - levelWidth * fieldSize) / 2,
                                 (panelHeight - levelHeight * fieldSize) / 2);

            foreach (Item item in sokoban.Walls)
            {
                g.FillRectangle(Brushes.DarkGray,
                    fieldSize * item.x, fieldSize * item.y,
            size, size);
            }
            // Goals are inset less than box images, so a box standing on a goal leaves a brown rim
            // of the goal visible.
            foreach (Item item in sokoban.Goals)
            {
                g.FillRectangle(Brushes.Brown,
                    fieldSize * item.x + size1, fieldSize * item.y + size1,
            size - 2 * size1, size - 2 * size1);
            }
            foreach (Item item in sokoban.Boxes)
            {
                int x = fieldSize * item.x;
                int y = fieldSize * item.y;
                g.DrawImage(lcBox, new Rectangle(x + size2, y + size2,
            size - 2 * size2, size - 2 * size2));

                // Draws a V of two red lines over a box that stands on a goal.
                if (sokoban.IsOnGoal(item.x, item.y))
                {
                    g.DrawLine(pen, x + size3, y + size / 2,
                        x + size / 2, y + size - size3);
                    g.DrawLine(pen, x + size - size3, y + size3, x + size / 2,
            y + size - size3);
                }
            }
            pen.Dispose();
            if (sokobanVisible || printing) // when printing, sokoban is always drawn
            {
                // The player is a triangle of half-width d=fieldSize/3 around the cell center,
                // with its tip toward the last direction. For a right move (1,0), the tip is at
                // (x+d,y) and the base corners are at (x-d,y+d) and (x-d,y-d).
                int dx = sokoban.LastDx;
                int dy = sokoban.LastDy;
                Item me = sokoban.Me;
                int x = fieldSize * me.x + fieldSize / 2;
                int y = fieldSize * me.y + fieldSize / 2;
                int d = fieldSize / 3;
                int x1 = dx * d + x;
                int y1 = dy * d + y;
                int x2 = (-dx - dy) * d + x;
                int y2 = (dx - dy) * d + y;
                int x3 = (-dx + dy) * d + x;
                int y3 = (-dx - dy) * d + y;
                GraphicsPath path = new GraphicsPath();
                path.AddLine(x1, y1, x2, y2);
                path.AddLine(x2, y2, x3, y3);
                path.AddLine(x3, y3, x1, y1);
                g.FillPath(Brushes.Red, path);
                path.Dispose();
            }
        }
    }
}
