/*
 * Holds a whole drawing model: ten object tables addressed by fixed index (views, bitmaps, lights,
 * parts, blocks, layers, classes, registered views, master surfaces, animations), plus the
 * selection, undo recorder, scene graph, system variables and the current layer, group, class, pen
 * and brush. Object IDs are registered in a numeric uid table that newObjectID, addObjectID and
 * readObject keep up to date under StObject.GlobalLocker. Copying (postCopy) and merging from
 * another model follow one pattern: walk the source objects collecting their IDs, copy them, walk
 * the copies collecting the new IDs, pair the two lists by position and rewrite references through
 * the resulting old-to-new map. Rendering and frame buffer calls go out to every view in the view
 * table and draw the current group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dramelia.StPL;
using Dramelia.Lisp;
using System.IO;
using System.Drawing;
using System.Xml;

namespace Dramelia
{
    [TypeVersion(1)]
    public partial class GbModel : StModel
    {
        /// <summary>
        /// Next number handed out when an ID is registered; each registration sets it to one past
        /// the largest number used, so it only grows until initialize or postCopy resets it.
        /// </summary>
        protected uint m_uid;  // count of generate id
	    /// <summary>
	    /// Counts registrations made by addObjectID and _newObjectID; removeObjectID does not lower
	    /// it, so it can exceed countObjectID(), and compressUidTable compares it with a fixed
	    /// limit.
	    /// </summary>
	    protected int  m_uidCount;  // count of hash table

	    /// <summary>
	    /// Maps each registered number to its GbObjectID; getObjectID looks numbers up here and
	    /// readObject re-registers lights whose entry is missing or different.
	    /// </summary>
	    protected Dictionary<int, GbObjectID> m_uidTable;
	    /// <summary>
	    /// Nesting counter: readObject raises it while loading and lowers it afterwards, and
	    /// compressUidTable acts only while it is zero.
	    /// </summary>
	    protected int m_disableUidCount;
	    /// <summary>
	    /// When true, addObjectID keeps a non-negative number the ID already carries instead of
	    /// assigning m_uid.
	    /// </summary>
	    protected bool m_keepUid;
	
	    /// <summary>
	    /// The ten tables in fixed order: 0 views, 1 bitmaps, 2 lights, 3 parts, 4 blocks, 5
	    /// layers, 6 classes, 7 registered views, 8 master surfaces, 9 animations. The named list
	    /// properties and the merge, dispose and read code all rely on these positions.
	    /// </summary>
	    protected List<GbComposite> m_objectTable;

	    protected GbSelection  m_selection;
	    protected GbUndoRecorder m_undoRecorder;
	    /// <summary>
	    /// Passed to every draw and render call on the current group; the graphicsWork setter
	    /// disposes the old one when it is replaced.
	    /// </summary>
	    protected GbGraphicsWork m_graphicsWork;
        protected GbObjectGripper m_gripper;

	    protected GbView m_currentView;
	    protected GbSystemVariable m_variable;
	    protected SGSceneGraph  m_sceneGraph;

	    protected ArchiveType m_archiveType;
	    protected GbParts m_archiveParts;
	    protected GbMasterSurface m_archiveMasterSurface;
	    protected GbBlock m_archiveBlock;

	    /// <summary>
	    /// Current objects: addEntity puts new objects into m_currentGroup or, without one, into
	    /// m_currentLayer; displayOn, renderOn, renderEdge and boundingBox all work on
	    /// m_currentGroup.
	    /// </summary>
	    protected GbComposite m_currentLayer;
	    protected GbComposite m_currentGroup;
	    protected GbClass  m_currentClass;
	    protected GbParts  m_currentParts;
	    protected GraphicsPen m_currentPen;
	    protected GbBrush m_currentBrush; 

        protected Bitmap m_backdropImage;
        protected String m_backdropFileName;

	    /// <summary>
	    /// Tag key/value pairs; registedObjectTag reports an object's attribute value for each key
	    /// listed here, and mergeSystemValue adds keys from another model that are not yet present.
	    /// </summary>
	    protected List<KeyValuePair<String, String>> m_tagSettings;

	    /// <summary>
	    /// Named reports; postCopy clones each one so a copy does not share them with its source.
	    /// </summary>
	    protected Dictionary<String, GbReport> m_reports;

        /// <summary>
        /// Model format version taken from the stream header; readObject uses it to decide which
        /// optional sections follow the tables.
        /// </summary>
        protected int m_readingVersion;
        protected double m_readingSpeedVersion;

        /// <summary>
        /// Casts the result of Clone() to GbModel; postCopy below rebuilds the per-copy state of a
        /// cloned model.
        /// </summary>
        public GbModel Duplicate()
        {
            return (GbModel)Clone();
        }

        /// <summary>
        /// MemberwiseClone copies only field values, so the result shares the object tables,
        /// selection, undo recorder, scene graph and uid table with this model, and postCopy is not
        /// run.
        /// </summary>
        public GbModel clone()
        {
            return (GbModel)MemberwiseClone();
        }

        private const double FromCentiMetersEpsilon = 1.0 / 4096.0;

        /// <summary>
        /// These two names are passed as the first argument to Module1.a in lightingOn.
        /// </summary>
        private const uint GlLightModelLocalViewer = 0x0B51;
        private const uint GlLightModelTwoSide = 0x0B52;

        /// <summary>
        /// Shared by every model: filled once by the static constructor and returned as-is by
        /// SpeedTypeHash, so a change made through that property is seen by all models.
        /// </summary>
        static HashSet<ObjectType> m_speedTypeHash = null;

        /// <summary>
        /// Runs once before the type is first used and puts 35 object types into the shared set.
        /// </summary>
        static GbModel()
        {
            m_speedTypeHash = new HashSet<ObjectType>();
            m_speedTypeHash.Add(ObjectType.Line3D);
            m_speedTypeHash.Add(ObjectType.Polyline3D);
            m_speedTypeHash.Add(ObjectType.Circle3D);
            m_speedTypeHash.Add(ObjectType.Ellipse3D);
            m_speedTypeHash.Add(ObjectType.NurbsCurve3D);
            m_speedTypeHash.Add(ObjectType.BezierCurve3D);
            m_speedTypeHash.Add(ObjectType.Extrude);
            m_speedTypeHash.Add(ObjectType.Revolve);
            m_speedTypeHash.Add(ObjectType.Skinning);
            m_speedTypeHash.Add(ObjectType.Plane);
            m_speedTypeHash.Add(ObjectType.NurbsSurface);
            m_speedTypeHash.Add(ObjectType.TrimmedSurface);
            m_speedTypeHash.Add(ObjectType.IndexedFaceSet);
            m_speedTypeHash.Add(ObjectType.Mesh);
            m_speedTypeHash.Add(ObjectType.OccSolid);
            m_speedTypeHash.Add(ObjectType.LinkedComposite);
            m_speedTypeHash.Add(ObjectType.LinkedLayer);
            m_speedTypeHash.Add(ObjectType.Group);
            m_speedTypeHash.Add(ObjectType.SlideJoint);
            m_speedTypeHash.Add(ObjectType.RotateJoint);
            m_speedTypeHash.Add(ObjectType.ScaleJoint);
            m_speedTypeHash.Add(ObjectType.UniScaleJoint);
            m_speedTypeHash.Add(ObjectType.BillboardJoint);
            m_speedTypeHash.Add(ObjectType.PathReplicator);
            m_speedTypeHash.Add(ObjectType.SwitchEffector);
            m_speedTypeHash.Add(ObjectType.LightEffector);
            m_speedTypeHash.Add(ObjectType.Animate);
            m_speedTypeHash.Add(ObjectType.Block);
            m_speedTypeHash.Add(ObjectType.BlockRef);
            m_speedTypeHash.Add(ObjectType.PointLight);
            m_speedTypeHash.Add(ObjectType.SpotLight);
            m_speedTypeHash.Add(ObjectType.Illuminant);
            m_speedTypeHash.Add(ObjectType.Class);
            m_speedTypeHash.Add(ObjectType.Bitmap);
            m_speedTypeHash.Add(ObjectType.MasterMaterial);
        }

        /// <summary>
        /// Builds the empty tables through initialize; if that throws, base disposal runs before
        /// the exception is rethrown. Only base.Dispose is called there, not this class's Dispose
        /// override, so c is not run on that path.
        /// </summary>
        public GbModel()
        {
            try
            {
                this.initialize();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Removes from objects every child that no composite in tables uses and that the undo
        /// recorder does not hold. tables is read in order up to its end or its first null entry.
        /// Always kept: ambient, head and sky lights, a parallel light named "sun", and the current
        /// parts.
        /// </summary>
        protected virtual void DisposeUnusedObject(GbComposite objects, GbComposite[] tables)
        {
            GbObject o;
            int i = 0;
            // The loop body runs once before its count check, so this guard is what keeps an empty
            // list from being indexed.
            if (0 < objects.childCount)
            {
                do
                {
                    o = objects[i];
                    // && binds tighter than ||, so a non-light always goes on to the checks, while
                    // a light goes on only if it is not ambient, head or sky and not a parallel
                    // light named "sun".
                    if (!o.isLight() || !(((GbLight)o).isAmbientLight()) && !(((GbLight)o).isHeadLight()) && !(((GbLight)o).isSkyLight()) && !(((GbLight)o).isParallelLight() && o.m_name != null && o.m_name.Equals("sun")))
                    {
                        // The current parts stays even when nothing uses it.
                        if (!o.isParts() || o != m_currentParts)
                        {
                            bool used = false;
                            int j = 0;
                            GbComposite st;
                            GbObjectID id;
                            // Stops at the first table that uses o, at the end of the array, or at
                            // a null slot; if no table is tried, used stays false.
                            do
                            {
                                if (j >= tables.Length)
                                {
                                    break;
                                }
                                st = tables[j];
                                if (st == null)//j番目の参照テーブルがnull
                                {
                                    break;
                                }

                                GbComposite tt = st;
                                j = j + 1;
                                used = IsUsedObject(o, tt);
                            } while (!used);

                            if (!used)
                            {
                                id = o.m_objectID;
                                // An object still referred to by undo history is kept even when no
                                // table uses it.
                                used = m_undoRecorder.isUsed(id);
                                if (!used)
                                {
                                    o.remove();
                                    // remove() takes o out of the list and shifts the next child
                                    // into slot i; stepping i back lets the i + 1 below revisit
                                    // that slot. Example: children A, B, C with B removed at i = 1
                                    // give i = 0, then 1, where C now sits.
                                    i = i - 1;
                                }
                            }
                        }
                    }
                    i = i + 1;
                } while (i < objects.childCount);
            }
        }

        /// <summary>
        /// Prunes resource tables in a fixed order: parts no layer uses, then bitmaps not used by
        /// master surfaces, blocks, parts or layers, then lights not used by blocks, parts or
        /// layers. Parts go first, so a bitmap or light used only by a removed parts object is no
        /// longer found in the parts table and goes in the same pass.
        /// </summary>
        public virtual void DisposeUnusedObject()
        {
        	//保持すべきオブジェクト
            GbComposite[] usedTables = new GbComposite[1];
            // The indexes follow initialize: 5 layers, 3 parts, 8 master surfaces, 4 blocks, 1
            // bitmaps, 2 lights.
            GbComposite layers = m_objectTable[5];//layer;
            usedTables[0] = layers;

            GbComposite parts = m_objectTable[3];//PartsList;
            DisposeUnusedObject(parts, usedTables);

            //他のオブジェクトから参照がされているオブジェクトの確認
            GbComposite[] referenceTables = new GbComposite[4];
            GbComposite masterSurfaces = m_objectTable[8];//MasterSurface;
            referenceTables[0] = masterSurfaces;

            GbComposite blocks = m_objectTable[4];//BlockList;
            referenceTables[1] = blocks;

            GbComposite referencedParts = m_objectTable[3];//PartsList;
            referenceTables[2] = referencedParts;

            GbComposite referencedLayers = m_objectTable[5];//layerList;
            referenceTables[3] = referencedLayers;

            GbComposite bitmaps = m_objectTable[1];//BitmapList;
            DisposeUnusedObject(bitmaps, referenceTables);

            //他のオブジェクトから参照がされているオブジェクトの確認
            GbComposite[] masterSurfaceTables = new GbComposite[3];
            GbComposite lightBlocks = m_objectTable[4];//BlockList;
            masterSurfaceTables[0] = lightBlocks;

            GbComposite lightParts = m_objectTable[3];//PartsList;
            masterSurfaceTables[1] = lightParts;

            GbComposite lightLayers = m_objectTable[5];//layerList;
            masterSurfaceTables[2] = lightLayers;

            GbComposite lights = m_objectTable[2];//lightList
            DisposeUnusedObject(lights, masterSurfaceTables);
        }

        /// <summary>
        /// Resets the model to empty: uid counters to zero, ten new linked tables whose model is
        /// this, a fresh selection, undo recorder, work buffer, system variables, scene graph, tag
        /// list and report map, and no current objects. The insertion order below fixes the table
        /// indexes every other member uses.
        /// </summary>
        public virtual void initialize()
        {
            m_uid = 0;
			m_uidCount = 0;
            m_uidTable = new Dictionary<int, GbObjectID>(100);
            m_disableUidCount = 0;
            m_keepUid = false;

            //objects
            m_objectTable = new List<GbComposite>(10);
            m_objectTable.Add(new GbLinkedComposite("viewList"));
            m_objectTable[0].model = this;
            m_objectTable.Add(new GbLinkedComposite("bitmapList"));
            m_objectTable[1].model = this;
            m_objectTable.Add(new GbLinkedComposite("lightList"));
            m_objectTable[2].model = this;
            m_objectTable.Add(new GbLinkedComposite("partsList"));
            m_objectTable[3].model = this;
            m_objectTable.Add(new GbLinkedComposite("blockList"));
            m_objectTable[4].model = this;
            m_objectTable.Add(new GbLinkedComposite("layerList"));
            m_objectTable[5].model = this;
            m_objectTable.Add(new GbLinkedComposite("classList"));
            m_objectTable[6].model = this;
            m_objectTable.Add(new GbLinkedComposite("registViewList"));
            m_objectTable[7].model = this;
            m_objectTable.Add(new GbLinkedComposite("masterSurfaceList"));
            m_objectTable[8].model = this;
            m_objectTable.Add(new GbLinkedComposite("animateList"));
            m_objectTable[9].model = this;

            //system valiables
            m_selection = new GbSelection(this);
            m_undoRecorder = new GbUndoRecorder(this);
            // The work buffer starts with 200000 here; postCopy gives a copy one of 100.
            m_graphicsWork = new GbGraphicsWork(200000);
            m_variable = new GbSystemVariable(this);

            //current objects
            m_currentLayer = null;
            m_currentGroup = null;
            m_currentClass = null;
            m_currentPen = null;
            m_currentBrush = null;
            m_currentView = null;
            m_currentParts = null;

            m_sceneGraph = new SGSceneGraph(this);
            m_gripper = null;
            m_tagSettings = new List<KeyValuePair<String, String>>();
            m_reports = new Dictionary<String, GbReport>();
        }

        //For Clone() ctor
        public override StObject postCopy()
        {
            // Runs on a cloned model to give it its own state, holding StObject.GlobalLocker, the
            // same lock the ID methods take, for the whole rebuild.
            base.postCopy();

            using (Lock l = new Lock(StObject.GlobalLocker))
            {
                // The uid table restarts empty; m_keepUid keeps the value copied from the source.
                m_uid = 0;
			    m_uidCount = 0;
			    m_uidTable = new Dictionary<int, GbObjectID>(100);
			    m_disableUidCount = 0;

			    //copy objects
			    List<GbComposite> newTable = new List<GbComposite>(m_objectTable.Count);
			    ObjectIdCollector map1 = new ObjectIdCollector();
			    ObjectIdCollector map2 = new ObjectIdCollector();
                // IsDoAllMember is a static switch, on for both walks of every table and cleared
                // after the loop.
                GbSwitchEffector.IsDoAllMember = true;
                foreach (GbComposite ot in m_objectTable)
                {
                    // map1 collects the IDs in the source table and map2 those in its clone; the
                    // code relies on both walks visiting objects in the same order, so entry k of
                    // map1 and entry k of map2 belong to one object before and after cloning.
                    ot.do_(map1);
                    GbComposite nt = (GbComposite)ot.Clone();
                    nt.model = this;
                    newTable.Add(nt);
                    nt.do_(map2);
                }
                GbSwitchEffector.IsDoAllMember = false;

                //copy selection
                int size = m_selection.count();
			    // Selected objects carry over by position: each old ID's index in map1 picks the
			    // object at the same index in map2. Example: a selected object whose ID is
			    // map1.ids[7] becomes map2.ids[7].Target.
			    if (size > 0)
			    {
                    List<int> selections = new List<int>(size);
				    foreach (GbObject o in m_selection) 
				    {
					    GbObjectID oldID = o.m_objectID;
					    int j = map1.ids.IndexOf(oldID);
					    selections.Add(j);
				    }
				    m_selection = new GbSelection(this);
				    int i = 0;
				    if (0 < size)
				    {
					    do
					    {
						    GbObject newObject = map2.ids[selections[i]].Target;
						    m_selection.add(newObject);
						    i = i + 1;
					    } while (i < size);
				    }
			    }
			    else
			    {
				    m_selection = new GbSelection(this);
			    }

			    //input new table
			    m_objectTable = newTable;
			    int len = map1.ids.Count;
                // Old-to-new ID map built from the paired collector lists, used to point
                // references inside the copies at the copied objects.
                var pairMap = new Dictionary<GbObjectID, GbObjectID>(len);
			    int j2 = 0;
			    if (0 < len)
			    {
				    do
				    {
                        GbObjectID oldID = map1.ids[j2];
                        GbObjectID newID = map2.ids[j2];
                        pairMap[oldID] = newID;
				        j2 = j2 + 1;
				    } while (j2 < len);
			    }

                //replace references from old IDs to new IDs
                m_objectTable[2].changeReferenceID(pairMap);
                m_objectTable[3].changeReferenceID(pairMap);
                m_objectTable[8].changeReferenceID(pairMap);
                m_objectTable[4].changeReferenceID(pairMap);
                m_objectTable[5].changeReferenceID(pairMap);
                // Undo history and the work buffer are not shared with the source; the copy gets
                // an empty recorder and a buffer of 100.
                m_undoRecorder = new GbUndoRecorder(this);
                m_graphicsWork = new GbGraphicsWork(100);

                //system variables
                GbSystemVariable newVariable = (GbSystemVariable)m_variable.Clone();
                m_variable = newVariable;
                newVariable.model = this;

                // Tags, reports and the backdrop belong to the copy, not shared with the source.
                if (m_tagSettings != null) m_tagSettings = new List<KeyValuePair<String, String>>(m_tagSettings);
                if (m_reports != null)
                {
                    var reports = new Dictionary<String, GbReport>(m_reports.Count);
                    foreach (KeyValuePair<String, GbReport> kv in m_reports)
                        reports[kv.Key] = kv.Value == null ? null : (GbReport)kv.Value.Clone();
                    m_reports = reports;
                }
                if (m_backdropImage != null) m_backdropImage = (Bitmap)m_backdropImage.Clone();

                // The current objects referred to objects of the source, so they are left null in
                // the copy along with the gripper, and a new scene graph is made.
                m_currentLayer = null;
                m_currentGroup = null;
                m_currentClass = null;
                m_currentPen = null;
                m_currentBrush = null;
                m_currentView = null;
                m_currentParts = null;
                m_sceneGraph = new SGSceneGraph(this);
                m_gripper = null;
            }
            return this;
        }

        /// <summary>
        /// Returns the registered ID for id when there is one, otherwise creates and registers one
        /// through _newObjectID, so two calls with the same number give the same object.
        /// </summary>
        public GbObjectID newObjectID(int id)
        {
            if (m_uidTable.ContainsKey(id))
            {
                return getObjectID(id);
            }

            return _newObjectID( id);
        }

        /// <summary>
        /// Looks the number up under the global lock; an unregistered number gives null rather than
        /// an exception.
        /// </summary>
        public GbObjectID getObjectID(int id)
        {
            using (Lock l = new Lock(StObject.GlobalLocker))
            {
                GbObjectID id2 = null;
                if (!m_uidTable.TryGetValue(id, out id2))
                {
                    return null;
                }

                return id2;
            }
        }

        // add newID to Autolist
        public void addObjectID(GbObjectID newID)
        {
            // Registers an existing GbObjectID and writes the chosen number back into it. The
            // number is m_uid unless m_keepUid is set and the ID already carries a non-negative
            // number; if that number is already in the table, the same ID stays in place and the
            // counters are unchanged.
            using (Lock l = new Lock(StObject.GlobalLocker))
            {
                int number = (int)m_uid;
                if (m_keepUid)
                {
                    int newNumber = newID.m_number;

                    byte caVal;
                    if (newNumber < 0)
                        caVal = 0;
                    else
                        caVal = 1;
                    Debug.Assert(caVal != 0);

                    if (newNumber >= 0)
                    {
                        if (m_uidTable.ContainsKey(newNumber))
                        {
                            Debug.Assert(m_uidTable[newNumber] == newID);
                            m_uidTable[newNumber] = newID;
                            return;
                        }
                        else
                        {
                            number = newNumber;
                        }
                    }
                }

                // Dictionary.Add throws ArgumentException when number is already a key. Example:
                // with m_uid 10 and a kept number 25 the ID is stored at 25 and m_uid becomes 26;
                // without keeping it is stored at 10 and m_uid becomes 11.
                m_uidTable.Add(number, newID);
                newID.m_number = number;
                m_uid = Math.Max(m_uid, (uint)number) + 1; // past a kept number, as _newObjectID does
                m_uidCount = m_uidCount + 1;
            }
        }

        /// <summary>
        /// Removes only the table entry; m_uidCount is not lowered and m_uid does not move back.
        /// </summary>
        public void removeObjectID(int id)
        { 
            using (Lock l = new Lock(StObject.GlobalLocker))
            {
                m_uidTable.Remove(id);
            }
        }

        /// <summary>
        /// Number of IDs now registered, which can be below uidCount after removals.
        /// </summary>
        public int countObjectID()
        {
            return m_uidTable.Count;
        }

        /// <summary>
        /// Exposes the unsigned counter as int; a value above int.MaxValue comes out negative.
        /// </summary>
        public int uid
        {
            get { return (int)m_uid; }
        }

        public int uidCount
        {
            get { return m_uidCount; }
        }

        public int disableUidCount
        {
            get { return m_disableUidCount; }
            set { m_disableUidCount = value; }
        }

        public bool keepUid
        {
            get { return m_keepUid; }
            set { m_keepUid = value; }
        }

        /// <summary>
        /// Setting it replaces all ten tables at once; the named properties below read and write
        /// single slots of whatever list is current.
        /// </summary>
        public List<GbComposite> objectTable
        {
            get { return m_objectTable; }
            set { m_objectTable = value; }
        }

        /// <summary>
        /// Each named list property is a fixed slot of m_objectTable; its setter stores the new
        /// table without setting that table's model.
        /// </summary>
        public GbComposite viewList
        {
            get { return m_objectTable[0]; }
            set { m_objectTable[0] = value; }
        }

        public GbComposite layerList
        {
            get { return m_objectTable[5]; }
            set { m_objectTable[5] = value; }
        }

        public GbComposite bitmapList
        {
            get { return m_objectTable[1]; }
            set { m_objectTable[1] = value; }
        }

        public GbComposite lightList
        {
            get { return m_objectTable[2]; }
            set { m_objectTable[2] = value; }
        }

        public GbComposite partsList
        {
            get { return m_objectTable[3]; }
            set { m_objectTable[3] = value; }
        }

        public GbComposite blockList
        {
            get { return m_objectTable[4]; }
            set { m_objectTable[4] = value; }
        }

        public GbComposite classList
        {
            get { return m_objectTable[6]; }
            set { m_objectTable[6] = value; }
        }

        public GbComposite registViewList
        {
            get { return m_objectTable[7]; }
            set { m_objectTable[7] = value; }
        }

        public GbComposite masterSurfaceList
        {
            get { return m_objectTable[8]; }
            set { m_objectTable[8] = value; }
        }

        public GbComposite animateList
        {
            get { return m_objectTable[9]; }
            set { m_objectTable[9] = value; }
        }

        // --- system member methods ---

        public GbSelection selection
        {
            get { return m_selection; }
            set { m_selection = value; }
        }

        public GbUndoRecorder undoRecorder
        {
            get { return m_undoRecorder; }
            set { m_undoRecorder = value; }
        }

        public SGSceneGraph sceneGraph
        {
            get { return m_sceneGraph; }

            // The previous graph is disposed when it implements IDisposable; a null value is
            // replaced by a new empty graph, and in both cases the graph's model is set back to
            // this.
            set
            {
                System.IDisposable d = m_sceneGraph as System.IDisposable;
                if (d != null) d.Dispose();

                m_sceneGraph = value;
                if (value == null)
                {
                    m_sceneGraph = new SGSceneGraph(this);
                }
                m_sceneGraph.m_model = this;
            }
        }

        public GbGraphicsWork graphicsWork
        {
            get { return m_graphicsWork; }

            // Disposes the old buffer when it is IDisposable, then stores value as given,
            // including null.
            set
            {
                System.IDisposable d;
                GbGraphicsWork gw = m_graphicsWork;
                if (gw != null)
                {
                    d = gw as System.IDisposable;
                    if (d != null) d.Dispose();
                }
                m_graphicsWork = value;
            }
        }

        public GbObjectGripper gripper
        {
            get { return m_gripper; }
            set { m_gripper = value; }
        }

        public GbComposite currentLayer
        {
            get { return m_currentLayer; }
            set { m_currentLayer = value; }
        }

        public GbComposite currentGroup
        {
            get { return m_currentGroup; }
            // Only on an actual change is shape visibility for the whole layer table set to
            // Invisible, with no rendering context; assigning the same group again just stores it.
            set
            {
                if (m_currentGroup != value)
                {
                    m_objectTable[5].setVisibleSGShape((GlRenderingContext)null, DrawStatus.Invisible);
                }
                m_currentGroup = value;
            }
        }

        public GbClass currentClass
        {
            get { return m_currentClass; }
            set { m_currentClass = value; }
        }

        public GbParts currentParts
        {
            get { return m_currentParts; }
            set { m_currentParts = value; }
        }

        public GbView currentView
        {
            get { return m_currentView; }
            set { m_currentView = value; }
        }

        public GraphicsPen currentPen
        {
            get { return m_currentPen; }
            set { m_currentPen = value; }
        }

        public GbBrush currentBrush
        {
            get { return m_currentBrush; }
            set { m_currentBrush = value; }
        }

        public ArchiveType archiveType
        {
            get { return m_archiveType; }
            set { m_archiveType = value; }
        }

        public GbMasterSurface archiveMasterSurface
        {
            get { return m_archiveMasterSurface; }
            set { m_archiveMasterSurface = value; }
        }

        public GbBlock archiveBlock
        {
            get { return m_archiveBlock; }
            set { m_archiveBlock = value; }
        }

        public Bitmap backdropImage
        {
            get { return m_backdropImage; }
            set { m_backdropImage = value; }
        }

        public String backdropFileName
        {
            get { return m_backdropFileName; }
            set { m_backdropFileName = value; }
        }

        public List<KeyValuePair<String, String>> tagSettings
        {
            get { return m_tagSettings; }
            set { m_tagSettings = value; }
        }

        public Dictionary<String, GbReport> reports
        {
            get { return m_reports; }
            set { m_reports = value; }
        }

        public static HashSet<ObjectType> SpeedTypeHash
        {
            get { return m_speedTypeHash; }
        }

        /// <summary>
        /// Each setValue overload stores a typed value under an integer key in the system
        /// variables; the getV methods below read it back by the same key through the matching
        /// typed getter.
        /// </summary>
        public void setValue(int key, Ge3dPoint value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, Ge2dPoint value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, Bitmap value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, String value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, bool value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, char value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, double value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, float value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, long value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, int value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, short value)
        {
            m_variable.put(key, value);
        }

        public void setValue(int key, byte value)
        {
            m_variable.put(key, value);
        }

        public byte getVByte(int key)
        {
            return m_variable.getByte(key);
        }

        public short getVInt16(int key)
        {
            return m_variable.getInt16(key);
        }

        public int getVInt32(int key)
        {
            return m_variable.getInt32(key);
        }

        public long getVInt64(int key)
        {
            return m_variable.getInt64(key);
        }

        public float getVSingle(int key)
        {
            return m_variable.getSingle(key);
        }

        public double getVDouble(int key)
        {
            return m_variable.getDouble(key);
        }

        public char getVChar(int key)
        {
            return m_variable.getChar(key);
        }

        public bool getVBoolean(int key)
        {
            return m_variable.getBoolean(key);
        }

        public String getVString(int key)
        {
            return m_variable.getString(key);
        }

        public Bitmap getVBitmap(int key)
        {
            return m_variable.getBitmap(key);
        }

        public Ge2dPoint getV2dPoint(int key)
        {
            return m_variable.get2dPoint(key);
        }

        public Ge3dPoint getV3dPoint(int key)
        {
            return m_variable.get3dPoint(key);
        }

        public GbController controller
        {
            // Hands the controller to every view in the view table and also to the current view,
            // which need not be one of them.
            set
            {
                foreach (GbObject op in m_objectTable[0])//view
                {
                    ((GbView)op).controller = value;
                }

                GbView gv = m_currentView;
                if (gv != null)
                {
                    ((GbView)gv).controller = value;
                }
            }
        }

        /// <summary>
        /// This and the buffer methods below each forward one call to every view in the view table,
        /// in table order; every entry is cast to GbView, so the table has to hold only views.
        /// </summary>
        public void drawPrimaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).drawPrimaryBuffer();
            }
        }

        public void drawSecondaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).drawSecondaryBuffer();
            }
        }

        public void releaseFrameBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).ReleaseBuffers();
            }
        }

        public void releasePrimaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).ReleasePrimaryBuffers();
            }
        }

        public void releaseSecondaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).ReleaseSecondaryBuffers();
            }
        }

        public void copyPrimaryToSecondaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).copyPrimaryToSecondaryBuffer();
            }
        }

        public void copyScreenToPrimaryBuffer()
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).copyScreenToPrimaryBuffer();
            }
        }

        /// <summary>
        /// Sets the same frame buffer mode on every view.
        /// </summary>
        public void setGraphics(FrameBufferMode mode)
        {
            foreach (GbObject op in m_objectTable[0])//view
            {
                ((GbView)op).setGraphics(mode);
            }
        }

        /// <summary>
        /// Fills box for the current group under the given projection. A ShiftPerspective
        /// projection is switched to Perspective for the computation and set back afterwards; other
        /// projection types and a null projection pass through unchanged.
        /// </summary>
        public virtual void boundingBox(Ge3dBox box, GbProjection projection)
        {
            bool ok = false;

            if (projection != null)
            {
                ok = (projection.m_projectionType == ProjectionType.ShiftPerspective);
                if (ok)
                {
                    projection.projectionType = ProjectionType.Perspective;
                }
            }

            // When the current group is a layer, the box is taken from its parent composite rather
            // than from the layer alone. m_currentGroup has to be set; a null group is not checked
            // here.
            if (m_currentGroup.isLayer())
            {
                m_currentGroup.m_parent.boundingBox(box, projection);
            }
            else
            {
                m_currentGroup.boundingBox(box, projection);
            }

            if (ok)
            {
                projection.projectionType = ProjectionType.ShiftPerspective;
            }
        }

        /// <summary>
        /// Drawing, rendering and edge rendering all cover the current group only, using the shared
        /// work buffer.
        /// </summary>
        public virtual void displayOn(GbGraphicsContext gc)//Model
        {
            gc.DrawComposite(m_graphicsWork, m_currentGroup);
        }

        public virtual void renderOn(GlRenderingContext rc)//Model 
        {
            rc.renderComposite(m_graphicsWork, m_currentGroup);
        }

        public virtual void renderEdge(GlRenderingContext rc, GraphicsPen pen, bool enableBreak)//Model 
        {
            rc.renderCompositeEdge(m_graphicsWork, m_currentGroup, pen, enableBreak);
        }

        public virtual void renderEdge(GlRenderingContext rc, bool enableBreak)//Model 
        {
            rc.renderCompositeEdge(m_graphicsWork, m_currentGroup, enableBreak);
        }

        /// <summary>
        /// Adds the model's lights to the scene graph, then switches the context's lighting on or
        /// off for its presentation type.
        /// </summary>
        public virtual unsafe void lightingOn(GlRenderingContext rc)//Model 
        {
            foreach (GbLight op in m_objectTable[2])//light 
            {
                GbLight ol = (op);
                // Only lights whose a member is null are considered; every other light is skipped.
                if (ol.a == null)
                {
                    // Ambient and head lights are never added to the scene graph; a sky light
                    // always is.
                    if (ol.isAmbientLight())
                    {
                        continue;
                    }
                    else if (ol.isHeadLight())
                    {
                        continue;
                    }
                    else if (ol.isSkyLight())
                    {
                        m_sceneGraph.AddLight(ol);
                        continue;
                    }
                    else if (ol.illuminant != null)
                    {
                        // A light with an illuminant is skipped when that illuminant's root is the
                        // parts table or when it is not showing under the context's projection; a
                        // light without an illuminant is added.
                        if (ol.illuminant.root() == partsList) continue;//Parts内は対象外
                        if (!ol.illuminant.isShowing(rc.projection)) continue;//現在表示中か？
                    }
                    m_sceneGraph.AddLight(ol);
                }

            }

            PresentationType ops = rc.presentation;
            // Lighting is on only in a non-picking pass with a shaded presentation; wireframe,
            // paint, monochrome and hidden-line presentations, and any picking pass, turn it off.
            if (!rc.isPicking && ops != PresentationType.Wireframe
                && ops != PresentationType.PaintRendering && ops != PresentationType.MonochromeRendering
                && ops != PresentationType.HiddenlineRendering)
            {
                rc.enableLighting();
                Module1.a(GlLightModelLocalViewer, 1.0f);
                // With face culling on, Module1.a gets 0 for GlLightModelTwoSide, otherwise 1; the
                // branch without lighting always passes 0 for it and 1 for
                // GlLightModelLocalViewer.
                if (rc.enableCullFace)
                {
                    Module1.a(GlLightModelTwoSide, 0.0f);
                }
                else
                {
                    Module1.a(GlLightModelTwoSide, 1.0f);
                }
            }
            else
            {
                rc.disableLighting();
                Module1.a(GlLightModelLocalViewer, 1.0f);
                Module1.a(GlLightModelTwoSide, 0.0f);
            }

        }

        /// <summary>
        /// Views, lights and classes are appended without a duplicate check, while addBitmap and
        /// addParts below skip objects already in their table.
        /// </summary>
        public virtual void addView(GbView view)//Model
        {
            m_objectTable[0].add(view);
        }

        public virtual void addBitmap(GbBitmap bitmap)//Model
        {
            if (!m_objectTable[1].contains(bitmap))
            {
                m_objectTable[1].add(bitmap);
            }
        }

        public virtual void addParts(GbParts parts)//Model
        {
            if (!m_objectTable[3].contains(parts))
            {
                m_objectTable[3].add(parts);
            }
        }

        public virtual void addLight(GbLight light)//Model
        {
            m_objectTable[2].add(light);
        }

        public virtual void addClass(GbClass o)//Model
        {
            m_objectTable[6].add(o);
        }

        /// <summary>
        /// flag is not used in this version; the object is simply added to parent.
        /// </summary>
        public virtual void addEntity(GbComposite parent, GbObject o, int flag)
        {
            parent.add(o);
        }

        /// <summary>
        /// New objects go into the current group when one is set, otherwise into the current layer,
        /// which must then not be null.
        /// </summary>
        public virtual void addEntity(GbObject o)//Model
        {
            GbComposite cg = m_currentGroup;
            if (cg != null)
            {
                cg.add(o);
                return;
            }
            m_currentLayer.add(o);
        }

        public virtual void insertEntity(GbComposite parent, int index, GbObject o, int flag)//Model
        {
            parent.insert(index, o);
        }

        public virtual void insertEntity(GbComposite parent, GbObject p, GbObject o, int flag)//Model
        {
            parent.insert(p, o);
        }

        //remove unlink
        public virtual void removeEntity(GbObject o, int flag)//Model
        {
            o.remove();
        }

        //Bitmap contains FILENAME and FILETIME.
        public bool isNeedLoadBitmap(GbBitmap extBitmap, GbBitmap newBitmap)
        {
            // Compares the file times of an existing and an incoming bitmap through IsNeedLoad.
            DateTime? ftExt = extBitmap.fileTime;
            DateTime? ftNew = newBitmap.fileTime;
            return IsNeedLoad(ftExt, ftNew);
        }

        /// <summary>
        /// With no loaded bitmap of that file name the answer is false, so an unknown file is not
        /// reported as needing a reload.
        /// </summary>
        public bool isNeedLoadBitmap(String fileName, DateTime? fileTime)
        {
            GbBitmap ob = findBitmap(fileName);
            if (ob == null)
                return false;
            return IsNeedLoad(ob.fileTime, fileTime);
        }

        public bool isNeedLoadParts(GbParts extParts, GbParts newParts)
        {
            DateTime? ftExt = extParts.fileTime;
            DateTime? ftNew = newParts.fileTime;
            return IsNeedLoad(ftExt, ftNew);
        }

        public bool isNeedLoadParts(String fileName, DateTime? fileTime)
        {
            GbParts op = findParts(fileName);
            if (op == null)
                return false;
            return IsNeedLoad(op.fileTime, fileTime);
        }

        /// <summary>
        /// Decides whether an incoming copy should replace an existing one: false when the new time
        /// is missing, true when only the existing time is missing, otherwise true only if the
        /// existing time is strictly earlier. Example: existing 10:00 and new 10:05 give true;
        /// equal times or a later existing time give false.
        /// </summary>
        public static bool IsNeedLoad(DateTime? ftExt, DateTime? ftNew)
        {
            if (!ftNew.HasValue)
                return false;
            if (!ftExt.HasValue)
                return true;

            DateTime ftNewVal = ftNew.Value;
            return (DateTime.Compare(ftExt.Value, ftNewVal) < 0);
        }

        /// <summary>
        /// Linear scan for the first bitmap whose file name equals fileName by case-sensitive
        /// ordinal String.Equals; a null or empty name, or a bitmap without a file name, never
        /// matches.
        /// </summary>
        public GbBitmap findBitmap(String fileName)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                foreach (GbObject op in m_objectTable[1])//bitmap
                {
                    GbBitmap ob = (GbBitmap)(op);
                    if (!String.IsNullOrEmpty(ob.fileName) && fileName.Equals(ob.fileName))
                    {
                        return ob;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same file-name search over the parts table.
        /// </summary>
        public GbParts findParts(String fileName)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                foreach (GbObject op in m_objectTable[3])//parts
                {
                    GbParts ob = (GbParts)(op);
                    if (!String.IsNullOrEmpty(ob.fileName) && fileName.Equals(ob.fileName))
                    {
                        return ob;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns obj only when the master surface table holds an entry equal to it under ==,
        /// otherwise null; a null obj gives null.
        /// </summary>
        public GbMasterSurface findMasterSurface(GbMasterSurface obj)
        {
            if (obj != null)
            {
                foreach (GbObject op in m_objectTable[8])//masterSurface
                {
                    GbMasterSurface ob = (GbMasterSurface)(op);
                    if (ob == obj)
                    {
                        return ob;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same == search over the animation table.
        /// </summary>
        public GbAnimate findAnimate(GbAnimate obj)
        {
            if (obj != null)
            {
                foreach (GbObject op in m_objectTable[9])//animate
                {
                    GbAnimate ob = (GbAnimate)(op);
                    if (ob == obj)
                    {
                        return ob;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First class whose non-empty name equals oname, so a null or empty oname finds nothing.
        /// </summary>
        public GbClass findClass(String oname)
        {
            if (m_objectTable[6] != null) //classList
            {
                foreach (GbObject op in m_objectTable[6])//classList
                {
                    GbClass oc = (GbClass)(op);
                    String name = oc.m_name;
                    if (name != null && name != "" && name == oname)
                    {
                        return oc;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First class with the given numericID; there is no empty check, so 0 can match.
        /// </summary>
        public GbClass findClass(int numericID)
        {
            if (m_objectTable[6] != null) //classList
            {
                foreach (GbObject op in m_objectTable[6])//classList
                {
                    GbClass oc = (GbClass)(op);
                    if (oc.numericID == numericID)
                    {
                        return oc;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches any composite child of the layer table by name, whereas the numeric overload
        /// below accepts only children for which isLayer() is true.
        /// </summary>
        public GbComposite findLayer(String oname)
        {
            if (m_objectTable[5] != null) //layerList
            {
                foreach (GbObject op in m_objectTable[5])//layerList
                {
                    if (op.isComposite())
                    {
                        GbComposite oc = op as GbComposite;
                        String name = op.m_name;
                        if (name != null && name != "" && name == oname)
                        {
                            return oc;
                        }
                    }
                }
            }
            return null;
        }

        public GbComposite findLayer(int numericID)
        {
            if (m_objectTable[5] != null) //layerList
            {
                foreach (GbObject op in m_objectTable[5])//layerList
                {
                    if (op.isLayer())
                    {
                        GbComposite layer = op as GbComposite;
                        if (layer.numericID == numericID)
                        {
                            return layer;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the smallest non-negative numeric ID no layer uses, trying 0, 1, 2 in turn with
        /// a full scan of the layer table each time. Example: layers numbered 0, 1 and 3 give 2; an
        /// empty layer table gives 0.
        /// </summary>
        public int freeLayerID()
        {
            int candidate;
            int result = -1;
            candidate = 0;
            do
            {
                if (findLayer(candidate) == null)
                    break;
                candidate = candidate + 1;
            } while (candidate <= int.MaxValue);
            result = candidate;
            return result;
        }

        /// <summary>
        /// Imports every table of another model except views, registered views and lights. Each
        /// step records source-ID to new-ID pairs in the shared changeMap and later steps use the
        /// pairs already there when they rewrite references, so the call order matters.
        /// isUseNumericId matches classes and layers by numeric ID instead of name, isAddSelection
        /// selects the imported objects, and isAddCurrent puts all imported layer contents into the
        /// current group.
        /// </summary>
        public virtual void merge(GbModel model, bool isUseNumericId, bool isAddSelection, bool isAddCurrent)
        {
            //objects
            var changeMap = new Dictionary<GbObjectID, GbObjectID>(1000);
            mergeClassList(model.m_objectTable[6], changeMap, isUseNumericId);//*classList
            mergeBitmapList(model.m_objectTable[1], changeMap);//*bitmapList
            mergeMasterSurfaceList(model.m_objectTable[8], changeMap);//*masterSurfaceList
            mergePartsList(model.m_objectTable[3], changeMap);//*partsList
            mergeLayerList(model.m_objectTable[5], changeMap, null, isUseNumericId, isAddSelection, isAddCurrent);//*layerList
            mergeBlockList(model.m_objectTable[4], changeMap);//*blockList
            mergeAnimateList(model.m_objectTable[9], changeMap);//*animateList
            //system values
            mergeSystemValue(model);
            GbBlock.updateBlockList(this);
        }

        /// <summary>
        /// Paste variant of merge: names are used for matching, nothing is selected, everything
        /// goes into the current group, tag settings are not merged, and the objects placed into
        /// layers are returned in the order they were added.
        /// </summary>
        public List<GbObject> mergeClipbord(GbModel model)
        {
            //objects
            List<GbObject> newObjects = new List<GbObject>(1000);
            Dictionary<GbObjectID, GbObjectID> changeMap = new Dictionary<GbObjectID, GbObjectID>(1000);

            mergeClassList(model.m_objectTable[6], changeMap, false);//*classList
            mergeBitmapList(model.m_objectTable[1], changeMap);//*bitmapList
            mergeMasterSurfaceList(model.m_objectTable[8], changeMap);//*masterSurfaceList
            mergePartsList(model.m_objectTable[3], changeMap);//*partsList
            mergeLayerList(model.m_objectTable[5], changeMap, newObjects, false, false, true);//*layerList
            mergeBlockList(model.m_objectTable[4], changeMap);//*blockList
            mergeAnimateList(model.m_objectTable[9], changeMap);//*animateList
            GbBlock.updateBlockList(this);
            return newObjects;
        }

        //merge Parts => copy into this->model.
        public GbParts mergeParts(GbModel model, String fileName, DateTime? fileTime)//fileName = orgin location where target model at
        {
            //objects
            var changeMap = new Dictionary<GbObjectID, GbObjectID>(1000);
            // Brings in the resources of a parts file plus the first GbParts found depth-first in
            // its layer table. That parts object is moved out of the source model by unlink()
            // rather than copied, given the file name and a file time, and added to this model's
            // parts table; null is returned when the source has none. Source layers and the source
            // parts table are not merged.
            mergeClassList(model.m_objectTable[6], changeMap, false);//*classList
            mergeBitmapList(model.m_objectTable[1], changeMap);//*bitmapList
            mergeMasterSurfaceList(model.m_objectTable[8], changeMap);//*masterSurfaceList
            mergeBlockList(model.m_objectTable[4], changeMap);//*blockList
            mergeAnimateList(model.m_objectTable[9], changeMap);//*animateList

            // IsStopBlockCopy is static and stays true until one of the two exits below clears it.
            GbBlockRef.IsStopBlockCopy = true;
            GbParts newParts = FindParts(model.m_objectTable[5]);
            if (newParts != null)
            {
                // With no file time given and an existing file at fileName, the file's last write
                // time is used; otherwise the given value, possibly null, is stored.
                if (!fileTime.HasValue && System.IO.File.Exists(fileName))//if actual file
                {
                    DateTime ftNewVal = System.IO.File.GetLastWriteTime(fileName);

                    DateTime? ftNew = ftNewVal;
                    newParts.fileTime = ftNew;
                }
                else
                {
                    newParts.fileTime = fileTime;
                }

                newParts.changeReferenceID(changeMap);
                // unlink detaches the parts from the source layer tree before it is added here.
                newParts.unlink();
                newParts.fileName = fileName;
                addParts(newParts);
                GbBlockRef.IsStopBlockCopy = false;
                GbBlock.updateBlockList(this);
                return newParts;
            }

            GbBlockRef.IsStopBlockCopy = false;
            GbBlock.updateBlockList(this);
            return null;
        }

        /// <summary>
        /// Imports the first block found depth-first in the source block table, which
        /// writeOneBlockList writes first, together with the source blocks it uses. Each is cloned
        /// into this model's block table, references are rewritten through a map built from the
        /// collected IDs, and each new block reference is handed to the block it targets. The root
        /// clone gets fileName as externalFile and is returned; null when the source has no block.
        /// </summary>
        public GbBlock mergeBlock(GbModel model, String fileName)
        {
            GbComposite sourceBlocks = model.m_objectTable[4]; //.BlockList
            GbBlock root = FindBlock(sourceBlocks);
            if (root != null)
            {
                GbBlockRef.IsStopBlockCopy = true;
                List<GbBlock> blocks = new List<GbBlock>();
                foreach (GbObject op in model.m_objectTable[4]) //BlockList
                {
                    var id = op.m_objectID;
                    // Only blocks the root uses are taken; the root itself is put at index 0
                    // afterwards.
                    if (root.isUsed(id)) { //usedObjectList
                        blocks.Add((GbBlock)op);
                    }
                }

                Dictionary<GbObjectID, GbObjectID> changeMap = new Dictionary<GbObjectID, GbObjectID>(1000);
                this.mergeClassList(model.m_objectTable[6], changeMap, false);
                this.mergeBitmapList(model.m_objectTable[1], changeMap);
                this.mergeMasterSurfaceList(model.m_objectTable[8], changeMap);
                // mapA gets the IDs in each source block and mapB those in its clone, visited in
                // the same order, so equal positions pair an old ID with its new one.
                ObjectIdCollector mapA = new ObjectIdCollector();
                ObjectIdCollector mapB = new ObjectIdCollector();
                blocks.Insert(0, root);
                int i = 0;
                if (0 < blocks.Count)
                {
                    do
                    {
                        GbBlock block = blocks[i];
                        GbSwitchEffector.IsDoAllMember = true;
                        block.do_(mapA);
                        block = (GbBlock)block.Clone();
                        // blocks[i] still holds the source block here, so this compare finds the
                        // root before the entry is replaced by its clone.
                        if (blocks[i] == root)
                        {
                            block.externalFile = fileName;
                            root = block;
                        }
                        m_objectTable[4].add(block);
                        block.do_(mapB);
                        blocks[i] = block;
                        GbSwitchEffector.IsDoAllMember = false;
                        i = i + 1;
                    }
                    while (i < blocks.Count);
                }

                List<GbBlockRef> blockRefs = new List<GbBlockRef>();
                int count = mapA.ids.Count;
                int j = 0;
                if (0 < count)
                {
                    do
                    {
                        GbObjectID oldID = mapA.ids[j];
                        GbObjectID newID = mapB.ids[j];
                        changeMap[oldID] = newID;
                        // New block references are collected so that, once remapped, each can be
                        // registered with its target block.
                        if (newID.Target != null && newID.Target.isBlockRef())
                        {
                            blockRefs.Add((GbBlockRef)newID.Target);
                        }
                        j = j + 1;
                    } while (j < count);
                }

                foreach (GbBlock block in blocks)
                {
                    block.changeReferenceID(changeMap);
                    block.checkReference();
                }

                foreach (GbBlockRef blockRef in blockRefs)
                {
                    // After remapping, each new reference's blockID is followed to its target
                    // block, which records the reference through setReference.
                    GbBlock target = (GbBlock)blockRef.blockID.Target;
                    target.setReference(blockRef);
                }

                GbBlockRef.IsStopBlockCopy = false;
                GbBlock.updateBlockList(this);
                return root;
            }
            return null;
        }

        public GbMasterSurface mergeMasterSurface(GbModel model)
        {
            var map = new Dictionary<GbObjectID, GbObjectID>(1000);
            mergeClassList(model.m_objectTable[6], map, false);//*classList
            mergeBitmapList(model.m_objectTable[1], map);//*bitmapList

            // Only the first child is taken; writeOneMasterSurfaceList writes a table holding
            // exactly one. The surface is moved out of the source by unlink rather than copied,
            // and null is returned when first() yields none.
            GbMasterSurface os = (GbMasterSurface)model.m_objectTable[8].first();//*masterSurfaceList : child is One
            if (os != null)
            {
                os.changeReferenceID(map);
                os.unlink();
                m_objectTable[8].add(os);
                return os;
            }

            return null;
        }

        //パーツモデルの merge には map が必要。
        public void mergeAnimateList(GbComposite animateList, Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            // For each source animation, a copy with rewritten references is looked up with
            // findAnimate; without a match a second fresh copy is added and rewritten. The source
            // ID then maps to the found or added animation's ID, and changeMap.Add throws if that
            // source ID is already in the map.
            if (animateList != null)
            {
                foreach (GbObject op in animateList)
                {
                    GbAnimate source = (GbAnimate)(op);
                    GbAnimate copyObj = source.copy();
                    copyObj.changeReferenceID(changeMap);
                    GbAnimate existing = findAnimate(copyObj);
                    if (existing == null)
                    {
                        existing = source.copy();
                        this.animateList.add(existing);
                        existing.changeReferenceID(changeMap);
                    }

                    GbObjectID oldID;
                    GbObjectID newID = existing.m_objectID;
                    oldID = source.m_objectID;
                    changeMap.Add(oldID, newID);
                }
            }
        }

        //It must create plan template.
        public virtual GbComposite createPlan()//GbModel
        {
            // This version builds no plan and returns null; initializePlan below likewise does
            // nothing.
            return null;
        }

        public virtual void initializePlan(GbComposite plan, int numFloor, int numBFloor)//GbModel
        {
        }

        /// <summary>
        /// Lists, in the order of m_tagSettings, each configured key present in the object's xdata
        /// with that attribute's value turned into a string; the configured value itself is not
        /// used. An object with no xdata, or an empty one, gives an empty list.
        /// </summary>
        public List<KeyValuePair<String, String>> registedObjectTag(GbObject o)
        {
            Dictionary<String, Object> xdata = o.m_xdata;
            List<KeyValuePair<String, String>> tags = new List<KeyValuePair<String, String>>();
            if (xdata != null && xdata.Count > 0)
            {
                KeyValuePair<String, String> nt = new KeyValuePair<string, string>();
                foreach (KeyValuePair<String, String> setting in m_tagSettings)
                {
                    if (o.m_xdata.ContainsKey(setting.Key))//タグのキーが属性に存在したら
                    {
                        Dictionary<String, Object> values = o.m_xdata;
                        nt = new KeyValuePair<String, String>(setting.Key, values[setting.Key].ToString());
                        tags.Add(nt);
                    }
                }
            }
            return tags;
        }

        /// <summary>
        /// Replaces this model's content with one read from reader. The header gives the version
        /// and the table count, the old tables are disposed and undo history cleared, and the
        /// tables are read; then come system variables when flagged, and sections gated by version:
        /// scene graph above 1, backdrop above 4, tags above 6, reports above 9 and current objects
        /// above 10. The uid table is normalized before and after, with compression held off in
        /// between.
        /// </summary>
        public override void readObject(ObjectReader reader)
        {
            // StopLive is called on the scene graph before any content is replaced.
            m_sceneGraph.StopLive();

            //model version
            int w = reader.read7BitEncodedInt();
            m_readingVersion = w;
            // Versions above 0 carry a second 7-bit integer, read and discarded so the stream
            // position stays right.
            if (w > 0)
            {
                reader.read7BitEncodedInt();
            }

            // The reader is given this model before any object is read from it.
            reader.model = this;

            int tableCount = reader.read7BitEncodedInt();
            m_undoRecorder.clear();
            int index;
            if (0 < m_objectTable.Count)
            {
                index = 0;
                do
                {
                    // Each old table is disposed, if it implements IDisposable, before the list is
                    // replaced.
                    System.IDisposable table = (m_objectTable[index]);
                    if (table != null) table.Dispose();
                    index = index + 1;
                } while (index < m_objectTable.Count);
            }
            // The list is rebuilt with the count from the stream, so the table order comes from
            // the file.
            m_objectTable = new List<GbComposite>(tableCount);

            normalizeUidTable(0);
            // Raising the counter keeps compressUidTable idle while the tables are half loaded; it
            // is lowered again at the end.
            m_disableUidCount = m_disableUidCount + 1;

            if (0 < tableCount)
            {
                int remaining = tableCount;
                do
                {
                    GbComposite readTable = (GbComposite)reader.read();
                    readTable.model = this;
                    m_objectTable.Add(readTable);
                    remaining = remaining - 1;
                } while (remaining > 0);
            }

            // Files older than version 4 have no class table and files older than 12 no animation
            // table; an empty one is appended and its model set.
            if (m_readingVersion < 4)
            {
                m_objectTable.Add(new GbLinkedComposite("classList"));
                m_objectTable[6].model = this;
            }

            if (m_readingVersion < 12)
            {
                m_objectTable.Add(new GbLinkedComposite("animateList"));
                m_objectTable[9].model = this;
            }

            // Variables come from the stream only when a flag says they were saved. The new
            // variable object keeps the old one's version-check and initialize delegates; the
            // initializer sets defaults first, the Lisp list read next overrides them, and the
            // version check runs last with the file's version and ArchiveRecordVersion.
            if (reader.readBoolean() == true)
            {
                GbSystemVariable oldVariable = m_variable;
                versionCheckDelegate versionCheck = oldVariable.versionCheckFunc;
                initializeDelegate initializer = oldVariable.initializeFunc;
                GbSystemVariable newVariable = new GbSystemVariable(this);
                m_variable = newVariable;
                newVariable.versionCheckFunc = versionCheck;
                newVariable.initializeFunc = initializer;
                initializeDelegate init = initializer;
                if (init != null) init(m_variable);
                m_variable.fromLispList(LispCons.Load(reader), null);// change local system valiables in document;
                if (versionCheck != null) versionCheck(m_variable, m_readingVersion, ArchiveRecordVersion);
            }

            if (w > 1 && reader.readBoolean())
            {
                // The scene graph section is read from the underlying stream reader, only above
                // version 1 and only when its flag is set.
                m_sceneGraph.readFrom(reader.reader);
            }

            //backdrop
            if (w > 4)
            {
                // The backdrop image is stored as a byte count followed by that many bytes,
                // decoded through ImageProcessor.FromStream; the file name follows as an optional
                // string.
                if (reader.readBoolean())
                {
                    int sz = reader.read7BitEncodedInt();
                    MemoryStream stream = new MemoryStream(reader.readBytes(sz));
                    m_backdropImage = ImageProcessor.FromStream(stream);
                    if (stream != null) stream.Dispose();
                }

                if (reader.readBoolean())
                {
                    m_backdropFileName = reader.readString();
                }
            }

            //Tag
            if (w > 6)
            {
                // The tag count is read with readInt32, not as a 7-bit count, and the pairs are
                // appended to the tags the model already holds.
                int count = reader.readInt32();
                if (0 < count)
                {
                    int i = count;
                    do
                    {
                        String tag = reader.readString();
                        String value = reader.readString();
                        KeyValuePair<String, String> nt = new KeyValuePair<string, string>(tag, value);
                        m_tagSettings.Add(nt);
                        i = i - 1;
                    } while (i > 0);
                }
            }

            //reports
            if (w > 9)
            {
                int reportCount = reader.readInt32();
                if (0 < reportCount)
                {
                    int r = reportCount;
                    do
                    {
                        // Reports are stored as name and object pairs; Dictionary.Add throws when
                        // a name repeats or is already present.
                        String reportName = reader.readString();
                        GbReport report = (GbReport)reader.read();
                        m_reports.Add(reportName, report);
                        r = r - 1;
                    } while (r > 0);
                }
            }

            //current objects
            if (w > 10)
            {
                // The current layer and class are stored as ID numbers and resolved through the
                // uid table just filled; an unregistered number leaves the field as it was, while
                // a target of the wrong type sets it to null through as.
                if (reader.readBoolean())
                {
                    int layerNumber = reader.read7BitEncodedInt();
                    GbObjectID layerID = getObjectID(layerNumber);
                    if (layerID != null)
                    {
                        m_currentLayer = layerID.Target as GbComposite;
                    }
                }

                if (reader.readBoolean())
                {
                    int classNumber = reader.read7BitEncodedInt();
                    GbObjectID classID = getObjectID(classNumber);
                    if (classID != null)
                    {
                        m_currentClass = classID.Target as GbClass;
                    }
                }

                if (reader.readBoolean())
                {
                    // Pen and brush are read as whole objects; one of another type sets the field
                    // to null.
                    m_currentPen = reader.read() as GraphicsPen;
                }

                if (reader.readBoolean())
                {
                    m_currentBrush = reader.read() as GbBrush;
                }

            }

            //check
            int i2 = m_objectTable[2].childCount - 1;
            if (i2 >= 0)
            {
                do
                {
                    GbLight light = (GbLight)m_objectTable[2][i2];//light
                    if (light.illuminant != null)
                    {
                        if (light.illuminant.m_parent == null)
                        {
                            light.illuminant.remove();
                        }
                        else
                        {
                            int number = light.m_objectID.m_number;
                            GbObjectID registered = getObjectID(number);
                            if (registered == null || registered != light.m_objectID)
                            {
                                // Unless m_keepUid lets the ID keep its number, addObjectID gives
                                // the light the next free number.
                                addObjectID(light.m_objectID);
                            }
                        }
                    }
                    i2 = i2 - 1;
                } while (i2 >= 0);
            }

            // Lowers the counter raised before loading and normalizes the uid table again.
            m_disableUidCount = m_disableUidCount - 1;
            normalizeUidTable(0);
        }

        /// <summary>
        /// Writes, as one temporary composite, every item of table that o uses. Items go into the
        /// container's list() directly and the list is cleared after writing, so the temporary
        /// container keeps no references once the write is done.
        /// </summary>
        protected void writeUsedObject(ObjectWriter writer, GbComposite table, GbObject o)//*table
        {
            GbLinkedComposite usedList = new GbLinkedComposite();
            foreach (GbObject op in table)//iteration
            {
                GbObject item = op;
                GbObjectID id = item.m_objectID;
                if (o.isUsed(id))
                {
                    usedList.list().AddLast(item);
                }
            }
            writer.write(usedList, true);
            usedList.list().Clear();
        }

        // For Copy On Write
        protected void writeUsedSelectedObject(ObjectWriter writer, GbComposite table)//table
        {
            // Same as writeUsedObject, but keeps the items the current selection uses.
            GbLinkedComposite ot = new GbLinkedComposite();
            foreach (GbObject op in table)//objectiteration
            {
                GbObject item = op;
                GbObjectID id = item.m_objectID;
                if (m_selection.isUsed(id))
                {
                    ot.list().AddLast(item);
                }
            }
            writer.write(ot, true);
            ot.list().Clear();
        }

        // for copy paste
        protected void writeNullObjectList(ObjectWriter writer)
        {
            // Writes an empty, unnamed composite where a table is expected.
            GbLinkedComposite ot = new GbLinkedComposite();
            writer.write(ot, true);
        }

        /// <summary>
        /// Writes a layer table holding one layer named "0" with numeric ID 0 that contains only o;
        /// the temporary layer and table are emptied after writing.
        /// </summary>
        protected void writeOneObjectList(ObjectWriter writer, GbObject o)
        {
            //create localTable;
            GbLinkedLayer ot;
            GbLinkedComposite layers = new GbLinkedComposite("layerList");
            ot = new GbLinkedLayer("0");
            ot.numericID = 0;
            layers.add(ot);
            ot.list().AddLast(o);
            writer.write(layers, true);
            ot.list().Clear();
            layers.list().Clear();
        }

        /// <summary>
        /// Like writeOneObjectList, but the single layer holds the whole selection, added in the
        /// order GetReverseOrder yields.
        /// </summary>
        protected void writeSelectionList(ObjectWriter writer)
        {
            GbLinkedLayer ot;
            GbLinkedComposite layers = new GbLinkedComposite("layerList");
            ot = new GbLinkedLayer("0");
            ot.numericID = 0;
            layers.add(ot);
            foreach (GbObject op in m_selection.GetReverseOrder())
            {
                GbObject item = op;
                ot.list().AddLast(item);
            }
            writer.write(layers, true);
            ot.list().Clear();
            layers.list().Clear();
        }

        // for save as block
        protected void writeOneBlockList(ObjectWriter writer, GbObject o)
        {
            // The saved block goes first, as mergeBlock loads the first block; the blocks it uses follow.
            GbLinkedComposite ot = new GbLinkedComposite("blockList");
            ot.list().AddLast(o);
            foreach (GbObject op in m_objectTable[4])//m_blockList
                if (o.isUsed(op.m_objectID)) ot.list().AddLast(op);
            writer.write(ot, true);
            ot.list().Clear();
        }

        // for save as parts
        protected void writeOneMasterSurfaceList(ObjectWriter writer, GbObject o)
        {
            // Writes a master surface table holding only o, the layout mergeMasterSurface reads
            // back by taking the first child.
            GbLinkedComposite ot = new GbLinkedComposite("masterSurfaceList");
            ot.list().AddLast(o);
            writer.write(ot, true);
            ot.list().Clear();
        }

        /// <summary>
        /// Creates and registers an ID for a number expected to be free; Dictionary.Add throws
        /// otherwise, which newObjectID avoids by checking first. m_uid moves to one past the
        /// larger of itself and id: with m_uid 5, id 3 leaves it at 6 and id 9 makes it 10.
        /// </summary>
        protected GbObjectID _newObjectID(int id)
        {
            using (Lock l = new Lock(StObject.GlobalLocker))
            {
                GbObjectID newID = new GbObjectID(this, id);
                m_uidTable.Add(id, newID);
                uint m = Math.Max(m_uid, (uint)id);
                m_uid = m + 1;
                m_uidCount = m_uidCount + 1;
                return newID;
            }
        }

        /// <summary>
        /// Once the registration count passes a fixed limit and no load is in progress, unused
        /// resources are disposed and the uid table normalized; otherwise nothing happens.
        /// </summary>
        protected void compressUidTable()
        {
            if (m_uidCount > 1879048190 && m_disableUidCount == 0)
            {
                DisposeUnusedObject();
                normalizeUidTable(0);
            }
        }

        /// <summary>
        /// True as soon as any direct child of table reports that it uses o's ID; an empty table
        /// gives false.
        /// </summary>
        protected static bool IsUsedObject(GbObject o, GbComposite table)
        {
            foreach (GbObject st in table)
            {
                GbObject ot = st;
                GbObjectID id = o.m_objectID;
                if (ot.isUsed(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first search, in child order, for the first GbParts at or below o; null when there
        /// is none.
        /// </summary>
        private GbParts FindParts(GbObject o)
        {
            GbParts found;
            if (o.isParts())
            {
                return (GbParts)o;
            }
            if (o.isComposite())
            {
                foreach (GbObject op in (GbComposite)o)
                {
                    found = this.FindParts(op);
                    if (found != null)
                    {
                        GbParts result = found;
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same depth-first search for the first GbBlock.
        /// </summary>
        private GbBlock FindBlock(GbObject o)
        {
            GbBlock found;
            if (o.isBlock())
            {
                return (GbBlock)o;
            }
            if (o.isComposite())
            {
                foreach (GbObject op in (GbComposite)o)//object
                {
                    found = this.FindBlock(op);
                    if (found != null)
                    {
                        GbBlock result = found;
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies every source layer with CreateCopy, pairs the IDs of originals and copies into
        /// changeMap, then places each copy. The target is the current group when isAddCurrent is
        /// set, else the layer with the same name, or the same numeric ID when isUseNumericId is
        /// set.
        /// </summary>
        private void mergeLayerList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap, List<GbObject> newObjects, bool isUseNumericId, bool isAddSelection, bool isAddCurrent)
        {
            if (tables != null)
            {
                //インポートする側
                List<GbComposite> newLayers = new List<GbComposite>(tables.childCount);

                ObjectIdCollector map1 = new ObjectIdCollector();
                ObjectIdCollector map2 = new ObjectIdCollector();
                GbSwitchEffector.IsDoAllMember = true;
                // Both static switches stay set only for the copying loop.
                GbBlockRef.IsStopBlockCopy = true;
                foreach (GbComposite ot in tables)
                {
                    ot.do_(map1);
                    GbComposite nt = ot.CreateCopy();
                    nt.model = this;
                    newLayers.Add(nt);
                    nt.do_(map2);
                }
                GbSwitchEffector.IsDoAllMember = false;
                GbBlockRef.IsStopBlockCopy = false;

                //replace the reference ID to new static ID
                int len = map1.ids.Count;
                int i = 0;
                if (0 < len)
                {
                    do
                    {
                        GbObjectID oldID = map1.ids[i];
                        GbObjectID newID = map2.ids[i];
                        changeMap[oldID] = newID;
                        i = i + 1;
                    } while (i < len);
                }

                foreach (GbComposite ot in newLayers)
                {
                    GbComposite target;
                    if (isAddCurrent)
                    {
                        target = m_currentGroup;
                    }
                    else if (!isUseNumericId)
                    {
                        GbComposite tt = ot;
                        String tname = tt.m_name;
                        target = findLayer(tname);
                    }
                    else
                    {
                        target = findLayer(ot.numericID);
                    }

                    // With no target the copy itself becomes a new layer of this model; with
                    // isAddCurrent this also happens when there is no current group.
                    if (target == null)//new layer creation
                    {
                        GbComposite nl = ot;
                        m_objectTable[5].add(ot);//m_layerList
                        ot.changeReferenceID(changeMap);//convert the reference to duplicated;
                        // The selection and newObjects receive the layer's children, not the layer
                        // itself.
                        if (isAddSelection)
                        {
                            foreach (GbObject op in ot)
                            {
                                GbObject child = op;
                                GbSelection os = m_selection;
                                os.add(child);
                            }
                        }
                        if (newObjects != null)
                        {
                            foreach (GbObject op in nl)
                            {
                                GbObject child = op;
                                newObjects.Add(child);
                            }
                        }
                        continue;
                    }

                    // ToArray takes a snapshot so children can be unlinked from ot while
                    // iterating; each child moves to the target before its references are
                    // rewritten, and the emptied copy is removed afterwards. Example: an imported
                    // layer "Walls" with an existing "Walls" has its children appended to the
                    // existing one.
                    List<GbObject> tmplist = ot.ToArray();
                    foreach (GbObject op in tmplist)
                    {
                        GbObject child = op;
                        child.unlink();
                        target.add(child);//m_layerList/
                        child.changeReferenceID(changeMap);//convert the reference to duplicated;
                        if (isAddSelection)
                        {
                            m_selection.add(child);
                        }
                        if (newObjects != null)
                        {
                            newObjects.Add(child);
                        }
                    }

                    ot.remove();
                }
            }
        }//end of mergeLayerList

        /// <summary>
        /// Matches source parts to loaded parts by file name. Unknown ones are copied in with
        /// references rewritten; known ones call swapObject with the source parts only when
        /// IsNeedLoad finds the source newer. Either way the source ID maps to the kept parts' ID,
        /// and changeMap.Add throws on a source ID already mapped.
        /// </summary>
        private void mergePartsList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (tables != null)
            {
                GbBlockRef.IsStopBlockCopy = true;
                GbParts oldParts;
                foreach (GbParts op in tables)
                {
                    oldParts = findParts(op.fileName);
                    if (oldParts == null)
                    {
                        oldParts = (GbParts)(op.copy());
                        partsList.add(oldParts);
                        oldParts.changeReferenceID(changeMap);
                    }
                    else if (isNeedLoadParts(oldParts, op))
                    {
                        oldParts.swapObject(op);
                    }
                    GbObjectID oldID;
                    GbObjectID newID = oldParts.m_objectID;
                    oldID = op.m_objectID;
                    changeMap.Add(oldID, newID);
                }
                GbBlockRef.IsStopBlockCopy = false;
            }
        }

        /// <summary>
        /// Matches bitmaps by file name like mergePartsList, but also compares the results of
        /// Module1.a for the two bitmaps' bitmap values.
        /// </summary>
        private void mergeBitmapList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (tables != null)
            {
                GbBitmap oldBitmap;
                foreach (GbBitmap op in tables)
                {
                    oldBitmap = findBitmap(op.fileName);
                    GbObjectID oldID;
                    GbObjectID newID;
                    if (oldBitmap != null)
                    {
                        //ファイルネームが同じでも、中身が違う可能性を考慮した処理
                        ulong newHash = Module1.a(op.bitmap);
                        ulong oldHash = Module1.a(oldBitmap.bitmap);
                        // When they differ, the existing bitmap is renamed by appending "$" and
                        // the incoming one is added as new, so both stay. Example: an existing
                        // "wood.png" becomes "wood.png$" and the imported copy keeps "wood.png".
                        if (newHash != oldHash)
                        {
                            oldBitmap.fileName = (oldBitmap.fileName + "$");
                            oldBitmap = null;
                        }
                    }
                    if (oldBitmap == null)
                    {
                        oldBitmap = (GbBitmap)op.copy();
                        bitmapList.add(oldBitmap);
                        oldBitmap.changeReferenceID(changeMap);
                    }
                    else if (isNeedLoadBitmap(oldBitmap, op))//different time stamps
                    {
                        oldBitmap.swapObject(op);
                    }
                    newID = oldBitmap.m_objectID;
                    oldID = op.m_objectID;
                    changeMap.Add(oldID, newID);
                }
            }
        }

        /// <summary>
        /// Matches classes by name, or by numeric ID with isUseNumericId; an unmatched class is
        /// copied in with references rewritten. The source class ID always maps to the matched or
        /// added class, so objects imported later refer to this model's class.
        /// </summary>
        private void mergeClassList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap, bool isUseNumericId)
        {
            if (tables != null)
            {
                GbClass oldClass;
                foreach (GbClass op in tables)
                {
                    GbObjectID oldID;
                    GbObjectID newID;
                    if (!isUseNumericId)
                    {
                        String name = op.m_name;
                        oldClass = findClass(name);
                    }
                    else
                    {
                        oldClass = findClass(op.numericID);
                    }

                    if (oldClass == null)
                    {
                        oldClass = op.CreateCopy();
                        classList.add(oldClass);
                        oldClass.changeReferenceID(changeMap);
                    }
                    newID = oldClass.m_objectID;
                    oldID = (op).m_objectID;
                    changeMap.Add(oldID, newID);
                }
            }
        }

        /// <summary>
        /// Each source master surface is copied with references rewritten and looked up with
        /// findMasterSurface; without a match a second copy is added and rewritten. The source ID
        /// maps to the found or added surface.
        /// </summary>
        private void mergeMasterSurfaceList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (tables != null)
            {
                GbMasterSurface oldMasterSurface;
                foreach (GbMasterSurface op in tables)
                {
                    GbMasterSurface copyObj = op.copy();
                    copyObj.changeReferenceID(changeMap);
                    oldMasterSurface = findMasterSurface(copyObj);
                    if (oldMasterSurface == null)
                    {
                        oldMasterSurface = op.copy();
                        masterSurfaceList.add(oldMasterSurface);
                        oldMasterSurface.changeReferenceID(changeMap);
                    }
                    GbObjectID oldID;
                    GbObjectID newID = oldMasterSurface.m_objectID;
                    oldID = op.m_objectID;
                    changeMap.Add(oldID, newID);
                }
            }
        }

        /// <summary>
        /// Adds a copy of every source block, with no matching against existing ones. Each copy
        /// also takes its original's reference list through copyRefList, IDs of originals and
        /// copies are paired into changeMap, and references are rewritten only once all copies
        /// exist, so copied blocks can point at one another.
        /// </summary>
        private void mergeBlockList(GbComposite tables, Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (tables != null)
            {
                ObjectIdCollector map1 = new ObjectIdCollector();
                ObjectIdCollector map2 = new ObjectIdCollector();
                List<GbComposite> newTables = new List<GbComposite>(tables.childCount);
                GbSwitchEffector.IsDoAllMember = true;
                GbBlockRef.IsStopBlockCopy = true;
                foreach (GbComposite ot in tables)
                {
                    ot.do_(map1);
                    GbComposite copy = ot.CreateCopy();
                    ((GbBlock)copy).copyRefList((GbBlock)ot);
                    copy.model = this;
                    newTables.Add(copy);
                    copy.do_(map2);
                }
                GbSwitchEffector.IsDoAllMember = false;
                GbBlockRef.IsStopBlockCopy = false;

                int count = map1.ids.Count;
                int i = 0;
                if (0 < count)
                {
                    do
                    {
                        GbObjectID oldID = map1.ids[i];
                        GbObjectID newID = map2.ids[i];
                        changeMap[oldID] = newID;
                        i = i + 1;
                    } while (i < count);
                }
                foreach (GbComposite ot in newTables)
                {
                    m_objectTable[4].add(ot);//m_blockList
                    ot.changeReferenceID(changeMap);
                }
            }
        }

        /// <summary>
        /// Adds the other model's tag settings whose keys this model lacks; for a key both have,
        /// this model's value stays. Example: own tags {A=1} and incoming {A=2, B=3} give {A=1,
        /// B=3}.
        /// </summary>
        private void mergeSystemValue(GbModel model)
        {
            if (model != null && model.m_tagSettings != null)
            {
                if (m_tagSettings == null)
                {
                    m_tagSettings = new List<KeyValuePair<string, string>>();
                }

                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> nt in m_tagSettings)
                {
                    KeyValuePair<string, string> setting = nt;
                    dic.Add(setting.Key, setting.Value);
                }

                foreach (KeyValuePair<string, string> oq in model.m_tagSettings)
                {
                    var other = oq;
                    if (!dic.ContainsKey(other.Key))
                    {
                        KeyValuePair<string, string> newKey = new KeyValuePair<string, string>(other.Key, other.Value);
                        m_tagSettings.Add(newKey);
                    }
                }
            }
        }

        #region dispose pattern
        /// <summary>
        /// With A_0 true, c runs first and base disposal follows in finally even if c throws; with
        /// false only the base is called.
        /// </summary>
        protected override void Dispose(bool A_0)//model
        {
            if (A_0)
            {
                try
                {
                    this.c();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion

        /// <summary>
        /// Parts metadata held in plain fields with get/set access.
        /// </summary>
        protected String m_partsProperty;

        protected XmlDocument m_partsParameter = null;

        protected Bitmap m_partsThumbnail;

        protected bool m_partsProtected;

        public String partsProperty
        {
            get { return m_partsProperty; }
            set { m_partsProperty = value; }
        }

        public XmlDocument partsParameter
        {
            get { return m_partsParameter; }
            set { m_partsParameter = value; }
        }

        public Bitmap partsThumbnail
        {
            get { return m_partsThumbnail; }
            set { m_partsThumbnail = value; }
        }

        public bool partsProtected
        {
            get { return m_partsProtected; }
            set { m_partsProtected = value; }
        }

        /// <summary>
        /// Set by readObject from the stream header and readable afterwards.
        /// </summary>
        public int readingVersion
        {
            get { return m_readingVersion; }
            set { m_readingVersion = value; }
        }

        public double readingSpeedVersion
        {
            get { return m_readingSpeedVersion; }
            set { m_readingSpeedVersion = value; }
        }
    }
}
