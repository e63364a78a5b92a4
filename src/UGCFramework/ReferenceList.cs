/*
 * Pools objects of one IReference type in a queue guarded by a lock, with counters that track use.
 * Acquire takes from the queue or, when it is empty, creates a new object; Release puts one back;
 * Add and Remove grow or shrink the queue directly. Counters change through Interlocked outside
 * the lock, so values read together may briefly disagree with each other and with the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace UGCFramework
{
    public sealed class ReferenceList
    {
        private readonly Queue<IReference> m_References;
        private readonly Type m_ReferenceType;

        private int m_UsingReferenceCount;
        private int m_AcquireReferenceCount;
        private int m_ReleaseReferenceCount;
        private int m_AddReferenceCount;
        private int m_RemoveReferenceCount;

        /// <summary>
        /// 初始化参考引用集合的新实例。
        /// </summary>
        /// <param name="referenceType">参考引用类型。</param>
        public ReferenceList(Type referenceType)
        {
            // referenceType is stored as given; the non-generic Acquire and Add build it with
            // Activator.CreateInstance and cast to IReference, so it needs a public parameterless
            // constructor and must implement IReference.
            m_References = new Queue<IReference>();
            m_ReferenceType = referenceType;
            m_UsingReferenceCount = 0;
            m_AcquireReferenceCount = 0;
            m_ReleaseReferenceCount = 0;
            m_AddReferenceCount = 0;
            m_RemoveReferenceCount = 0;
        }

        /// <summary>
        /// 获取引用类型。
        /// </summary>
        public Type ReferenceType
        {
            get
            {
                return m_ReferenceType;
            }
        }

        /// <summary>
        /// 获取正在使用引用的数量。
        /// </summary>
        public int UsingReferenceCount
        {
            get
            {
                // UsingReferenceCount equals acquires minus releases. Example: Add(3), two
                // Acquires and one Release give Add 3, Acquire 2, Release 1, Using 1, with two
                // objects still queued.
                return m_UsingReferenceCount;
            }
        }

        /// <summary>
        /// 获取获取引用的数量。
        /// </summary>
        public int AcquireReferenceCount
        {
            get
            {
                return m_AcquireReferenceCount;
            }
        }

        /// <summary>
        /// 获取归还引用的数量。
        /// </summary>
        public int ReleaseReferenceCount
        {
            get
            {
                return m_ReleaseReferenceCount;
            }
        }

        /// <summary>
        /// 获取增加引用的数量。
        /// </summary>
        public int AddReferenceCount
        {
            get
            {
                return m_AddReferenceCount;
            }
        }

        /// <summary>
        /// 获取移除引用的数量。
        /// </summary>
        public int RemoveReferenceCount
        {
            get
            {
                return m_RemoveReferenceCount;
            }
        }

        /// <summary>
        /// 从对象池中获取指定引用类型的对象。
        /// </summary>
        /// <typeparam name="T">要获取的对象类型。</typeparam>
        /// <returns>指定引用类型的对象。</returns>
        public T Acquire<T>() where T : class, IReference, new()
        {
            // T must be exactly the pooled type; a subclass or base type also throws here.
            if (typeof(T) != m_ReferenceType)
            {
                throw new Exception();
            }

            // Counted before the queue is checked, so a newly created object still counts as
            // acquired and in use.
            Interlocked.Increment(ref m_UsingReferenceCount);
            Interlocked.Increment(ref m_AcquireReferenceCount);
            lock (m_References)
            {
                if (m_References.Count > 0)
                {
                    return (T)m_References.Dequeue();
                }
            }

            // An object made because the queue was empty also counts as added, so
            // AddReferenceCount covers both Add calls and these.
            Interlocked.Increment(ref m_AddReferenceCount);
            return new T();
        }

        /// <summary>
        /// 从对象池中获取引用。
        /// </summary>
        /// <returns>要获取的引用。</returns>
        public IReference Acquire()
        {
            Interlocked.Increment(ref m_UsingReferenceCount);
            Interlocked.Increment(ref m_AcquireReferenceCount);
            lock (m_References)
            {
                if (m_References.Count > 0)
                {
                    return m_References.Dequeue();
                }
            }

            Interlocked.Increment(ref m_AddReferenceCount);
            return (IReference)Activator.CreateInstance(m_ReferenceType);
        }

        /// <summary>
        /// 释放引用。
        /// </summary>
        /// <param name="reference">要释放的引用。</param>
        public void Release(IReference reference)
        {
            lock (m_References)
            {
                // Queue.Contains walks the whole queue, so each release costs time in proportion
                // to the pooled count; it catches only a second release of an object still sitting
                // in the queue.
                if (m_References.Contains(reference))
                {
                    throw new FrameworkException("The reference has been released.");
                }

                // The object's type is not checked here, so anything implementing IReference is
                // queued.
                m_References.Enqueue(reference);
            }

            Interlocked.Increment(ref m_ReleaseReferenceCount);
            Interlocked.Decrement(ref m_UsingReferenceCount);
        }

        /// <summary>
        /// 向引用池中追加指定数量的引用。
        /// </summary>
        /// <typeparam name="T">要追加的引用类型。</typeparam>
        /// <param name="count">要追加的数量。</param>
        public void Add<T>(int count) where T : class, IReference, new()
        {
            // Unlike Acquire<T>, a wrong type here throws FrameworkException.
            if (typeof(T) != m_ReferenceType)
            {
                throw new FrameworkException("Type is invalid.");
            }

            lock (m_References)
            {
                // Pre-filled objects count as added but not as acquired, so they leave
                // UsingReferenceCount unchanged.
                Interlocked.Add(ref m_AddReferenceCount, count);
                while (count-- > 0)
                {
                    m_References.Enqueue(new T());
                }
            }
        }

        /// <summary>
        /// 向引用池中追加指定数量的引用。
        /// </summary>
        /// <param name="count">要追加的数量。</param>
        public void Add(int count)
        {
            lock (m_References)
            {
                Interlocked.Add(ref m_AddReferenceCount, count);
                while (count-- > 0)
                {
                    m_References.Enqueue((IReference)Activator.CreateInstance(m_ReferenceType));
                }
            }
        }

        /// <summary>
        /// 从引用池中移除指定数量的引用。
        /// </summary>
        /// <param name="count">要移除的数量。</param>
        public void Remove(int count)
        {
            lock (m_References)
            {
                // Asking for more than is queued removes only what is there: Remove(10) with 4
                // queued removes 4 and adds 4 to the count.
                if (count > m_References.Count)
                {
                    count = m_References.Count;
                }

                m_RemoveReferenceCount += count;
                while (count-- > 0)
                {
                    m_References.Dequeue();
                }
            }
        }

        /// <summary>
        /// 从引用池中移除所有的引用。
        /// </summary>
        public void RemoveAll()
        {
            lock (m_References)
            {
                // Only queued objects are counted as removed; objects out on loan are untouched
                // and can still be released back.
                m_RemoveReferenceCount += m_References.Count;
                m_References.Clear();
            }
        }
    }
}
