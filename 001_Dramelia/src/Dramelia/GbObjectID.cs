/*
 * Links a GbObject to a numbered entry in a GbModel and keeps that model's registry in step.
 * Setting model unregisters the ID's number from the old model and registers the ID with the new
 * one. Disposing unregisters the number and clears the model, object and number. Equality looks
 * only at the number.
 */
using System;

namespace Dramelia
{
    public class GbObjectID : IEquatable<GbObjectID>, IDisposable
    {
        protected internal GbModel m_model;
        protected internal GbObject m_object;
        /// <summary>
        /// Holds -1 whenever the ID is not registered: after the parameterless constructor, after
        /// destroy, and after leaving an old model.
        /// </summary>
        protected internal int m_number;

        //Constructors
        protected internal GbObjectID(GbModel model, int number)
        {
            m_model = model;
            m_number = number;
        }

        protected internal GbObjectID()
        {
            m_model = null;
            m_number = -1;
        }

        /// <summary>
        /// Reached only through Dispose(true). The number is removed from the model before it is
        /// reset, because afterwards it would read -1.
        /// </summary>
        void destroy()
        {
            GbModel model = m_model;
            if (model != null)
            {
                model.removeObjectID(m_number);
            }

            m_object = null;
            m_number = -1;
            m_model = null;

            GC.SuppressFinalize(this);
        }

        // Properties

        public GbModel model
        {
            get { return m_model; }
            set
            {
                GbModel old = m_model;
                // Casting to object makes this a reference check, so assigning the same model
                // again does nothing.
                if ((object)old != (object)value)
                {
                    if (old != null)
                    {
                        old.removeObjectID(m_number);
                        // The number is reset so the ID does not carry its old number into the new
                        // model's addObjectID call.
                        m_number = -1;
                    }
                    m_model = value;
                    if (value != null)
                    {
                        // The increment and decrement around addObjectID return disableUidCount to
                        // its earlier value once the call returns.
                        value.disableUidCount++;
                        value.addObjectID(this);
                        value.disableUidCount--;
                    }
                }
            }
        }

        public GbObject Target
        {
            get { return m_object; }
            set { m_object = value; }
        }

        // Same as Target (callers use both names).
        public GbObject obj { get { return m_object; } set { m_object = value; } }

        public int number
        {
            get { return m_number; }
            set { m_number = value; }
        }

        //Operators
        public static bool operator ==(GbObjectID o1, GbObjectID o2)
        {
            // Two nulls are equal, and null never equals an instance. Otherwise only numbers
            // count, so IDs numbered 5 in two different models compare equal.
            if (ReferenceEquals(o1, null))
            {
                return ReferenceEquals(o2, null);
            }
            return o1.Equals(o2);
        }

        public static bool operator !=(GbObjectID o1, GbObjectID o2)
        {
            if (ReferenceEquals(o1, null))
                return !ReferenceEquals(o2, null);

            return !o1.Equals(o2);
        }

        public override bool Equals(object o)
        {
            GbObjectID o2 = o as GbObjectID;
            if (ReferenceEquals(o2, null)) return false;
            // Because o2 is typed GbObjectID, == dispatches to the virtual Equals(GbObjectID), so
            // overrides apply.
            return this == o2;
        }

        public virtual bool Equals(GbObjectID o)
        {
            if (ReferenceEquals(o, null)) return false;
            return m_number == o.m_number ? true : false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
