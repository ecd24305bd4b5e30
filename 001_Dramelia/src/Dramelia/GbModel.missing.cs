using System;
using System.Collections.Generic;
using System.IO;
using Dramelia.Lisp;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class GbModel
    {
        // The model record version readObject understands in full (animation table from 12).
        private const int ArchiveRecordVersion = 12;

        /// <summary>
        /// Writes the model record that readObject reads: version, tables (all of them, or those a
        /// block, material, parts or selection archive needs), system variables, scene graph,
        /// backdrop, tags, reports and current objects.
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            writer.write7BitEncodedInt(ArchiveRecordVersion);
            // The second number is the class's TypeVersion; readObject skips it.
            TypeVersionAttribute typeVersion = (TypeVersionAttribute)Attribute.GetCustomAttribute(typeof(GbModel), typeof(TypeVersionAttribute));
            writer.write7BitEncodedInt(typeVersion == null ? 0 : typeVersion.Version);

            writer.write7BitEncodedInt(m_objectTable.Count);
            for (int i = 0; i < m_objectTable.Count; i++)
            {
                writeTable(writer, i);
            }

            LispList variables = m_variable == null ? null : m_variable.toLispList();
            writer.write(variables != null);
            if (variables != null)
            {
                variables.writeObject(writer);
            }

            // The scene graph is rebuilt from the tables; no scene-graph section is written.
            writer.write(false);

            //backdrop
            writer.write(m_backdropImage != null);
            if (m_backdropImage != null)
            {
                using (MemoryStream stream = ImageProcessor.SaveMemoryStream(m_backdropImage, ImageProcessor.ImageType.PNG))
                {
                    writer.write7BitEncodedInt((int)stream.Length);
                    writer.write(stream.ToArray());
                }
            }
            writer.write(m_backdropFileName != null);
            if (m_backdropFileName != null)
            {
                writer.write(m_backdropFileName);
            }

            //Tag
            writer.write(m_tagSettings == null ? 0 : m_tagSettings.Count);
            if (m_tagSettings != null)
            {
                foreach (KeyValuePair<string, string> tag in m_tagSettings)
                {
                    writer.write(tag.Key);
                    writer.write(tag.Value);
                }
            }

            //reports
            writer.write(m_reports == null ? 0 : m_reports.Count);
            if (m_reports != null)
            {
                foreach (KeyValuePair<string, GbReport> report in m_reports)
                {
                    writer.write(report.Key);
                    writer.write(report.Value, true);
                }
            }

            //current objects
            bool hasLayer = m_currentLayer != null && m_currentLayer.m_objectID != null;
            writer.write(hasLayer);
            if (hasLayer)
            {
                writer.write7BitEncodedInt(m_currentLayer.m_objectID.m_number);
            }
            bool hasClass = m_currentClass != null && m_currentClass.m_objectID != null;
            writer.write(hasClass);
            if (hasClass)
            {
                writer.write7BitEncodedInt(m_currentClass.m_objectID.m_number);
            }
            writer.write(m_currentPen != null);
            if (m_currentPen != null)
            {
                writer.write(m_currentPen, false);
            }
            writer.write(m_currentBrush != null);
            if (m_currentBrush != null)
            {
                writer.write(m_currentBrush, false);
            }
        }

        /// <summary>
        /// Table index: 0 view, 1 bitmap, 2 light, 3 parts, 4 block, 5 layer, 6 class,
        /// 7 registered view, 8 master surface, 9 animation. A partial archive writes the tables
        /// its merge (mergeBlock, mergeMasterSurface, mergeParts, mergeClipbord) reads, and an
        /// empty list for the others.
        /// </summary>
        private void writeTable(ObjectWriter writer, int index)
        {
            GbComposite table = m_objectTable[index];
            switch (m_archiveType)
            {
                case ArchiveType.Block:
                    if (index == 4)
                        writeOneBlockList(writer, m_archiveBlock);
                    else if (index == 1 || index == 3 || index == 6 || index == 8)
                        writeUsedObject(writer, table, m_archiveBlock);
                    else
                        writeNullObjectList(writer);
                    return;
                case ArchiveType.MasterSurface:
                    if (index == 8)
                        writeOneMasterSurfaceList(writer, m_archiveMasterSurface);
                    else if (index == 1 || index == 6)
                        writeUsedObject(writer, table, m_archiveMasterSurface);
                    else
                        writeNullObjectList(writer);
                    return;
                case ArchiveType.Parts:
                    if (index == 5)
                        writeOneObjectList(writer, m_archiveParts);
                    else if (index == 1 || index == 4 || index == 6 || index == 8 || index == 9)
                        writeUsedObject(writer, table, m_archiveParts);
                    else
                        writeNullObjectList(writer);
                    return;
                case ArchiveType.Selection:
                    if (index == 5)
                        writeSelectionList(writer);
                    else if (index == 1 || index == 3 || index == 4 || index == 6 || index == 8 || index == 9)
                        writeUsedSelectedObject(writer, table);
                    else
                        writeNullObjectList(writer);
                    return;
                default:
                    writer.write(table, true);
                    return;
            }
        }

        /// <summary>
        /// Brings the ID table's counters in line with the IDs it holds: the registration count
        /// becomes the number of IDs, and the next automatic number follows the highest number in
        /// use (at least start). Numbers are kept, so references by number stay valid.
        /// </summary>
        protected void normalizeUidTable(int start)
        {
            using (new Lock(StObject.GlobalLocker))
            {
                long next = start;
                List<int> stale = null;
                foreach (KeyValuePair<int, GbObjectID> entry in m_uidTable)
                {
                    if (entry.Value == null)
                    {
                        (stale ?? (stale = new List<int>())).Add(entry.Key);
                        continue;
                    }
                    next = Math.Max(next, (long)entry.Key + 1);
                }
                if (stale != null)
                {
                    foreach (int key in stale)
                        m_uidTable.Remove(key);
                }
                m_uid = (uint)next;
                m_uidCount = m_uidTable.Count;
            }
        }

        /// <summary>
        /// Releases what the model holds: the tables and their objects, undo records, the scene
        /// graph, the drawing buffer and the backdrop image.
        /// </summary>
        private void c()
        {
            if (m_sceneGraph != null)
            {
                m_sceneGraph.StopLive();
            }
            if (m_undoRecorder != null)
            {
                m_undoRecorder.clear();
            }
            if (m_objectTable != null)
            {
                foreach (GbComposite table in m_objectTable)
                {
                    if (table != null)
                        ((IDisposable)table).Dispose();
                }
                m_objectTable.Clear();
            }
            m_currentLayer = null;
            m_currentGroup = null;
            m_currentClass = null;
            m_currentParts = null;
            m_currentView = null;
            m_archiveBlock = null;
            m_archiveMasterSurface = null;
            m_archiveParts = null;
            if (m_sceneGraph != null)
            {
                m_sceneGraph.Dispose();
                m_sceneGraph = null;
            }
            if (m_graphicsWork != null)
            {
                m_graphicsWork.Dispose();
                m_graphicsWork = null;
            }
            if (m_backdropImage != null)
            {
                m_backdropImage.Dispose();
                m_backdropImage = null;
            }
            if (m_uidTable != null)
            {
                m_uidTable.Clear();
            }
        }
    }
}
