// Stand-in for the engine's native containers (Unity.Collections): a NativeArray is a block of
// unmanaged memory of fixed length, freed by Dispose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public unsafe struct NativeArray<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        internal T* m_Buffer;
        private int m_Length;

        /// <summary>
        /// Allocator and options are ignored and the memory is always zeroed; Unity throws for
        /// Allocator.Invalid or None and leaves UninitializedMemory uncleared.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Length = length;
            // Always zeroed: uninitialised memory would make runs differ.
            m_Buffer = (T*)NativeMemory.AllocZeroed((nuint)Math.Max(1, length), (nuint)sizeof(T));
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            for (int i = 0; i < array.Length; i++) m_Buffer[i] = array[i];
        }

        public int Length => m_Length;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException();
                return m_Buffer[index];
            }
            set
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException();
                m_Buffer[index] = value;
            }
        }

        public T[] ToArray()
        {
            var r = new T[m_Length];
            for (int i = 0; i < m_Length; i++) r[i] = m_Buffer[i];
            return r;
        }

        public void Dispose()
        {
            if (m_Buffer != null) NativeMemory.Free(m_Buffer);
            m_Buffer = null;
            m_Length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a copy taken now, so later writes are not seen; Unity's enumerator reads
            // the live buffer.
            var copy = ToArray();
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void MemSet(void* destination, byte value, long size) =>
            new Span<byte>(destination, checked((int)size)).Fill(value);
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged => nativeArray.m_Buffer;
    }
}
