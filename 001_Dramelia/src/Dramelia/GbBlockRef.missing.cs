namespace Dramelia
{
    public partial class GbBlockRef
    {
        // Rebuilds the held copy from the block definition when the rebuild flag is set: the copy
        // is moved from the definition's placement to this reference's placement.
        public void updateBlock()
        {
            if (!m_rebuild)
                return;
            m_rebuild = false;
            GbBlock definition = m_blockID == null ? null : m_blockID.Target as GbBlock;
            if (definition == null || m_position == null)
                return;
            removeAll();
            GbBlock copy = (GbBlock)definition.Clone();
            Ge3dMatrix delta = definition.position.transposedCopy();
            delta.product(m_position);
            copy.transformBy(delta);
            add(copy);
            deleteRenderingCache();
        }
    }
}
