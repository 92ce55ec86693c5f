/*
 * Keeps a linear undo/redo list of opaque entries, where idx counts the entries currently applied.
 * Entries below idx can be undone and entries from idx up can be redone. Each change is reported
 * through the log callback passed to the constructor.
 */
using System;
using System.Collections;

namespace Agilent.InstrDiag.CommonApps
{
    public class History
    {
        private Logger log;
        private ArrayList buffer = new ArrayList();
        private int idx = 0;

        public History(Logger log)
        {
            this.log = log;
        }
        public void Clear()
        {
            buffer.Clear();
            idx = 0;
            log.Invoke("History.Clear: idx=" + idx);
        }
        public int Index
        {
            // Equals number of moves applied
            get
            {
                return idx;
            }
        }
        public bool CanUndo
        {
            get
            {
                return idx > 0;
            }
        }
        public bool CanRedo
        {
            get
            {
                return buffer.Count > idx;
            }
        }
        /// <summary>
        /// Recording after some undos first discards the redo tail. Example: buffer [a,b,c] with
        /// idx 1 becomes [a,d] with idx 2 after Do(d), so b and c can no longer be redone.
        /// </summary>
        public void Do(object history)
        {
            if (buffer.Count > idx)
            {
                log.Invoke("History.Do: removing from " + idx + " to " + buffer.Count);
                buffer.RemoveRange(idx, buffer.Count - idx);
            }
            buffer.Add(history);
            idx++;
            log.Invoke("History.Do: idx=" + idx + ": " + history.ToString());
        }
        /// <summary>
        /// Undo steps idx back and returns the entry at the new idx, so Undo followed by Redo
        /// returns the same object.
        /// </summary>
        public object Undo()
        {
            if (!CanUndo)
                throw new ApplicationException("There is nothing to undo.");
            object history = buffer[--idx];
            log.Invoke("History.Undo: idx=" + idx + ": " + history.ToString());
            return history;
        }
        public object Redo()
        {
            if (!CanRedo)
                throw new ApplicationException("There is nothing to redo.");
            object history = buffer[idx++];
            log.Invoke("History.Redo: idx=" + idx + ": " + history.ToString());
            return history;
        }
    }
}
