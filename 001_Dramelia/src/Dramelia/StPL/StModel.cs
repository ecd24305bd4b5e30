/*
 * Provides a scoped monitor guard and an abstract observable model. Lock enters an object's
 * monitor when it is constructed and exits it on Dispose. StModel wraps changed, addDependent and
 * removeDependent in a using block around such a guard on itself. changed sends a DependentEvent
 * to each registered IDependentListener, and the listener set stays null while no listener is
 * registered. postCopy and Dispose(true) drop the listener set, so the model stops notifying its
 * former listeners.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Dramelia.StPL
{
    public class Lock : IDisposable
    {
        /// <summary>
        /// The object whose monitor this guard holds; null means there is nothing to release,
        /// either because null was passed in or because ownership moved to another Lock.
        /// </summary>
        private Object objectToLock;

        [SpecialName]
        private Lock Assign(Lock other)
        {
            return this;
        }

        /// <summary>
        /// Takes over the monitor the other guard already holds without entering it again; the
        /// source's field is cleared so only the new guard exits the monitor on Dispose.
        /// </summary>
        public Lock(Lock @lock)
        {
            objectToLock = @lock.objectToLock;
            @lock.objectToLock = null;
        }

        /// <summary>
        /// A null argument gives a guard that does nothing; otherwise the calling thread blocks
        /// until it owns the monitor.
        /// </summary>
        public Lock(Object obj)
        {
            this.objectToLock = obj;
            if (objectToLock != null) {
                System.Threading.Monitor.Enter(objectToLock);
            }
        }

        /// <summary>
        /// Must run on the thread that entered the monitor, because Monitor.Exit throws
        /// SynchronizationLockException when the calling thread does not own the lock.
        /// </summary>
        private void ReleaseLock()
        {
            if (objectToLock != null) {
                System.Threading.Monitor.Exit(objectToLock);
            }
            GC.SuppressFinalize(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool op_Implicit()
        {
            return false;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.ReleaseLock();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public abstract class StModel : StObject, IDisposable
    {
        /// <summary>
        /// Backing store for the dependents property; the methods below read and write through the
        /// virtual property, so an override can redirect where the set lives.
        /// </summary>
        private HashSet<IDependentListener> dependents_;

        public StModel Duplicate()
        {
            return (StModel)Clone();
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the same listener set reference
        /// until postCopy or breakDependents replaces it.
        /// </summary>
        public StModel clone()
        {
            return (StModel)MemberwiseClone();
        }

        protected StModel()
        {
        }

        private void ReleaseDependents()
        {
            this.breakDependents();
            dependents_ = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears only this copy's listener set, so listeners registered on the original are not
        /// notified by the copy, and the original keeps its own set.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();
            this.breakDependents();
            return this;
        }

        public void changed(DependentEvent evt)
        {
            // Holding this model's monitor makes notification wait for addDependent and
            // removeDependent running on other threads, and makes them wait for it.
            using (Lock lckSelf = new Lock(this))
            {
                var dependents = this.dependents;
                if (dependents != null)
                {
                    // Listeners run while this model's monitor is held. The monitor is reentrant,
                    // so a listener may add or remove dependents on the same thread; the loop runs
                    // over a copy of the set taken before any listener is called.
                    foreach (IDependentListener listener in new List<IDependentListener>(dependents))
                    {
                        listener.update(evt);
                    }
                }
            }
        }

        public void changed(Object aspect, Object parameter)
        {
            changed(new DependentEvent(this, aspect, parameter));
        }

        public void changed(Object aspect)
        {
            changed(new DependentEvent(this, aspect, null));
        }

        public virtual void changed()
        {
            changed(new DependentEvent(this, null, null));
        }

        public void addDependent(IDependentListener o)
        {
            using (Lock lckSelf = new Lock(this))
            {
                HashSet<IDependentListener> dependents = this.dependents;
                // The set is created lazily on the first add; HashSet ignores a listener that is
                // already present, so adding it twice still gives one notification per change.
                if (dependents == null)
                {
                    dependents = new HashSet<IDependentListener>();
                }
                dependents.Add(o);
                this.dependents = dependents;
            }
        }

        public void removeDependent(IDependentListener o)
        {
            using (Lock lckSelf = new Lock(this))
            {
                HashSet<IDependentListener> dependents = this.dependents;
                if (dependents != null && dependents.Contains(o))
                {
                    // A count below 2 means o is the only member, so the whole set is dropped to
                    // null instead of being left empty: {a} minus a gives null, while {a, b} minus
                    // a keeps {b}.
                    if (dependents.Count < 2)
                    {
                        this.dependents = null;
                    }
                    else
                    {
                        dependents.Remove(o);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike addDependent and removeDependent, this runs without taking the model's monitor.
        /// </summary>
        public void breakDependents()
        {
            dependents = null;
        }

        public virtual HashSet<IDependentListener> dependents
        {
            get {
                return dependents_;
            }
            set {
                dependents_ = value;
            }
        }

        /// <summary>
        /// Only the disposing path releases listeners; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.ReleaseDependents();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
