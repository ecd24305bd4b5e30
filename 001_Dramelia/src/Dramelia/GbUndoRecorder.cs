/*
 * Keeps one model's undo transactions as a list of record lists, appended in call order by record.
 * isUsed scans every kept record, so an object that any record names or copies is reported in use,
 * and clear drops them all.
 */
using System.Collections.Generic;

namespace Dramelia
{
    // 取り消し履歴: 取引 (記録の並び) を積む
    public class GbUndoRecorder
    {
        protected GbModel m_model;
        protected List<List<GbUndoCallbackRecord>> m_transactions = new List<List<GbUndoCallbackRecord>>();

        public GbUndoRecorder(GbModel model)
        {
            m_model = model;
        }

        public GbModel model { get { return m_model; } }

        public int count { get { return m_transactions.Count; } }

        public void record(List<GbUndoCallbackRecord> transaction)
        {
            // Null or empty transactions are dropped, so count includes only non-empty ones.
            if (transaction != null && transaction.Count > 0)
                m_transactions.Add(transaction);
        }

        // True while any kept record refers to the object, so it must not be purged.
        public bool isUsed(GbObjectID id)
        {
            // Scans every record of every transaction and stops at the first match.
            foreach (List<GbUndoCallbackRecord> t in m_transactions)
                foreach (GbUndoCallbackRecord r in t)
                    if (r.isUsed(id))
                        return true;
            return false;
        }

        public void clear()
        {
            m_transactions.Clear();
        }
    }
}
