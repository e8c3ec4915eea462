using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ralrovio
{
    /// <summary>
    /// List-backed FIFO guarded by one monitor; Clear hands every remaining item to the remove
    /// callback before emptying.
    /// </summary>
    public class Queue<T>
    {
        #region CLASS Public Members

        /// <summary>
        /// Public so callers can share the same lock; Lock and Unlock take this object too.
        /// </summary>
        public object csQueueAccess;            // Critical section access

        #endregion


        #region CLASS Public Methods
        
        // Pop first element from queue
        public bool Pop(out T pck)
        {
            var bLockState = false;
            pck = default(T);

            // Enter and Exit are not in try/finally, so an exception between them would leave the
            // monitor held.
            Monitor.Enter(csQueueAccess);
            {
                if (queue.Count != 0)
                {
                    pck = queue.First();
                    // RemoveAt(0) shifts all remaining items, so each pop costs time proportional
                    // to the queue length.
                    queue.RemoveAt(0);

                    bLockState = true;
                }
            }
            Monitor.Exit(csQueueAccess);

            // false means the queue was empty and pck holds default(T).
            return bLockState;
        }
        

        // Push a new element in queue
        public bool Push(T pck)
        {
            var bLockState = false;
            Monitor.Enter(csQueueAccess);
            try
            {
                queue.Add(pck);
                bLockState = true;
            }
            catch (Exception)
            { }
            Monitor.Exit(csQueueAccess);

            return bLockState;
        }
        
        // Test if is empty
        public bool IsEmpty()
        {
            Monitor.Enter(csQueueAccess);
            bool bEmpty = (queue.Count == 0);
            Monitor.Exit(csQueueAccess);

            return bEmpty;
        }


        // Lock access
        public void Lock()
        {
            // Repeated Lock calls on the thread that holds the monitor enter it only once; another
            // thread waits for it. Unlock must run on the same thread that locked.
            if (!Monitor.IsEntered(csQueueAccess))
            {
                Monitor.Enter(csQueueAccess);
            }
        }

        // Unlock access
        public void Unlock()
        {
            if (Monitor.IsEntered(csQueueAccess))
            {
                Monitor.Exit(csQueueAccess);
            }
            // An extra Unlock, with nothing held, does nothing.
        }

        #endregion


        #region Private Attributes

        private List<T> queue;              // List containing queue elements
        private Action<T> onRemoveCallback; // Callback when an element is removed
                
        #endregion


        #region CLASS Constructor and Destructor

        // Constructor
        public Queue(Action<T> _onRemoveCallback)
        {
            onRemoveCallback = _onRemoveCallback;
            csQueueAccess = new object();  // Critical section access
            queue = new List<T>();         
        }

        // Destructor
        ~Queue()
        {
            // Runs on the finalizer thread and takes the lock, so items not yet popped still reach
            // the callback.
            Clear();
            csQueueAccess = null;
        }

        // Clear queue
        public void Clear()
        {
            Monitor.Enter(csQueueAccess);
            try
            {
                // A null callback means items are simply dropped.
                if (onRemoveCallback != null)
                {
                    foreach(T pck in queue)
                    {
                        onRemoveCallback(pck);
                    }
                }

                queue.Clear();
            }
            finally
            {
                Monitor.Exit(csQueueAccess);
            }
        }

        #endregion
    }
}
