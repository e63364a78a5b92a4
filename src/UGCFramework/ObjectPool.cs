/*
 * Keeps up to size reusable instances: one fast slot checked first, then an array of size − 1
 * slots, with the factory creating a new instance when every slot is empty. Acquire empties a slot
 * with Interlocked.CompareExchange so two threads cannot both take the same item. Release fills
 * the fast slot, else the first empty array slot, and drops the object when all are full.
 */
using System;
using System.Threading;

namespace UGCFramework
{
    public class ObjectPool<T> where T : class
    {

        private readonly ObjectPool<T>.Element[] _elements;

        private readonly ObjectPool<T>.Factory _factory;

        private T _firstItem;

        /// <summary>
        /// Default size is twice the processor count: on 8 cores, 16 items, one fast slot plus 15
        /// in the array.
        /// </summary>
        public ObjectPool(ObjectPool<T>.Factory factory)
            : this(factory, Environment.ProcessorCount * 2)
        {
        }

        public ObjectPool(ObjectPool<T>.Factory factory, int size)
        {
            // Size 1 leaves an empty array, so only the fast slot pools anything.
            if (size <= 0) throw new Exception("no");

            this._factory = factory;
            this._elements = new ObjectPool<T>.Element[size - 1];
        }

        private T CreateInstance()
        {
            return this._factory.Invoke();
        }

        public T Acquire()
        {
            var t = this._firstItem;
            // CompareExchange returns the slot's earlier value; if that is not t, another thread
            // took it first and the array is scanned instead.
            if (t == null || t != Interlocked.CompareExchange<T>(ref this._firstItem, default (T), t))
            {
                t = this.AcquireSlow();
            }

            return t;
        }

        public T AcquireSlow()
        {
            var elements = this._elements;
            for (int i = 0; i < elements.Length; i++)
            {
                var t = elements[i].Value;
                if (t != null && t == Interlocked.CompareExchange<T>(ref elements[i].Value, default (T), t))
                {
                    return t;
                }
            }

            return this.CreateInstance();
        }

        public void Release(T obj)
        {
            if (this._firstItem == null)
            {
                this._firstItem = obj;
            }
            else
            {
                this.ReleaseSlow(obj);
            }
        }

        public void ReleaseSlow(T obj)
        {
            var elements = this._elements;
            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i].Value == null)
                {
                    elements[i].Value = obj;
                    break;
                }
            }
        }

        public void Clear()
        {
        }

        public delegate T Factory();

        [System.Diagnostics.DebuggerDisplay("{Value,nq}")]
        private struct Element
        {
            internal T Value;
        }
    }
}
