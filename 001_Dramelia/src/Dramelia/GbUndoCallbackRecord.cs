namespace Dramelia
{
    // 取り消し履歴の一件 (対象オブジェクトと操作の種類)
    public class GbUndoCallbackRecord
    {
        protected GbObjectID m_objectID;
        protected int m_operation;
        // 操作前の状態 (複製) など、記録に付随するデータ
        protected object m_data;

        public GbUndoCallbackRecord(GbObjectID objectID, int operation, object data)
        {
            m_objectID = objectID;
            m_operation = operation;
            m_data = data;
        }

        public GbObjectID objectID { get { return m_objectID; } }
        public int operation { get { return m_operation; } }
        public object data { get { return m_data; } }

        // True when the record names the object or keeps a copy that refers to it.
        public bool isUsed(GbObjectID id)
        {
            if (id == null)
                return false;
            if (ReferenceEquals(m_objectID, id))
                return true;
            GbObject o = m_data as GbObject;
            return o != null && (ReferenceEquals(o.m_objectID, id) || o.isUsed(id));
        }
    }
}
