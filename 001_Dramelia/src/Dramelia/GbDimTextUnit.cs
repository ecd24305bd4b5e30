using System;
using System.Collections.Generic;
using Dramelia.StPL;
using System.Runtime.InteropServices;

namespace Dramelia{
    public partial class GbDimTextUnit: GbObject{
        protected GbDimText         m_text;      //!< Stock of Text.
        protected GbDimTolerance    m_tolerance; //!< Stock of Tolerance.
        protected Ge3dPolyline      m_polygon;   //!< Extent polygon of the unit.
        protected Ge3dMatrix        m_position;  //!< DimText position. It is a plane defined in one face of the block (Which is dependent on the angle, size and displacement of the block)
        protected Ge3dPoint         m_center;    //!< DimText and Tolerance's center. Comprises the extents of the DimText and Tolerance bodies.
        protected GeAngle      m_angle;     //!< Angle of DimTextUnit.
        protected TextAlign    m_align;     //!< Rotate axis of DimTextUnit.

        /**
          Replicates the data stored in this object and returns the replica.
         */
        public GbDimTextUnit  copy(){
            // Copies through Clone. Whether this is deep depends on postCopy.
            return (GbDimTextUnit)this.Clone();
        }

        /// <summary>
        /// Returns a shallow replica of the data held by this class.
        /// </summary>
        /// <returns></returns>
        public GbDimTextUnit clone(){
            // This is shallow: the copy shares m_text, m_tolerance and m_polygon with this unit
            // until postCopy replaces them.
            return (GbDimTextUnit)this.MemberwiseClone();
            
        }
        /// <summary>
        /// SceneGraph Constructor
        /// </summary>
        public GbDimTextUnit(){
            // If initialisation fails, the base is disposed before the exception is passed on.
            try{
                initialize();
            }
            catch{
                base.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Creates the text and tolerance of a dimension.
        /// </summary>
        /// <param name="pDim"></param>
        /// A GbObject of subclass of GbDimension's pointer.
        protected GbDimTextUnit(GbObject pDim){
            try{
                initialize();
                // Both parts are created from the same dimension, which becomes their parent.
                m_text      = GbDimText.New(pDim);
                m_tolerance = GbDimTolerance.New(pDim);
            }
            catch{
                base.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Initial Unit Settings
        /// </summary>
        public void initialize(){
            m_text      = null;
            m_tolerance = null;
            m_polygon   = null;
            m_align = TextAlign.Left;

            m_position  = Ge3dMatrix.Unity;
        }
        public static GbDimTextUnit New(GbObject pDim){  return new GbDimTextUnit(pDim); }

        public override ObjectType objectType { get{ return ObjectType.DimTextUnit; } }

        /// <summary>
        /// Question whether to have a Text object of dimension line.
        /// True - Available. False - unavailable.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool hasDimText(){ return (m_text!=null)?true:false; }
        /// <summary>
        /// Question whether to have any tolerance object
        /// True - Available. False - unavailable.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool     hasTolerance()        { return (m_tolerance!=null && m_tolerance.objectText!=null)?true:false; }
        /// <summary>
        /// Question whether to have any prefix object. 
        /// True - Available. False - unavailable.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool     hasPrefix()        { return (m_text.prefixObject != null)?true:false; }
        /// <summary>
        /// Question whether to have any suffix object. 
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool     hasSuffix()        { return (m_text.suffixObject != null)?true:false; }
        /// <summary>
        /// Question whether to have any extent polygon. 
        /// True - Available. False - unavailable.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool     hasPolygon()       { return (m_polygon!=null)?true:false; }
        /// <summary>
        /// Question whether to overwrite curent unit-text.
        /// True - Overwrited. False - un-Overwrited.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool     isOverride(){ return m_text.isOverride(); }

        /// <summary>
        /// parent GbDimension object.
        /// </summary>
        public GbObject parentObject{
            set{
                if(m_text!=null)        m_text.parentObject = value;
                if(m_tolerance!=null)   m_tolerance.parentObject = value;
            }
        }
        /// <summary>
        /// DimTextUnit's Center Matrix. Comprises the extents of the DimText and Tolerance bodies.
        /// </summary>
        public Ge3dMatrix position
        {
            get { return m_position; }
            set { m_position = value; arrange(); }
        }

        /// <summary>
        /// DimTextUnit's Origin Position.
        /// </summary>
        public Ge3dPoint textLocation
        {
            get{ return m_position.t; }
            set{ m_position.t = value; arrange(); }
        }
        /// <summary>
        /// Position matrix used when defining the position and size of DimText. 
        /// </summary>
        //!< The origin of this matrix and textLocation's are the same.
        public Ge3dMatrix planeMatrix{
            set{
                m_text.planeMatrix = value;
                if (hasTolerance())
                    m_tolerance.planeMatrix = value;
            }
        }
        /// <summary>
        /// Get or set a center position in the DimText and Tolerance bodies.
        /// </summary>
        public Ge3dPoint center
        {
            get { return m_center; }
            set
            {
                //! <see cref="setCenter"/>
                Ge3dMatrix m = Ge3dMatrix.Unity;
                Ge3dPoint  p = value - m_center;
                m.t = p;
                this.transformBy(m);
                this.m_center = value;
            }
        }
        /// <summary>
        /// Set center position. Align position is kept.
        /// It don't update matrix of text and tolerance.
        /// </summary>
        public void setCenter(Ge3dPoint center)
        {
            // Only the stored centre changes. Nothing is moved or re-arranged.
            m_center = center;
        }
        /// <summary>
        /// Arrangement of text,tolerance and prefix/suffix.
        /// It decides the behavior at the time of rotation the DimTextUnit.
        /// </summary>
        //!< <see cref="TextAlign"/>
        public TextAlign align {
            get { return m_align; }
            set { m_align = value; arrange(); }
        }

        /// <summary>
        /// Calculate the polygon about DimTextUnit.
        /// </summary>
        /// <returns></returns>
        public virtual Ge3dPolyline extentPolygon()
        {
            if (m_text == null) { return null; }
            Ge3dPoint[] pts = this.extentPoints();
            if (pts == null) { return null; }
            return new Ge3dPolyline(pts,true);
        }
        
        /// <summary>
        /// A vertex coordinate with an extension of DimTextUnit.
        /// </summary>
        public virtual Ge3dPoint[] extentPoints()
        {
            // The extent rectangle is grown outward by the size of the gap. A negative gap gives
            // the same size as a positive one.
            Ge3dPoint[] pts = null;
            pts = this.extent();
            if (pts == null) { return null; }
            double gap = m_text.gap;
            double dis;
            if (gap < 0) { dis = -gap; }
            else { dis = gap; }
            expandPoints(ref pts, dis);
            return pts;
        }
        /// <summary>
        /// DimText body points.
        /// </summary>
        public virtual Ge3dPoint[] extent()
        {
            // Builds the four corners of the body rectangle. org is the top-left corner after the
            // gap offset. p0 lies height below it, p2 lies width to the right, and p3 lies
            // diagonally opposite. The order p0, org, p2, p3 is what expandPoints relies on.
            Ge3dPoint org = this.textOrigin();
            GbDimText tx = m_text;
            double gap = tx.gap;
            double gg;
            // This is the same gap rule as in arrange and must stay equal to it, or the frame
            // would not match the placed text.
            if (gap < 1e-06) gg = gap * 2;
            else gg = gap;
            if (((GbDimension)tx.parentObject).isGapPile) { gg = m_text.gap; }
            double te;
            if (gg < 0) { te = -gg; }
            else { te = gg; }
            org = this.gapOffset(org, te);
            Ge3dPoint down = m_position.v;
            down.negate();
            down = down * height;
            Ge3dPoint p0 = org + down;
            Ge3dPoint across = m_position.u * width;
            Ge3dPoint p2 = org + across;
            Ge3dPoint p3 = org + across + down;
            // A rectangle whose corners all coincide within 1e-06, as with zero width and height,
            // gives null. Callers then get no polygon.
            if (p0.Equals(ref org, 1e-06) && p0.Equals(ref p2, 1e-06) && p0.Equals(ref p3, 1e-06)
                && org.Equals(ref p2, 1e-06) && org.Equals(ref p3, 1e-06) && p2.Equals(ref p3, 1e-06))
            {
                return null;
            }
            Ge3dPoint[] pts = new Ge3dPoint[4];
            pts[0] = p0;
            pts[1] = org;
            pts[2] = p2;
            pts[3] = p3;
            return pts;
        }
        /// <summary>
        /// Moves a point by the tolerance justification.
        /// </summary>
        private Ge3dPoint justifyTolerance(Ge3dPoint pt, Ge3dPoint n){
            // n is the direction of the shift. Middle shifts by half of (tolerance height minus
            // text height) and Lower by the whole difference. For example, heights 5 and 3 give 1
            // or 2. Any other justification leaves the point unchanged.
            Ge3dPoint org = pt;
            GbDimTolerance pTol = this.m_tolerance;
            Ge3dPoint d = n;
            double h;
            Ge3dPoint h1;
            DimTol_Direction j = pTol.justification;
            switch (j)
            {
                case DimTol_Direction.Middle://!< Middle Justification
                    h = (pTol.height - this.m_text.height) * 0.5;
                    h1 = d * h;
                    org += h1;
                    break;
                case DimTol_Direction.Bottom://!< Bottom Justification
                    h = (pTol.height - this.m_text.height);
                    h1 = d * h;
                    org += h1;
                    break;
            }
            return org;
        }
        // The align bits name the point's edge on the text, as GbText and the dimension classes
        // read them (Bottom: the point is on the text's bottom edge, the text sits above it). The
        // corner cases below name the side the text lies on, so Top and Bottom are swapped first.
        // The Horizontal flag (inclined text) is not part of the corner.
        private TextAlign corner { get { TextAlign a = m_align & ~TextAlign.Horizontal; return (a & TextAlign.Middle) != 0 ? a : a ^ TextAlign.Bottom; } }
        /// <summary>
        /// Moves a point by the gap according to the alignment.
        /// </summary>
        /// <param name="extPt"></param>
        /// <param name="gap"></param>
        private Ge3dPoint gapOffset(Ge3dPoint extPt, double gap){
            // Moves the point inward by the gap. Left alignments move along +u and right ones
            // along -u. Bottom alignments move along -v and top ones along +v. Middle_Middle does
            // not move. For example, Left_Top with gap 1 moves by u+v.
            Ge3dPoint  pt = extPt;
            Ge3dPoint  dd = Ge3dPoint.Zero;
            Ge3dPoint  du = Ge3dPoint.Zero;
            switch(this.corner){
                case TextAlign.Left_Bottom:   dd = m_position.u; du = m_position.v; du.negate(); break;
                case TextAlign.Middle_Bottom:                    du = m_position.v; du.negate(); break;
                case TextAlign.Right_Bottom:  dd = m_position.u; dd.negate(); du = m_position.v; du.negate(); break;
                case TextAlign.Left_Middle:   dd = m_position.u;                                 break;
                case TextAlign.Middle_Middle:                                                    break;
                case TextAlign.Right_Middle:  dd = m_position.u; dd.negate();                    break;
                case TextAlign.Left_Top:      dd = m_position.u; du = m_position.v;              break;
                case TextAlign.Middle_Top:                       du = m_position.v;              break;
                case TextAlign.Right_Top:     dd = m_position.u; dd.negate(); du = m_position.v; break;
                default: break;
            }
            dd = dd*gap;
            du = du*gap;
            pt += dd + du;
            return pt;
        }
        /// <summary>
        /// Origin of the DimText body for the current alignment.
        /// </summary>
        private Ge3dPoint textOrigin()
        {
            // With no prefix, value, tolerance or suffix, the origin is the default point rather
            // than a position derived from m_position.
            Ge3dPoint org = default(Ge3dPoint);
            if(m_text.prefixObject == null && m_text.objectText == null && !this.hasTolerance() && m_text.suffixObject == null)
            {
                return org;
            }
            switch(this.corner){
                case TextAlign.Left_Bottom:   org = this.originLeftBottom();   break;
                case TextAlign.Middle_Bottom: org = this.originMiddleBottom(); break;
                case TextAlign.Right_Bottom:  org = this.originRightBottom();  break;
                case TextAlign.Left_Middle:   org = this.originLeftMiddle();   break;
                case TextAlign.Middle_Middle: org = this.originMiddleMiddle(); break;
                case TextAlign.Right_Middle:  org = this.originRightMiddle();  break;
                case TextAlign.Left_Top:      org = this.originLeftTop();      break;
                case TextAlign.Middle_Top:    org = this.originMiddleTop();    break;
                case TextAlign.Right_Top:     org = this.originRightTop();     break;
                default: break;
            }
            return org;
        }
        /// <summary>
        /// DimText body origin for top-left alignment.
        /// </summary>
        private Ge3dPoint originLeftTop(){
            // The top-left origin is t raised by the full height along v. The other origin methods
            // shift t the same way: by -u times width (whole or half) for right or middle
            // alignments, and by v times height (whole or half) for top or middle ones.
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1   = ma.t;
            Ge3dPoint  v3   = ma.v * this.height;
            return v1 + v3;
        }
        /// <summary>
        /// DimText body origin for middle-left alignment.
        /// </summary>
        private Ge3dPoint originLeftMiddle(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1    = ma.t;
            Ge3dPoint  v3    = ma.v * (this.height*0.5);
            return v1 + v3;
        }
        /// <summary>
        /// DimText body origin for bottom-left alignment.
        /// </summary>
        private Ge3dPoint originLeftBottom(){
            return this.m_position.t;
        }
        /// <summary>
        /// DimText body origin for top-middle alignment.
        /// </summary>
        private Ge3dPoint originMiddleTop(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1   = ma.t;
            Ge3dPoint  v2   = ma.u; v2.negate();
            Ge3dPoint  v3   = this.m_position.v;
            Ge3dPoint  v4   = v2 * (this.width*0.5);
            Ge3dPoint  v5   = v3 * this.height;
            return v1 + v4 + v5;
        }
        /// <summary>
        /// DimText body origin for middle-middle alignment.
        /// </summary>
        private Ge3dPoint originMiddleMiddle(){
            Ge3dMatrix ma  = this.m_position;
            Ge3dPoint  v1  = ma.t;
            Ge3dPoint  v2  = ma.u; v2.negate();
            Ge3dPoint  v3  = this.m_position.v;
            Ge3dPoint  v4  = v2 * (this.width*0.5);
            Ge3dPoint  v5  = v3 * (this.height*0.5);
            return v1 + v4 + v5;
        }
        /// <summary>
        /// DimText body origin for bottom-middle alignment.
        /// </summary>
        private Ge3dPoint originMiddleBottom(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1   = ma.t;
            Ge3dPoint  v2   = ma.u; v2.negate();
            Ge3dPoint  v3   = v2*(this.width*0.5);
            return v1 + v3;
        }
        /// <summary>
        /// DimText body origin for top-right alignment.
        /// </summary>
        private Ge3dPoint originRightTop(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1    = ma.t;
            Ge3dPoint  v2    = ma.u; v2.negate();
            Ge3dPoint  v3    = this.m_position.v;
            Ge3dPoint  v4    = v2 * this.width;
            Ge3dPoint  v5    = v3 * this.height;
            return v1 + v4 + v5;
        }
        /// <summary>
        /// DimText body origin for middle-right alignment.
        /// </summary>
        private Ge3dPoint originRightMiddle(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1    = ma.t;
            Ge3dPoint  v2    = ma.u; v2.negate();
            Ge3dPoint  v3    = this.m_position.v;
            Ge3dPoint  v4    = v2 * this.width;
            Ge3dPoint  v5    = v3 * (this.height*0.5);
            return v1 + v4 + v5;
        }
        /// <summary>
        /// DimText body origin for bottom-right alignment.
        /// </summary>
        private Ge3dPoint originRightBottom(){
            Ge3dMatrix ma   = this.m_position;
            Ge3dPoint  v1    = ma.t;
            Ge3dPoint  v2    = ma.u; v2.negate();
            Ge3dPoint  v3    = v2 * this.width;
            return v1 + v3;
        }

        /// <summary>
        /// Lays out the parts from left to right along the u axis of m_position in the order
        /// prefix, value, tolerance, suffix. Each part starts where the previous one ended, so exT
        /// moves on by each part's p along u. At the end it recomputes m_center and m_polygon from
        /// the placed parts. It does nothing while the unit has no parent dimension.
        /// </summary>
        private void arrange()
        {
            if (m_text == null && !hasTolerance()) { return; }
            double gap;
            if (m_text.parentObject != null)
            {
                // A negative font size means the parts take their size from the scale read from
                // the model. Each part then gets that scale and is recalculated with it before any
                // position is worked out, because the origin depends on height and width. Without
                // a model the scale is 1.
                if (this.m_text.fontSize < 0)
                {
                    double dsc;
                    if (m_text.parentObject.model != null){ dsc = m_text.parentObject.model.getVDouble(4104); }
                    else { dsc = 1; }
                    if (m_text.objectText != null) { m_text.objectText.scaleFactor = dsc; m_text.objectText.calculate(dsc); }
                    if (m_text.prefixObject != null) { m_text.prefixObject.scaleFactor = dsc; m_text.prefixObject.calculate(dsc); }
                    if (m_text.suffixObject != null) { m_text.suffixObject.scaleFactor = dsc; m_text.suffixObject.calculate(dsc); }
                    if (m_tolerance.objectText != null) { m_tolerance.objectText.scaleFactor = dsc; m_tolerance.objectText.calculate(dsc); }
                }
                // The plane must be pushed to text and tolerance before textOrigin, because height
                // and width are read from parts laid on that plane.
                planeMatrix = m_position;
                Ge3dPoint exT = this.textOrigin();
                Ge3dPoint exP = exT;
                // When the tolerance is taller than the value, the start point is first moved
                // against v by the tolerance justification. The later justifyTolerance call along
                // v for the tolerance then brings it back, so the value and tolerance line up as
                // justified. For example, with tolerance height 5, text height 3 and Middle, the
                // start drops by 1 and the tolerance rises by 1.
                if (this.hasTolerance() && m_tolerance.objectText.charCount(-1) > 0 && m_text.height < m_tolerance.height)
                {
                    Ge3dPoint vv = m_position.v;
                    vv.negate();
                    exP = this.justifyTolerance(exT, vv);
                }

                gap = m_text.gap;
                double gg;
                // A gap below 1e-06, which includes zero and every negative (framed) gap, is
                // doubled in size unless the dimension piles gaps. For example, gap -0.5 gives an
                // offset of 1.0, while gap 0.5 gives 0.5. Only the size is used.
                if(gap < 1e-06)gg = gap*2;
                else gg = gap;
                if (((GbDimension)m_text.parentObject).isGapPile) { gg = m_text.gap; }
                double te;
                if (gg < 0) { te = -gg; }
                else { te = gg; }
                exP = this.gapOffset(exP, te);
                exT = exP;
                
                bool has = false;
                // The prefix goes only where it has characters. exT then starts after its advance
                // p, so the value begins where the prefix ends.
                if (m_text.prefixObject != null && m_text.prefixObject.charCount(-1) > 0)
                {
                    m_text.prefixLocation = exP;
                    Ge3dPoint un = m_position.u * m_text.prefixObject.width;
                    exT = exP + un;
                    has = true;
                }
                // The value is skipped when bit 2 of its m_state is set. text() uses the same
                // test, so placement and output agree on when the value is shown.
                if (m_text.objectText != null && (((uint)m_text.objectText.m_state >> 2 & 1U) == 0U) && m_text.objectText.charCount(-1) > 0)
                {
                    m_text.textLocation = exT;
                    Ge3dPoint un = m_position.u * m_text.objectText.width;
                    exT = exT + un;
                    has = true;
                }

                if (this.hasTolerance() && m_tolerance.objectText.charCount(-1) > 0)
                {
                    Ge3dPoint rp = justifyTolerance(exT, m_position.v);
                    m_tolerance.location = rp;
                    Ge3dPoint un = m_position.u * m_tolerance.objectText.width;
                    exT = exT + un;
                    has = true;   
                }
                // The suffix takes whatever point the earlier parts advanced to. With no suffix
                // and no other part placed, the method leaves m_center and m_polygon as they were.
                if(m_text.suffixObject != null && m_text.suffixObject.charCount(-1) > 0){ m_text.suffixLocation = exT; }
                else if(!has) { return; }

                // The plane is set again after the locations change, so that boundingBox measures
                // the parts at their new places.
                planeMatrix = m_position;
                Ge3dBox extBox = new Ge3dBox();
                boundingBox(extBox, null);
                Ge3dPoint cen = extBox.center();
                m_center  = cen;
                m_polygon = this.extentPolygon();
            }
        }
        private void refreshText(){
            m_text.update();
            // The value text is hidden when the tolerance is of type Limits. The tolerance also
            // takes the text's font after both parts are updated.
            int num = ((m_tolerance.display == DimTol_Flag.Limits)?0:1);
            m_text.objectText.isVisible = (num != 0);
            m_tolerance.update();
            string value = m_text.fontName;
            m_tolerance.fontName = value;
        }
        /// <summary>
        /// Each corner is pushed away from both neighbours by amt, so each side grows by 2*amt. For
        /// example, a 10 by 4 rectangle with amt 1 becomes 12 by 6. The pairs must follow the
        /// corner order from extent().
        /// </summary>
        private static void expandPoints(ref Ge3dPoint[] pts, double amt){
            GbDimTextUnit.extendSegment(ref pts[0], ref pts[1], amt);
            GbDimTextUnit.extendSegment(ref pts[1], ref pts[0], amt);
            GbDimTextUnit.extendSegment(ref pts[2], ref pts[3], amt);
            GbDimTextUnit.extendSegment(ref pts[3], ref pts[2], amt);
            GbDimTextUnit.extendSegment(ref pts[0], ref pts[3], amt);
            GbDimTextUnit.extendSegment(ref pts[3], ref pts[0], amt);
            GbDimTextUnit.extendSegment(ref pts[1], ref pts[2], amt);
            GbDimTextUnit.extendSegment(ref pts[2], ref pts[1], amt);
        }
        /// <summary>
        /// Only p2 moves, by amt along the direction from p1 to p2.
        /// </summary>
        private static void extendSegment(ref Ge3dPoint p1, ref Ge3dPoint p2, double amt){
            Ge3dPoint ge3dPoint = p2 - p1;
            ge3dPoint.setLength(amt);
            Ge3dPoint ge3dPoint2 = p2 + ge3dPoint;
            p2 = ge3dPoint2;
        }

        /// <summary>
        /// Dimension text.
        /// </summary>
        public double angle{
            get{ return m_angle.GetRadians(); }
            set{ m_angle.SetRadians(value); }
        }
        /// <summary>
        /// Dimension measurement Exact value. Not room.
        /// </summary>
        public double measure{
            get{ return ((GbDimTextEntity)(m_text)).measure; }
            set{ ((GbDimTextEntity)m_text).measure = value; ((GbDimTextEntity)m_tolerance).measure = value;  update(); }
        }
        /// <summary>
        /// Dimension override value.
        /// </summary>
        public string overrideString{
            get{ return m_text.overrideString; }
            set{ m_text.overrideString = value; m_tolerance.overrideString = value; update(); }
        }
        /// <summary>
        /// stringText is a well-organized dimension.
        /// If an override occurs, a string value is returned.
        /// </summary>
        public string stringText{
            get{
                return m_text.isOverride() ? m_text.overrideString : m_text.updateString();
            }
        }
        /// <summary>
        /// Dimension prefix string.
        /// </summary>
        public string prefix{
            get{ return (m_text.prefixObject != null)?m_text.prefix:null; }
            set{ m_text.prefix = value; }
        }
        /// <summary>
        /// Dimension suffix string.
        /// </summary>
        public string suffix{
            get{ return (m_text.suffixObject != null)?m_text.suffix:null; }
            set{ m_text.suffix = value; }
        }
        /// <summary>
        /// factor magnified
        /// </summary>
        public double scaleFactor{
            get{ return ((GbDimTextEntity)m_text).scaleFactor; }
            set{ ((GbDimTextEntity)m_text).scaleFactor = value; }
        }
        /// <summary>
        /// space of dimension text and dimension line.
        /// </summary>
        public double gap{
            get{ return m_text.gap; }
            set{ m_text.gap = value; }
        }
        /// <summary>
        /// font Size.
        /// </summary>
        public double fontSize{
            get{ return m_text.fontSize; }
            set{m_text.fontSize = value; m_tolerance.fontSize = value; arrange(); }
        }
        /// <summary>
        /// font Type ID.
        /// </summary>
        public string fontName{
            get{ return m_text.fontName; }
            set{ m_text.fontName = value; if (m_tolerance != null) m_tolerance.fontName = value; }
        }
        /// <summary>
        /// font style. bold or italic
        /// </summary>
        public FontType fontStyle{
            get{ return m_text.fontStyle; }
            set{
                m_text.fontStyle = value;
                if (m_tolerance != null)
                {
                    m_tolerance.fontStyle = value;
                }
            }
        }
        /// <summary>
        /// Dimension value round distance.
        /// </summary>
        public double roundDistance{
            get{ return m_text.roundDistance; }
            set{ m_text.roundDistance = value; }
        }
        /// <summary>
        /// zeroSuppress Removes 0 below the decimal point.
        /// leading-zeroSuppress     : len=4 -0.2000 -> -.2000
        /// back-office-zeroSuppress : len=4 -0.2000 -> -0.2
        /// </summary>
        public Dim0Suppress zeroSuppress{
            get { return m_text.zeroSuppress; }
            set { m_text.zeroSuppress = value; }
        }
        /// <summary>
        /// tolZeroSuppress Removes 0 below the decimal point.
        /// leading-zeroSuppress     : len=4 -0.2000 -> -.2000
        /// back-office-zeroSuppress : len=4 -0.2000 -> -0.2
        /// </summary>
        public Dim0Suppress tolZeroSuppress{
            get{ return m_tolerance.zeroSuppress; }
            set{ m_tolerance.zeroSuppress = value; }
        }
        /// <summary>
        /// Select the specification of linear.
        /// </summary>
        public UNIT_Length unitsFormat{
            get{ return m_text.unitsFormat; }
            set{ m_text.unitsFormat = value; }
        }
        /// <summary>
        /// Select the specification of angle.
        /// </summary>
        public UNIT_Angle  angleFormat{
            get{ return m_text.angleFormat; }
            set{ m_text.angleFormat = value; }
        }
        /// <summary>
        /// Add a string to the specification value.
        /// </summary>
        public void addUnitsFormatString()    { m_text.addUnitsFormatString();    update(); }
        /// <summary>
        /// Add a string to the specification value.
        /// </summary>
        public void addAngleFormatString()    { m_text.addAngleFormatString();    update(); }
        /// <summary>
        /// Add a string to the specification value.
        /// </summary>
        public void addRadiusFormatString()   { m_text.addRadiusFormatString();   update(); }
        /// <summary>
        /// Add a string to the specification value.
        /// </summary>
        public void addDiameterFormatString() { m_text.addDiameterFormatString(); update(); }
        
        /// <summary>
        /// Precision.
        /// </summary>
        public byte precision{
            get{ return m_text.precision; }
            set{ m_text.precision = value; }
        }
        /// <summary>
        /// decimal's Precision setting. It removes the number after the decimal point.
        /// 5 = 1.12345  ,  2 = 1.12
        /// </summary>
        public byte tolPrecision{
            get{ return m_tolerance.precision; }
            set{ m_tolerance.precision = value; }
        }
        /// <summary>
        /// Decimal symbol . or ,
        /// </summary>
        public string decimalSeparator{
            get { return m_text.decimalSeparator; }
            set { m_text.decimalSeparator = value; }
        }
        /// <summary>
        /// In case of decimal(float) and entering integers.
        /// True: Separated by commas.
        /// </summary>
        public bool comma{
            [return: MarshalAs(UnmanagedType.U1)]
            get{ return m_text.comma; }
            [param: MarshalAs(UnmanagedType.U1)]
            set{ m_text.comma = value; }
        }
        /// <summary>
        /// Dimension upper tolerance magnification
        /// </summary>
        public double upperLimit{
            get{ return m_tolerance.upperLimit; }
            set{ m_tolerance.upperLimit = value; }
        }
        /// <summary>
        /// Dimension lower tolerance magnification
        /// </summary>
        public double lowerLimit{
            get{ return m_tolerance.lowerLimit; }
            set{ m_tolerance.lowerLimit = value; }
        }
        /// <summary>
        /// Dimension tolerance text magnification
        /// </summary>
        public double heightScale{
            get{ return m_tolerance.heightScale; }
            set{ m_tolerance.heightScale = value; }
        }
        /// <summary>
        /// Dimension tolerance type
        /// </summary>
        public DimTol_Flag display{
            get{ return m_tolerance.display; }
            set{
                m_tolerance.display = value;
                // A Basic tolerance forces the gap to be negative, which turns on the frame in
                // displayOn, renderEdge and explode. Any other type makes the gap positive again.
                // update() then lays the unit out again.
                if(value == DimTol_Flag.Basic) {
                    double gap = m_text.gap;
                    if (gap > 0) m_text.gap = gap * -1;
                }
                else { m_text.gap = Math.Abs(m_text.gap); }
                update();
            }
        }
        /// <summary>
        /// Dimension Tolerance Specification
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isDisplay() { return (m_tolerance.display != DimTol_Flag.None) ? true : false; }
        /// <summary>
        /// Location on DimTextUnit
        /// </summary>
        public DimTol_Direction justification{
            get{ return m_tolerance.justification; }
            set{ m_tolerance.justification = value; }
        }
        /// <summary>
        /// virtual
        /// </summary>
        public virtual GraphicsPen pen {
            get{ return ((GbDimTextEntity)m_text).pen; }
            set { m_text.pen = value; }
        }
        /// <summary>
        /// virtual
        /// </summary>
        public virtual GbBrush brush {
            get { return ((GbDimTextEntity)m_text).brush; }
            set { m_text.brush = value; }
        }
        /// <summary>
        /// It recalculates the member variable of this class according to the change of the variable of this class.
        /// </summary>
        public void update() { refreshText(); arrange(); }
        /// <summary>
        /// Dimension display units format string.
        /// </summary>
        public bool displayUnitString{
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_text.displayUnitString; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_text.displayUnitString = value; }
        }
        /// <summary>
        /// Make a string text.
        /// </summary>
        public List<GbText> text(){
            // Returns clones of up to four parts in the order prefix, value, tolerance, suffix.
            // Each clone takes its pen, brush and character colour from the parent dimension, so
            // the result does not change the stored parts.
            GbEntity       parent = (GbEntity)m_text.parentObject;
            List<GbText>        texts  = new List<GbText>(4);
            GbText              tx;
            GbText              tol;
            GbText              pre;
            GbText              sur;
            if(m_text.prefixObject != null && m_text.prefixObject.charCount(-1) > 0){
                pre = (GbText)m_text.prefixObject.Clone();
                GbColor col, bcol;
                GbColor pcol = parent.pen.color;
                pre.pen.color = pcol;
                bcol = parent.brush.color;
                pre.brush.color = bcol;
                col = parent.pen.color;
                pre.setCharColor(col,-1,-2);
                texts.Add(pre);
            }
            tx = m_text.objectText;
            if(tx!=null && (((uint)tx.m_state >> 2 & 1U) == 0U)) {
                tol = (GbText)tx.Clone();
                GbColor pcol2 = parent.pen.color;
                tol.pen.color = pcol2;
                GbColor col2, bcol2;
                bcol2 = parent.brush.color;
                tol.brush.color = bcol2;
                col2 = parent.pen.color;
                tol.setCharColor(col2,-1,-2);
                texts.Add(tol);
            }
            if(hasTolerance() && m_tolerance.objectText.charCount(-1) > 0){
                sur = (GbText)m_tolerance.objectText.Clone();
                GbColor pcol = parent.pen.color;
                sur.pen.color = pcol;
                GbColor col, bcol;
                bcol = parent.brush.color;
                sur.brush.color = bcol;
                col = parent.pen.color;
                sur.setCharColor(col,-1,-2);
                texts.Add(sur);

            }
            if(m_text.suffixObject != null && m_text.suffixObject.charCount(-1) > 0){
                tol = (GbText)m_text.suffixObject.Clone();
                GbColor pcol = parent.pen.color;
                tol.pen.color = pcol;
                GbColor col, bcol;
                bcol = parent.brush.color;
                tol.brush.color = bcol;
                col = parent.pen.color;
                tol.setCharColor(col,-1,-2);
                texts.Add(tol);
            }
            return  texts;
        }
        
        public override List<GbObject> explode()
        {
            List<GbObject> all = new List<GbObject>();
            foreach (GbText tx in this.text())
            {
                if(tx != null)
                    all.Add(tx);
            }
            Ge3dPolyline entity = m_polygon;
            Ge3dPolyline polyline; 
            // The frame polygon is added only when the gap is negative, which is the same
            // condition under which it is drawn.
            if (entity != null && m_text.gap < 0.0)
            {
                polyline = ((entity != null) ? (Ge3dPolyline)entity.Clone() : null);
                all.Add(new Gb3dPolyline(polyline));
            }
            return all;
        }
        /// <summary>
        /// DimTextUnit Height
        /// </summary>
        public virtual double height{
            // The height is the larger of the value and tolerance heights, because they sit side
            // by side. For example, 3 and 5 give 5.
            get{ 
                double num = 0.0;
                if (this.m_text.objectText != null){ num = this.m_text.height; }
                if (this.hasTolerance() && this.m_tolerance.objectText.charCount(-1) > 0)
                {
                    num = ((num > this.m_tolerance.height) ? num : this.m_tolerance.height);
                }
                return num;
            }
        }
        /// <summary>
        /// DimTextUnit width
        /// </summary>
        public virtual double width{
            // The width is the sum of the value and tolerance widths, because they sit side by
            // side. For example, 10 and 4 give 14. The prefix and suffix are not counted.
            get{
                double num = 0.0;
                if (this.m_text.objectText != null) { num = this.m_text.width; }
                if (this.hasTolerance() && this.m_tolerance.objectText.charCount(-1) > 0) { num = m_tolerance.width + num; }
                return num;
            }
        }
        /// <summary>
        /// DimText reference.
        /// </summary>
        public GbDimText objectText{
            get{ return m_text; }
            set{ m_text = value; }
        }
        /// <summary>
        /// DimTolerance reference.
        /// </summary>
        public GbDimTolerance objectTolerance{
            get{ return m_tolerance; }
            set{ m_tolerance = value; }
        }
        /// <summary>
        /// Polygon reference.
        /// </summary>
        public Ge3dPolyline objectPolygon{
            get{ return m_polygon; }
            set{ m_polygon = value; }
        }

        /// <summary>
        /// Replaces the shared text, tolerance, polygon and position with their own clones, so that
        /// changing a copy does not change the original.
        /// </summary>
        public override Dramelia.StPL.StObject postCopy()
        {
            base.postCopy();
            GbDimText text = this.m_text;
            GbDimTolerance tol = this.m_tolerance;
            Ge3dPolyline poly = this.m_polygon;
            Ge3dMatrix pos = (Ge3dMatrix)this.m_position.Clone();
            if (text != null) {
                GbDimText temp = (GbDimText)text.Clone();
                this.m_text = temp;
            }
            if (tol != null)
            {
                GbDimTolerance temp = (GbDimTolerance)tol.Clone();
                this.m_tolerance = temp;
            }
            if (poly != null)
            {
                Ge3dPolyline temp = (Ge3dPolyline)poly.Clone();
                this.m_polygon = temp;

            }
            this.m_position = pos;
            
            return this;
        }
        /// <summary>
        /// Bounding a box
        /// </summary>
        /// <param name="box"></param>
        /// SceneGraph's Pointer.
        /// <param name="projection"></param>
        /// GbProjection's pointer of SceneGraph.
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            // Both global locks are taken in this order around the use of the shared work buffer.
            GbGraphicsWork scene = GbGraphicsWork.Current();
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                expand(scene, 0, Tolerance2.Tol);
                scene.boundingBox(box, projection, 0);
            }
        }
        /// <summary>
        /// Display this style to the graphics buffer.
        /// </summary>
        /// <param name="gc"></param>
        /// GbGraphicsContext's pointer.
        /// <param name="buffer"></param>
        /// GbGraphicsWork pointer of buffer.
        /// <param name="pen"></param>
        /// GraphicsPen.
        /// <param name="brush"></param>
        /// GbBrush.
        public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush){
            GbDimText tx1    = m_text;
            Ge3dPolyline p1  = m_polygon;
            if(p1 != null){
                // The frame is drawn for a negative gap or a Basic tolerance. The text and
                // tolerance are then drawn over it.
                if(m_text.gap < 0.0 || this.m_tolerance.display == DimTol_Flag.Basic){
                    ((GeCurve)p1).displayOn(gc, buffer, pen, brush);
                }
            }
            if(tx1 != null) { tx1.displayOn(gc,buffer,pen,brush); }
            if(this.hasTolerance()) {m_tolerance.displayOn(gc, buffer, pen, brush); }
        }
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
            GraphicsPen pen = this.drawingPen(gc);
            GbBrush brush = this.drawingBrush(gc);
            displayOn(gc, buffer, pen, brush);
        }
        /// <summary>
        /// Rendering.
        /// Add string and geometry of DimTextUnit to vertex array and index array of MeshData.
        /// </summary>
        /// <param name="rc"></param>
        /// GlRenderingContext pointer.
        /// <param name="buffer"></param>
        /// GbGraphicsWork pointer of buffer
        /// <param name="pen"></param>
        /// GraphicsPen.
        /// <param name="enableBreak"></param>
        /// Option of line-break.
        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            GbDimText p1 = this.m_text;
            Ge3dPolyline ge3dPolyline = this.m_polygon;
            if (ge3dPolyline != null)
            {
                if (this.m_text.gap < 0.0 || this.m_tolerance.display == DimTol_Flag.Basic){
                    ((GeCurve)ge3dPolyline).renderEdge(rc, buffer, pen, enableBreak);
                }
            }
            if (p1 != null){p1.renderEdge(rc, buffer, pen, enableBreak);}
            if (this.hasTolerance()){((GbDimTextEntity)this.m_tolerance).renderEdge(rc, buffer, pen, enableBreak);}
        }

        public override void transformBy(Ge2dMatrix m){
            m_position.transformBy(m);
            m_center.transformBy(m);

            GbDimText tx = m_text;
            if (tx != null){tx.transformBy(m); }
            GbDimTolerance tol = m_tolerance;
            if (tol != null) { ((GbDimTextEntity)tol).transformBy(m); }
            Ge3dPolyline bound = m_polygon;
            if (bound != null){bound.transformBy(m); }
        }

        public override void transformBy(Ge3dMatrix m){
            m_position.transformBy(m);
            m_center.transformBy(m);

            GbDimText tx = m_text;
            if (tx != null){tx.transformBy(m); }
            GbDimTolerance tol = m_tolerance;
            if (tol != null) { ((GbDimTextEntity)tol).transformBy(m); }
            Ge3dPolyline bound = m_polygon;
            if (bound != null) { bound.transformBy(m); }
        }

        public override void translateBy(ref Ge2dPoint v){
            m_position.translateBy(ref v);
            m_center.translateBy(ref v);

            GbDimText tx = m_text;
            if (tx != null){ tx.translateBy(ref v); }
            GbDimTolerance tol = m_tolerance;
            if (tol != null) { ((GbDimTextEntity)tol).translateBy(ref v); }
            Ge3dPolyline bound = m_polygon;
            if (bound != null) { bound.translateBy(ref v); }
        }

        public override void translateBy(ref Ge3dPoint v){
            m_position.translateBy(ref v);
            m_center.translateBy(ref v);

            GbDimText tx = m_text;
            if (tx != null) { tx.translateBy(ref v); }
            GbDimTolerance tol = m_tolerance;
            if (tol != null) { ((GbDimTextEntity)tol).translateBy(ref v); }
            Ge3dPolyline bound = m_polygon;
            if (bound != null) { bound.translateBy(ref v); }
        }

        public override void scaleBy(ref Ge3dPoint p){
            // Same parts as the 2D overload: position, centre, text, tolerance and frame.
            m_position.scaleBy(ref p);
            m_center.scaleBy(ref p);
            if (m_text != null) { m_text.scaleBy(ref p); }
            if (m_tolerance != null) { ((GbDimTextEntity)m_tolerance).scaleBy(ref p); }
            if (m_polygon != null) { m_polygon.scaleBy(ref p); }
        }
        public override void scaleBy(ref Ge2dPoint p){
            m_position.scaleBy(ref p);
            m_center.scaleBy(ref p);

            GbDimText tx  = m_text;
            if (tx != null) { tx.scaleBy(ref p); }
            GbDimTolerance tol = m_tolerance;
            if (tol != null) { ((GbDimTextEntity)tol).scaleBy(ref p); }
            Ge3dPolyline bound = m_polygon;
            if (bound != null) { bound.scaleBy(ref p); }
        }

        public override void writeObject(ObjectWriter writer){
            base.writeObject(writer);
            // This leading 0 is read and discarded by readObject. The fields that follow must be
            // written in the same order as readObject reads them.
            writer.write7BitEncodedInt(0);
            writer.write((m_text!=null));
            if (m_text != null){writer.write((IArchivable)m_text);}
            // The tolerance is stored only when hasTolerance holds. A tolerance without text l is
            // therefore not saved.
            writer.write(hasTolerance());
            if(hasTolerance()){ writer.write((IArchivable)m_tolerance); }
            writer.write((m_polygon!=null));
            if(m_polygon != null){writer.write((IArchivable)m_polygon); }
            m_position.writeTo(writer.writer);
            m_center.writeTo(writer.writer);
            m_angle.writeTo(writer.writer);
            // The alignment is stored as one byte.
            writer.write((byte)m_align);
        }

        public override void readObject(ObjectReader reader){
            base.readObject(reader);
            reader.read7BitEncodedInt();
            // A part whose flag is false keeps its current value. It is not reset to null.
            if(reader.readBoolean()) { m_text = (GbDimText)reader.read(); }
            if (reader.readBoolean()) { m_tolerance = (GbDimTolerance)reader.read(); }
            if (reader.readBoolean()) { m_polygon = (Ge3dPolyline)reader.read(); }
            m_position.readFrom(reader.reader);
            m_center.readFrom(reader.reader);
            m_angle.readFrom(reader.reader);
            m_align = (TextAlign)reader.readByte();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer){ 
            GbDimText tx1 = this.m_text;
            Ge3dPolyline ge3dPolyline = this.m_polygon;
            if (ge3dPolyline != null)
            {
                // The frame lines are added only for a negative gap.
                if (this.m_text.gap < 0.0) { ((GeCurve)ge3dPolyline).setSGLines(rc, buffer); }
            }
            if(tx1 != null) { tx1.setSGLines(rc, buffer); }
            if (this.hasTolerance()) { ((GbDimTextEntity)this.m_tolerance).setSGLines(rc, buffer);}
            return true;
        }
    }
}
