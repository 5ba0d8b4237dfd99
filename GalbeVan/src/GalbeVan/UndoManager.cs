/*
 * Keeps an undo history of Item edits. Each UndoEvent pairs a non-null Item with its non-null
 * earlier value, and UndoManager stores them in a list used as a stack. UndoEvent() pops the
 * newest entry, writes the old value back through Item.SetValue and returns the item.
 * CanUndoExecute is false when the history is empty or while the caller has set UndoInProgress;
 * UndoEvent() itself checks neither condition.
 */
using System;
using System.Collections.Generic;
using CommUtils;

namespace GalbeVan
{
    /// <summary>
    /// Triggers when ParamSingle is editted.
    /// </summary>
    public class UndoEvent
    {
        private Item m_item;
        private object m_previousValue;

        /// <summary>
        /// Null arguments throw a plain Exception rather than ArgumentNullException.
        /// </summary>
        public UndoEvent(Item item, object previousValue)
        {
            if (item != null)
                m_item = item;
            else
                throw new Exception("Item can not be null.");

            if (previousValue != null)
                m_previousValue = previousValue;
            else
                throw new Exception("Previous value can not be null.");
        }

        public Item Item
        {
            get
            {
                return m_item;
            }
        }

        public object PreviousValue
        {
            get
            {
                return m_previousValue;
            }
        }
    }

    public class UndoManager
    {
        private List<UndoEvent> m_undoEvents;
        private bool m_undoInProgress;

        public UndoManager()
        {
            m_undoEvents = new List<UndoEvent>();
        }

        private bool CanUndo()
        {
            if (m_undoEvents.Count > 0)
            {
                if (m_undoInProgress)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        public void AddUndoEvent(UndoEvent undoEvent)
        {
            try
            {
                if (m_undoEvents != null)
                    m_undoEvents.Add(undoEvent);
                else
                    throw new Exception("List can not be null.");
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the inner message; the original exception type and stack
                // trace are not carried along.
                throw new Exception("Failed to add UndoEvent. " + ex.Message);
            }
        }

        public Item UndoEvent()
        {
            try
            {
                // On an empty history the index is -1 and the list throws, which is reported as
                // "Failed to undo event." The entry is removed before SetValue runs, so a failing
                // SetValue still consumes it.
                UndoEvent uEvent = m_undoEvents[m_undoEvents.Count - 1];
                m_undoEvents.RemoveAt(m_undoEvents.Count - 1);
                uEvent.Item.SetValue(uEvent.PreviousValue);
                return uEvent.Item;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to undo event. " + ex.Message);
            }
        }

        public void ClearBuffer()
        {
            try
            {
                if (m_undoEvents != null)
                    m_undoEvents.Clear();
                else
                    throw new Exception("List can not be null.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to clear buffer. " + ex.Message);
            }
        }

        public bool CanUndoExecute
        {
            get
            {
                return CanUndo();
            }
        }

        /// <summary>
        /// Write-only and never reset by this class; while it is true, CanUndoExecute reports
        /// false.
        /// </summary>
        public bool UndoInProgress
        {
            set
            {
                m_undoInProgress = value;
            }
        }
    }
}
