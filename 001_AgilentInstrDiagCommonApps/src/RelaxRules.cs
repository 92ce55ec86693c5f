/*
 * Holds the level data and game state and applies moves. LoadLevels keeps the Level elements of an
 * XML stream, LoadLevel parses one of them into walls, boxes, goals and the player, and Restart
 * resets the pieces and the history. TryMove moves the player or pushes a box one cell and records
 * the step in History and in a letter string. emptyGoals drives Solved, and UndoMove and RedoMove
 * reuse the same movement helpers so that it stays correct.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;

namespace Agilent.InstrDiag.CommonApps
{
    /// <summary>
    /// This is the 'brain' of the game. It contains all the logic and rules
    /// of the game; that will mostly be about moving things around on the
    /// board. It also contains the information about the levels that are
    /// available.
    /// </summary>
    public class RelaxRules 
    {
        private Logger log;
        private XmlNodeList Levels;
        private int levelNumber;
        private string levelName;
        private int levelWidth;
        private int levelHeight;
        private int maxMoves;
        /// <summary>
        /// Counts boxes that are not on a goal cell. Restart sets it, moveBox updates it, and
        /// Solved is true when it reaches 0.
        /// </summary>
        private int emptyGoals;
        private History history = null;
        /// <summary>
        /// Holds one letter per applied move (L, U, D or R); undo truncates it to MoveCount.
        /// </summary>
        private StringBuilder solution = null;

        #region properties

        public int LevelWidth { get { return levelWidth; } }
        public int LevelHeight { get { return levelHeight; } }
        public int MaxMoves { get { return maxMoves; } }
        public ArrayList Walls { get { return walls; } }
        public ArrayList Boxes { get { return boxes; } }
        public ArrayList Goals { get { return goals; } }
        public Item Me { get { return me; } }
        public bool Solved { get { return emptyGoals == 0; } }
        public int LastDx { get { return lastDx; } }
        public int LastDy { get { return lastDy; } }
        public string Solution { get { return solution.ToString(); } }

        #endregion


        private ArrayList walls = new ArrayList();
        private ArrayList boxes = new ArrayList();
        private ArrayList goals = new ArrayList();
        private Item me = new Item(0, 0, ItemType.Sokoban);
        /// <summary>
        /// Direction of the last attempted move, used by the board to orient the player; it starts
        /// facing right.
        /// </summary>
        private int lastDx = 1, lastDy = 0;

        public RelaxRules(Logger log)
        {
            this.log = log;
            history = new History(log);
            solution = new StringBuilder();
        }

        public void LoadLevels(Stream file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Collects Level elements from anywhere in the document, in document order; LoadLevel
            // indexes into this list.
            Levels = doc.SelectNodes("//Level");
            log.Invoke("Found " + Levels.Count + " levels");
        }

        public void LoadLevel(int level)
        {
            // level is 1-based, so level 1 reads Levels[0]; LoadLevels must have run first.
            XmlNode leveldata = Levels[level - 1];
            XmlAttributeCollection attributes = leveldata.Attributes;
            levelNumber = level;
            levelName = attributes["Id"].Value;
            levelWidth = int.Parse(attributes["Width"].Value);
            levelHeight = int.Parse(attributes["Height"].Value);
            maxMoves = int.MaxValue;
            // MaxMoves is optional. A missing or unparsable attribute throws inside the try and
            // leaves int.MaxValue, so any move count passes the check in moveBox.
            try
            {
                maxMoves = int.Parse(attributes["MaxMoves"].Value);
            }
            catch
            {
            }

            log.Invoke("levelNumber=" + levelNumber);
            log.Invoke("levelName=" + levelName);
            log.Invoke("levelDimensions=" + levelWidth + "*" + levelHeight);
            log.Invoke("maxMoves=" + maxMoves);

            // Rows are the L child elements, one for each y from 0 to levelHeight-1; a row shorter
            // than Width is read as if padded with spaces.
            XmlNodeList lines = leveldata.SelectNodes("L");
            goals.Clear();
            boxes.Clear();
            walls.Clear();
            // Only a player cell in this level sets me again, and Restart dereferences it, so each
            // level needs an @ or + cell.
            me = null;
            String line;

            for (int y = 0; y < levelHeight; y++)
            {
                line = lines[y].InnerText;
                for (int x = 0; x < levelWidth; x++)
                {
                    // use space if line is too short
                    char chr = ' ';
                    if (x < line.Length)
                        chr = line[x];
                    // Cell codes: # is a wall, $ a box, . a goal, @ the player, * a box on a goal
                    // and + the player on a goal. Space, = and any other character leave the cell
                    // empty. If several player cells appear, the last one read wins.
                    switch (chr)
                    {
                        case ' ':
                            break;
                        case '#':
                            walls.Add(new Item(x, y, ItemType.Wall));
                            break;
                        case '$':
                            boxes.Add(new Item(x, y, ItemType.Box));
                            break;
                        case '.':
                            goals.Add(new Item(x, y, ItemType.Goal));
                            break;
                        case '@':
                            me = new Item(x, y, ItemType.Sokoban);
                            break;
                        case '*':
                            boxes.Add(new Item(x, y, ItemType.Box));
                            goals.Add(new Item(x, y, ItemType.Goal));
                            break;
                        case '+':
                            me = new Item(x, y, ItemType.Sokoban);
                            goals.Add(new Item(x, y, ItemType.Goal));
                            break;
                        case '=':
                            // Allow X characters at beginning or end of line
                            break;
                    }
                }
            }
            Restart();
        }

        public void Restart()
        {
            // Boxes return to their start cells before counting. For example, three boxes with one
            // starting on a goal give emptyGoals 2.
            emptyGoals = 0;
            foreach (Item box in boxes)
            {
                box.Restart();
                if (!IsOnGoal(box.x, box.y))
                    emptyGoals++;
            }
            me.Restart();
            history.Clear();
            solution.Length = 0;
            log.Invoke("boxes=" + boxes.Count + ", goals=" + goals.Count + ", emptyGoals=" + emptyGoals);
        }

        public bool IsOnGoal(int x, int y)
        {
            foreach (Item item in goals)
                if (item.x == x && item.y == y)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the wall or box occupying a cell, checking walls first. Goals are never
        /// returned, so they do not block, and an empty cell gives null.
        /// </summary>
        private Item GetItem(int x, int y)
        {
            foreach (Item item in walls)
                if (item.x == x && item.y == y)
                    return item;
            foreach (Item item in boxes)
                if (item.x == x && item.y == y)
                    return item;
            return null;
        }

        public Move TryMove(int dx, int dy, bool undoable)
        {
            Move move = null;
            if (emptyGoals == 0)
            {
                log.Invoke("Can not move; puzzle was solved");
            }
            else
            {
                // The direction is stored before the checks, so even a blocked step turns the
                // drawn player.
                lastDx = dx;
                lastDy = dy;
                int x = me.x;
                int y = me.y;
                int newX = x + dx;
                int newY = y + dy;
                Item itemToMove = GetItem(newX, newY);
                if (itemToMove == null)
                {
                    moveSokoban(dx, dy);
                    move = new Move(dx, dy, null);
                }
                else if (itemToMove.type == ItemType.Box)
                {
                    // A box moves only if the cell beyond it holds neither a wall nor another box;
                    // otherwise move stays null and nothing changes.
                    Item item2 = GetItem(newX + dx, newY + dy);
                    if (item2 == null)
                    {
                        moveSokoban(dx, dy);
                        moveBox(itemToMove, dx, dy);
                        move = new Move(dx, dy, itemToMove);
                    }
                }
            }
            // An accepted move appends "LU.DR"[2*dx+dy+2]: left (-1,0) gives index 0, L; up gives
            // 1, U; down gives 3, D; right gives 4, R. History gets the move only when undoable is
            // true, because RedoMove replays through here after History.Redo has already advanced.
            if (move != null)
            {
                if (undoable)
                    history.Do(move);
                // record the move in the solution string
                solution.Append("LU.DR"[dx + dx + dy + 2]);
                log.Invoke(solution.ToString());
            }
            return move;
        }

        private void moveSokoban(int dx, int dy)
        {
            me.Move(dx, dy);
        }

        /// <summary>
        /// Keeps emptyGoals in step: leaving a goal adds one and arriving on a goal subtracts one,
        /// so pushing a box from one goal to another leaves the count unchanged.
        /// </summary>
        private void moveBox(Item item, int dx, int dy)
        {
            if (IsOnGoal(item.x, item.y))
                emptyGoals++;
            item.Move(dx, dy);
            if (IsOnGoal(item.x, item.y))
                emptyGoals--;
            if (emptyGoals == 0)
            {
                // When called from TryMove, MoveCount does not yet include this push, because
                // history.Do runs after moveBox.
                if (MoveCount < maxMoves)
                    log.Invoke("Solved!");
                else
                    log.Invoke("You did it, but in too many moves");
            }
        }
        public bool CanUndo
        {
            get
            {
                return history.CanUndo;
            }
        }
        public bool CanRedo
        {
            get
            {
                return history.CanRedo;
            }
        }
        public int MoveCount
        {
            // Equals number of moves applied
            get
            {
                return history.Index;
            }
        }
        public Move UndoMove()
        {
            // History.Undo throws when there is nothing to undo. The stored direction becomes the
            // facing again, the pushed box moves back first through moveBox so emptyGoals is
            // corrected, and then the player steps back.
            Move history = (Move)this.history.Undo();
            Item box = history.boxPushed;
            lastDx = history.dx;
            lastDy = history.dy;                   // restore direction of movement
            if (box != null)
                moveBox(box, -lastDx, -lastDy);
            moveSokoban(-lastDx, -lastDy);
            // Drops letters beyond the remaining move count, so 5 letters and one undo leave 4.
            solution.Length = MoveCount;
            return history;
        }
        public Move RedoMove()
        {
            // Redo advances History first, then TryMove replays the step with undoable false so it
            // is not recorded twice; TryMove appends the solution letter again.
            Move history = (Move)this.history.Redo();
            TryMove(history.dx, history.dy, false);
            return history;
        }
    }
}
