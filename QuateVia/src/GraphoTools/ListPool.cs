using System.Collections.Generic;

namespace GraphoTools
{
    /// <summary>
    /// A pool of reusable objects: Get hands out a pooled object or a new one, Release takes it
    /// back. Thread-safe.
    /// </summary>
    public class ObjPool<T> where T : class, new()
    {
        private readonly Stack<T> pool = new Stack<T>();

        public T Get()
        {
            lock (pool)
            {
                return pool.Count > 0 ? pool.Pop() : new T();
            }
        }

        public void Release(T obj)
        {
            lock (pool)
            {
                pool.Push(obj);
            }
        }

        /// <summary>
        /// Forgets every pooled object.
        /// </summary>
        public void ClearPool()
        {
            lock (pool)
            {
                pool.Clear();
            }
        }
    }

    /// <summary>
    /// Pooled lists, so often built short-lived lists are not allocated again each time. A
    /// released list is emptied.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly ObjPool<List<T>> objPool = new ObjPool<List<T>>();

        public static List<T> Get()
        {
            return objPool.Get();
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            objPool.Release(list);
        }

        public static ObjPool<List<T>> GetObjPool()
        {
            return objPool;
        }
    }
}
