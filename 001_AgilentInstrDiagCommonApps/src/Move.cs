/*
 * Records one step as a cell direction plus the box it pushed (null if none), which undo uses to
 * reverse it.
 */
namespace Agilent.InstrDiag.CommonApps
{
    public class Move
    {
        public int dx, dy;
        public Item boxPushed;
        public Move(int dx, int dy, Item boxPushed)
        {
            this.dx = dx;
            this.dy = dy;
            this.boxPushed = boxPushed;
        }
        public override string ToString()
        {
            return "(" + dx + "," + dy + ")" + (boxPushed == null ? "" : " push");
        }
    }
}
