namespace CircularBuffers
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Shows the position, the fill level and the free space without expanding the raw storage
    /// array.
    /// </summary>
    [DebuggerDisplay("Start = {Start}; Length = {Count}; Free = {Free}")]
    internal class CircularBuffer<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T[] m_Array;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Start;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Length;

        /// <summary>
        /// Construct a buffer with the specified initial capacity.
        /// </summary>
        /// <param name="capacity">The capacity for this buffer.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="capacity"/> is non positive.
        /// </exception>
        public CircularBuffer(int capacity)
        {
            // A zero capacity would make every modulo by the array length divide by zero.
            if (capacity <= 0) throw new ArgumentOutOfRangeException("capacity", "capacity must be positive");
            m_Array = new T[capacity];
            m_Start = 0;
            m_Length = 0;
        }

        /// <summary>
        /// Construct a buffer using an existing array, where all elements are valid data.
        /// </summary>
        /// <param name="array">Array of pre-allocated elements.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is length 0.</exception>
        public CircularBuffer(T[] array)
        {
            if (array == null) throw new ArgumentNullException("array");
            // A zero-length array would make every modulo by the array length divide by zero.
            if (array.Length == 0) throw new ArgumentException("Array must have at least one element", "array");

            // The caller's array becomes the storage without copying, so later changes through
            // either reference are seen by the other.
            m_Array = array;
            m_Start = 0;
            // The whole array counts as valid data, so the buffer starts full and Free is 0.
            m_Length = array.Length;
        }

        /// <summary>
        /// Construct a buffer using the buffer and size information from an existing circular array.
        /// </summary>
        /// <param name="array">Array of pre-allocated elements.</param>
        /// <param name="count">The amount of valid data inside the array (<c>0</c> &lt;= <paramref name="count"/> &lt;= <c><paramref name="array"/>.Length</c>).</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is length 0.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is outside the range.</exception>
        public CircularBuffer(T[] array, int count)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (array.Length == 0) throw new ArgumentException("Array must have at least one element", "array");

            // A count of 0 is allowed and gives an empty buffer that starts at index 0.
            if (count < 0 || count > array.Length) throw new ArgumentOutOfRangeException("count", "Count must be within range of the array");
            m_Array = array;
            m_Start = 0;
            m_Length = count;
        }

        /// <summary>
        /// Construct a buffer using the buffer and size information from an existing circular array.
        /// </summary>
        /// <param name="array">Array of pre-allocated elements.</param>
        /// <param name="offset">First position in <paramref name="array"/> holding circular buffer data.</param>
        /// <param name="count">The amount of valid data inside the array (<c>0</c> &lt;= <paramref name="count"/> &lt;= <c><paramref name="array"/>.Length</c>).</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is length 0.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is outside the range.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> exceeds array boundaries.</exception>
        public CircularBuffer(T[] array, int offset, int count)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (array.Length == 0) throw new ArgumentException("Array must have at least one element", "array");

            if (count < 0 || count > array.Length) throw new ArgumentOutOfRangeException("count", "must be within range of the array");
            // offset only has to lie inside the array. offset + count may pass the end, in which
            // case the data wraps to index 0.
            if (offset < 0 || offset >= array.Length) throw new ArgumentOutOfRangeException("offset", "exceeds array boundaries");
            m_Array = array;
            m_Start = offset;
            m_Length = count;
        }

        /// <summary>
        /// Gets the start index of valid data in the buffer.
        /// </summary>
        /// <value>The current starting position of valid data in the buffer.</value>
        public int Start => m_Start;

        /// <summary>
        /// Gets the end index of valid data in the buffer.
        /// </summary>
        /// <value>The end position of valid data in the buffer.</value>
        public int End
        {
            // End equals Start both when the buffer is empty and when it is full. Use Count to
            // tell the two apart.
            get { return (m_Start + m_Length) % m_Array.Length; }
        }

        /// <summary>
        /// Gets the number of elements stored in the buffer.
        /// </summary>
        /// <value>The number of elements stored in the buffer.</value>
        public int Count => m_Length;

        /// <summary>
        /// Gets the number of free slots in the buffer.
        /// </summary>
        /// <value>The number of free slots for consumption in this buffer.</value>
        public int Free
        {
            get { return m_Array.Length - m_Length; }
        }

        /// <summary>
        /// Gets the total capacity of the buffer.
        /// </summary>
        public int Capacity => m_Array.Length;

        /// <summary>
        /// Given the caller's idea of a buffer position, return the buffer position.
        /// </summary>
        /// <param name="offset">The caller-relative index.</param>
        /// <returns>A buffer index.</returns>
        public int ToPhysicalIndex(int offset)
        {
            // offset is not range-checked. Offsets at or beyond Count map onto free slots, and
            // values past Capacity wrap around again.
            return (m_Start + offset) % m_Array.Length;
        }

        /// <summary>
        /// Gets the length of a contiguous free region in the buffer that is available for writing.
        /// </summary>
        /// <value>The length available for a contiguous write.</value>
        /// <remarks>
        /// Importantly, this <b>may be less than the number of writable elements</b>, as the free region may wrap
        /// around the end of the underlying array.
        /// </remarks>
        public int ContiguousTail
        {
            get
            {
                // Data already reaches or passes the array end, so the free slots lie between End
                // and Start with no break. For example, with capacity 8, Start 5 and length 4, End
                // is 1 and the free run is indexes 1 to 4, which is 8 - 4 = 4 slots.
                if (m_Start + m_Length >= m_Array.Length)
                    return m_Array.Length - m_Length;
                // Data does not reach the array end, so the free run goes from End to the array
                // end. With capacity 8, Start 2 and length 3, that is 8 - 2 - 3 = 3 slots (indexes
                // 5 to 7).
                return m_Array.Length - m_Start - m_Length;
            }
        }

        /// <summary>
        /// Gets the length of a contiguous region in the buffer that is available for reading.
        /// </summary>
        /// <value>The length available for contiguous read.</value>
        /// <remarks>
        /// Importantly, this <b>may be less than the number of elements available</b>. When the data wraps around the
        /// end of the underlying array, this returns the length from <see cref="Start"/> to the end of the array. After
        /// calling <see cref="Skip(int)"/> with this length, the next contiguous region can be obtained.
        /// </remarks>
        public int ContiguousHead
        {
            get
            {
                // Data touches or crosses the array end, so only Start through the last index can
                // be read in one block. With capacity 8, Start 6 and length 4, this returns 2.
                if (m_Start + m_Length >= m_Array.Length)
                    return m_Array.Length - m_Start;
                return m_Length;
            }
        }

        /// <summary>
        /// Gets the number of contiguous elements available for reading at an offset from the start of the buffer.
        /// </summary>
        /// <param name="offset">The offset from <see cref="Start"/>.</param>
        /// <returns>The number of contiguous elements from the offset.</returns>
        /// <remarks>
        /// The result may be less than the remaining elements when the data wraps around the end of the buffer.
        /// </remarks>
        public int GetContiguousCount(int offset)
        {
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "may not be negative");
            // An offset at or past the stored data has no readable elements.
            if (offset >= m_Length)
                return 0;

            // The physical index of the requested element. Using >= below also treats data that
            // ends exactly at the array end as running to that end, which gives the same count.
            int index = (m_Start + offset) % m_Array.Length;
            int remaining = m_Length - offset;

            // If the length to the buffer end is less than the required length, wrap around the buffer end.
            if (index + remaining >= m_Array.Length)
                return m_Array.Length - index;

            return remaining;

        }

        /// <summary>
        /// Consume from the buffer.
        /// </summary>
        /// <param name="length">The number of elements to consume.</param>
        public void Skip(int length)
        {
            if (length < 0 || length > m_Length)
                throw new ArgumentOutOfRangeException("length", "Cannot consume negative length, or more data than exists");
            // Start stays at the wrapped position even when the buffer becomes empty; only Clear
            // resets it to 0.
            m_Start = (m_Start + length) % m_Array.Length;
            m_Length -= length;
        }

        /// <summary>
        /// Produce into the buffer.
        /// </summary>
        /// <param name="length">The number of elements to produce.</param>
        public void Commit(int length)
        {
            if (length < 0 || length > m_Array.Length - m_Length)
                throw new ArgumentOutOfRangeException("length", "Cannot produce negative length, or exceed buffer free");
            // Only the count changes here. The caller must already have placed the elements at
            // End, for example through Storage and ContiguousTail.
            m_Length += length;
        }

        /// <summary>
        /// Discard data at the end of the buffer.
        /// </summary>
        /// <param name="length">The number of elements to discard.</param>
        /// <remarks>
        /// Calling this method removes the most recently produced elements of the buffer. The length must be less than
        /// the number of elements in the buffer.
        /// </remarks>
        public void Discard(int length)
        {
            // length must be strictly less than Count, so this can never empty the buffer; use
            // Clear for that. Start does not move, so End moves back by length.
            if (length < 0 || length >= m_Length)
                throw new ArgumentOutOfRangeException("length", "must be positive and not exceed the number of elements in the circular buffer");
            m_Length -= length;
        }

        /// <summary>
        /// Discards all data from the circular buffer.
        /// </summary>
        /// <remarks>
        /// This resets <see cref="Start"/> and <see cref="Count"/> to 0.
        /// </remarks>
        public void Clear()
        {
            m_Length = 0;
            // Resetting Start lets the next write use the whole array as one contiguous run.
            m_Start = 0;
        }

        /// <summary>
        /// Gets the underlying array.
        /// </summary>
        /// <value>The underlying circular array.</value>
        /// <remarks>
        /// Modifying elements of this array does <b>not</b> produce data, and does not account for the wrap around at
        /// the end of the buffer. Use the indexer to get and set a position relative to <see cref="Start"/>.
        /// </remarks>
        public T[] Storage => m_Array;

        /// <summary>
        /// Gets or sets a value of the buffer at a given offset.
        /// </summary>
        /// <param name="offset">The index from the start of the buffer to get or set.</param>
        /// <value>The element at the given index.</value>
        /// <remarks>
        /// Setting a value does not produce data.
        /// </remarks>
        public T this[int offset]
        {
            // The offset is taken modulo the array length and is not checked against Count.
            // Reading past Count returns stale slot contents.
            get { return m_Array[(m_Start + offset) % m_Array.Length]; }
            set { m_Array[(m_Start + offset) % m_Array.Length] = value; }
        }

        /// <summary>
        /// Writes the contents of the specified array into this buffer.
        /// </summary>
        /// <param name="array">Source array.</param>
        /// <returns>The number of elements written.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        public int Write(T[] array)
        {
            if (array == null) throw new ArgumentNullException("array");
            return WriteRange(array, 0, array.Length);
        }

        /// <summary>
        /// Write into the buffer. The method is non-blocking, and returns the number of elements actually written.
        /// </summary>
        /// <param name="array">The source array to copy data from.</param>
        /// <param name="offset">The offset into the source array.</param>
        /// <param name="count">The maximum number of elements to copy into this circular buffer.</param>
        /// <returns>The number of elements copied from the <paramref name="array"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> and <paramref name="count"/> overflow <paramref name="array"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        public int WriteRange(T[] array, int offset, int count)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (offset < 0) throw new ArgumentOutOfRangeException("offset", "may not be negative");
            if (count < 0) throw new ArgumentOutOfRangeException("count", "may not be negative");
            // Written as a subtraction so that offset + count cannot overflow int.
            if (offset > array.Length - count) throw new ArgumentException("Parameters exceed array boundary");

            // Nothing can be written when the buffer is full.
            if (m_Length == Capacity)
                return 0;
            if (count == 0)
                return 0;

            // If the data fits in the contiguous free region, do a block copy.
            if (count <= ContiguousTail)
            {
                // End must be read before Commit, which moves it.
                Array.Copy(array, offset, m_Array, End, count);
                Commit(count);
                return count;
            }

            // Data wraps around the ends of the buffer.
            count = Math.Min(Free, count);
            // ContiguousTail and End are read before Commit, so both copies see the same split.
            // With capacity 8, End 6 and 5 elements to write, 2 go to indexes 6 and 7 and 3 go to
            // index 0.
            Array.Copy(array, offset, m_Array, End, ContiguousTail);
            Array.Copy(array, offset + ContiguousTail, m_Array, 0, count - ContiguousTail);
            Commit(count);
            return count;
        }

        /// <summary>
        /// Copies all data of the specified circular buffer into this buffer.
        /// </summary>
        /// <param name="buffer">Source buffer.</param>
        /// <returns>The number of elements copied.</returns>
        /// <remarks>
        /// This method doesn't consume data from the source buffer.
        /// </remarks>
        public int ReadAllFrom(CircularBuffer<T> buffer)
        {
            return ReadFromRange(buffer, 0, buffer.Count);
        }

        /// <summary>
        /// Copies data of the specified circular buffer into this buffer.
        /// </summary>
        /// <param name="buffer">Source buffer.</param>
        /// <param name="count">Maximum number of elements to copy.</param>
        /// <returns>The number of elements copied.</returns>
        /// <remarks>
        /// This method doesn't consume data from the source buffer.
        /// </remarks>
        public int ReadFrom(CircularBuffer<T> buffer, int count)
        {
            return ReadFromRange(buffer, 0, count);
        }

        /// <summary>
        /// Copies data of the specified circular buffer into this buffer. The method is non-blocking, and returns the
        /// number of elements actually copied.
        /// </summary>
        /// <param name="buffer">The source circular buffer to copy data from.</param>
        /// <param name="offset">The offset from the start of the source buffer.</param>
        /// <param name="count">The maximum number of elements to copy.</param>
        /// <returns>The number of elements copied.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="buffer"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> and <paramref name="count"/> exceed the data in <paramref name="buffer"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> are negative.</exception>
        /// <remarks>
        /// This method doesn't consume data from the source buffer.
        /// </remarks>
        public int ReadFromRange(CircularBuffer<T> buffer, int offset, int count)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (offset < 0) throw new ArgumentOutOfRangeException("offset", "may not be negative");
            if (count < 0) throw new ArgumentOutOfRangeException("count", "may not be negative");
            // Written as a subtraction so that offset + count cannot overflow int.
            if (offset > buffer.Count - count) throw new ArgumentException("Parameters exceed buffer boundary");

            // Nothing can be written when this buffer is full.
            if (m_Length == Capacity) return 0;
            if (count == 0) return 0;

            // Position in the source buffer to copy from.
            int sourceIndex = (buffer.Start + offset) % buffer.Capacity;

            // However much remains.
            int remaining = Math.Min(Free, count);
            int total = remaining;

            // Copy in contiguous blocks until done.
            while (remaining > 0)
            {
                // Length of the source's contiguous run from sourceIndex. With source capacity 8,
                // sourceIndex 6 and remaining 5, only 2 elements (indexes 6 and 7) can be taken
                // before the source wraps to 0.
                int bufferAvailable = sourceIndex + remaining >= buffer.Capacity ? buffer.Capacity - sourceIndex : remaining;
                // The run is also limited by this buffer's free run at End. ContiguousTail is
                // re-read each pass because Commit moves End.
                int copyLength = Math.Min(remaining, ContiguousTail);

                // How much data that is both available and can fit in the target buffer?
                copyLength = Math.Min(copyLength, bufferAvailable);

                Array.Copy(buffer.Storage, sourceIndex, m_Array, End, copyLength);
                Commit(copyLength);
                remaining -= copyLength;
                // Advance through the source storage, wrapping at its capacity. The source's own
                // Start and Count are never changed.
                sourceIndex = (sourceIndex + copyLength) % buffer.Capacity;
            }

            // The loop only ends when remaining reaches 0. Each pass copies at least one element,
            // because this buffer is not full and the source run is non-empty. So total is always
            // min(Free, count) as computed before the loop.
            return total;
        }

        /// <summary>
        /// Write a value to the buffer.
        /// </summary>
        /// <param name="value">The value to store to the circular array.</param>
        /// <returns>1 if the value was written; 0 if the buffer is full.</returns>
        public int TryWriteItem(T value)
        {
            // A full buffer returns 0 instead of overwriting the oldest element.
            if (m_Length == Capacity) return 0;

            // Write and produce.
            m_Array[End] = value;
            Commit(1);
            return 1;
        }

        /// <summary>
        /// Reads and consumes a single value from the buffer.
        /// </summary>
        /// <returns>The next element of data in this buffer.</returns>
        /// <exception cref="InvalidOperationException">The buffer is empty.</exception>
        public T Dequeue()
        {
            if (m_Length == 0)
                throw new InvalidOperationException("Circular Buffer is empty");

            // Read the value before Skip advances Start past it.
            var value = m_Array[m_Start];
            Skip(1);
            return value;
        }

        /// <summary>
        /// Copy and consume data from this buffer into an array.
        /// </summary>
        /// <param name="array">The array to copy this data to.</param>
        /// <returns>The number of elements copied and consumed.</returns>
        public int Read(T[] array)
        {
            int read = ReadInto(array);
            // Copy first, then consume exactly what was copied. Read consumes no more than
            // ReadInto returned.
            Skip(read);
            return read;
        }

        /// <summary>
        /// Copy and consume data from this buffer into an array.
        /// </summary>
        /// <param name="array">The array to copy this data to.</param>
        /// <param name="offset">The offset to begin copying elements into the array.</param>
        /// <param name="count">The maximum number of elements to copy.</param>
        /// <returns>The number of elements copied and consumed.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> or <paramref name="count"/> is negative.</exception>
        /// <exception cref="ArgumentException"><paramref name="offset"/> and <paramref name="count"/> exceed length of <paramref name="array"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        public int ReadRange(T[] array, int offset, int count)
        {
            int read = ReadIntoRange(array, offset, count);
            // Consumption matches the number copied, so a short copy leaves the rest in the
            // buffer.
            Skip(read);
            return read;
        }

        /// <summary>
        /// Copies data from the buffer into the entire <paramref name="array"/> without consuming it.
        /// </summary>
        /// <param name="array">The target array to copy data into.</param>
        /// <returns>The number of elements copied into the <paramref name="array"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
        public int ReadInto(T[] array)
        {
            if (array == null) throw new ArgumentNullException("array");

            return ReadIntoRange(array, 0, array.Length);
        }

        /// <summary>
        /// Copies data from the buffer into an array. The method is non-blocking, and returns the number of elements
        /// actually copied. The data copied is not consumed.
        /// </summary>
        /// <param name="array">The target array to copy data into.</param>
        /// <param name="offset">The offset into the target array to copy data.</param>
        /// <param name="count">The maximum length to copy from this circular array.</param>
        /// <returns>The number of elements copied into the <paramref name="array"/>.</returns>
        public int ReadIntoRange(T[] array, int offset, int count)
        {
            if (array == null) throw new ArgumentNullException("array");
            // A zero count returns before the offset and count checks, so any offset is accepted
            // in that case.
            if (count == 0)
                return 0;
            if (offset < 0) throw new ArgumentOutOfRangeException("offset", "may not be negative");
            if (count < 0) throw new ArgumentOutOfRangeException("count", "may not be negative");
            if (offset > array.Length - count) throw new ArgumentException("Offset and count exceed boundary length");

            // Clamp available data - we cannot return more data than is in the buffer.
            int length = Math.Min(count, Count);

            // If the requested data is in the first contiguous region, do a simple block copy.
            if (ContiguousHead >= count)
            {
                Array.Copy(m_Array, Start, array, offset, length);
                return length;
            }

            // Otherwise do two piecewise copies around the end of the buffer.
            Array.Copy(m_Array, Start, array, offset, ContiguousHead);
            Array.Copy(m_Array, 0, array, offset + ContiguousHead, length - ContiguousHead);
            return length;
        }
    }
}
