/*
 * Defines the kinds of board pieces and a piece with a mutable grid position that remembers its
 * starting cell, so Restart can put it back.
 */
namespace Agilent.InstrDiag.CommonApps
{
    public enum ItemType { Wall, Box, Goal, Sokoban }

    public class Item
    {

        public ItemType type;
        private int xOriginal, yOriginal;
        public int x, y;

        public Item(int x, int y, ItemType type)
        {
            xOriginal = x;
            yOriginal = y;
            this.type = type;
            Restart();
        }
        public void Restart()
        {
            x = xOriginal;
            y = yOriginal;
        }
        public void Move(int dx, int dy)
        {
            x += dx;
            y += dy;
        }
    }
}
