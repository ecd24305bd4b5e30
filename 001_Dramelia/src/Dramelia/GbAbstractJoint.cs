/*
 * Holds the shared state of parametric joints, which is a default value with optional lower and
 * upper limits, and drives timed playback of one GbAnimateElement. initAnimate stores the element
 * and the start tick and sets the starting pose. doAnimate, called repeatedly afterwards, turns
 * the elapsed milliseconds into a 0..1 parameter through animateParameter and passes it to
 * setAnimateAlpha, which subclasses override. isAnimateFinish reports when a non-repeating step
 * has run out, and stopAnimate clears the playback state. Subclasses supply the joint transform
 * through the abstract getJointMatrix overload.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;
using System.Reflection;
using Dramelia.StPL;
using static Module1;

namespace Dramelia
{
    // 参数化物体编辑操作基类
    [DefaultMember("Item")]
    public abstract class GbAbstractJoint : GbLinkedComposite
    {
        protected double m_defaultValue;
        protected double m_lowerLimit;
        protected double m_upperLimit;
        protected bool m_enableLower;
        protected bool m_enableUpper;
        protected bool m_isAnimate; // 设置动画
        protected bool m_isPlayAnimation; // 播放动画
        /// <summary>
        /// A non-zero handle makes isPlayAnimation report true even while m_isPlayAnimation is
        /// false. removeSGAnimate is what clears it.
        /// </summary>
        protected IntPtr m_sgAnimate;

        /// <summary>
        /// Subclasses compute the joint transform for the projection and incoming matrix. The
        /// two-argument overload calls this with factor 1.0.
        /// </summary>
        public abstract Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m, double factor);

        public new GbAbstractJoint copy()
        {
            return (GbAbstractJoint)Clone();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares m_animateElement and every
        /// other reference field with this joint.
        /// </summary>
        public new GbAbstractJoint clone()
        {
            return (GbAbstractJoint)MemberwiseClone();
        }

        public GbAbstractJoint()
        {
            try
            {
                m_isAnimate = false;
                m_isPlayAnimation = false;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isJoint()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isParametric()
        {
            return true;
        }

        /// <summary>
        /// In this class the getter always returns false and the setter discards the value.
        /// initAnimate therefore starts playback only on subclasses that override this property.
        /// </summary>
        public virtual bool isAnimate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
            }
        }

        public bool isPlayAnimation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // A held scene-graph handle counts as playing regardless of the flag. doAnimate
                // checks only the flag, so a handle alone does not advance the pose.
                return m_sgAnimate != IntPtr.Zero || m_isPlayAnimation;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isPlayAnimation = value;
            }
        }

        /// <summary>
        /// Plain storage: nothing in this class clamps defaultValue to the limits or checks that
        /// lowerLimit is not above upperLimit.
        /// </summary>
        public double defaultValue
        {
            get
            {
                return m_defaultValue;
            }

            set
            {
                m_defaultValue = value;
            }
        }

        public double lowerLimit
        {
            get
            {
                return m_lowerLimit;
            }

            set
            {
                m_lowerLimit = value;
            }
        }

        public double upperLimit
        {
            get
            {
                return m_upperLimit;
            }

            set
            {
                m_upperLimit = value;
            }
        }

        /// <summary>
        /// These flags say whether lowerLimit and upperLimit apply. Each setter stores its value
        /// independently of the other.
        /// </summary>
        public bool enableLower
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_enableLower;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_enableLower = value;
            }
        }

        public bool enableUpper
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_enableUpper;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_enableUpper = value;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool productJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            // Returning false means no joint matrix was multiplied into m. Overrides that apply a
            // transform return true.
            return false;
        }

        public virtual Ge3dMatrix getJointMatrix(GbProjection projection, Ge3dMatrix m)
        {
            return getJointMatrix(projection, m, 1.0);
        }

        /// <summary>
        /// Starts timed playback of one animation step: the clock starts now, the step's start
        /// time is its offset and times its length (ms). Only a joint set to animate plays.
        /// </summary>
        public virtual void initAnimate(string animationName, GbAnimateElement animateElement)
        {
            m_animateElement = animateElement;
            m_animateStart = Environment.TickCount;
            // Playback starts only when an element is given and isAnimate is true. If isAnimate is
            // false, the element is still stored, but doAnimate returns at once because the flag
            // stays false.
            m_isPlayAnimation = animateElement != null && isAnimate;
            // The starting alpha matches animateParameter at zero elapsed time: 0 for the positive
            // direction and 1 for the negative one.
            if (m_isPlayAnimation) setAnimateAlpha(animateElement.isPositiveDirection ? 0.0 : 1.0);
        }

        public virtual Ge3dMatrix getAnimateMatrix(double parameter)
        {
            return null;
        }

        /// <summary>
        /// Moves the joint to the pose for the time elapsed since initAnimate: 0 before the
        /// offset, then elapsed/times up to 1 (a repeating step starts again from 0), mirrored
        /// for the negative direction. Example: offset 500, length 2000, 1500 ms elapsed: 0.5.
        /// </summary>
        public virtual void doAnimate()
        {
            // The call does nothing unless initAnimate enabled playback with a non-null element.
            if (!m_isPlayAnimation || m_animateElement == null) return;
            setAnimateAlpha(animateParameter(Environment.TickCount - m_animateStart));
        }

        /// <summary>Ends playback; the joint returns to its stored value.</summary>
        public virtual void stopAnimate()
        {
            m_isPlayAnimation = false;
            m_animateElement = null;
        }

        /// <summary>Playback parameter 0..1 after elapsed milliseconds.</summary>
        public double animateParameter(int elapsed)
        {
            // The element's start time is an offset from the start tick. Example: offset 1000,
            // length 2000, elapsed 800 gives t = -200, which is clamped to 0.
            GbAnimateElement e = m_animateElement;
            if (e == null) return 0.0;
            double t = elapsed - e.startTime;
            // A zero or negative length jumps straight to the end value as soon as the offset has
            // passed.
            if (t < 0) t = 0.0;
            else if (e.times <= 0) t = 1.0;
            else
            {
                t /= e.times;
                // A repeating step keeps only the fractional part, so it restarts every length
                // milliseconds. Example: offset 500, length 2000, elapsed 5500 gives 5000/2000 =
                // 2.5, which becomes 0.5. A non-repeating step stops at 1.
                if (e.isRepeat) t -= Math.Floor(t);
                else if (t > 1.0) t = 1.0;
            }
            // The negative direction mirrors the value. Example: a non-repeating step past its end
            // has t = 1 and yields 0.
            return e.isPositiveDirection ? t : 1.0 - t;
        }

        /// <summary>Sets the playback rate getJointMatrix uses; joints without animation ignore it.</summary>
        protected virtual void setAnimateAlpha(double alpha)
        {
        }

        /// <summary>
        /// These hold the element being played and the Environment.TickCount value taken in
        /// initAnimate. All timing is in milliseconds from that tick.
        /// </summary>
        protected GbAnimateElement m_animateElement;
        protected int m_animateStart;

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isAnimateFinish()
        {
            GbAnimateElement e = m_animateElement;
            if (!isPlayAnimation || e == null) return true;
            // A repeating step never finishes while it plays. Example: offset 500 and length 2000
            // report finished once 2500 ms have elapsed since initAnimate.
            return !e.isRepeat && Environment.TickCount - m_animateStart >= e.startTime + e.times;
        }

        /// <summary>Drops the scene-graph animation handle.</summary>
        public virtual void removeSGAnimate()
        {
            m_sgAnimate = IntPtr.Zero;
        }
    }
}
