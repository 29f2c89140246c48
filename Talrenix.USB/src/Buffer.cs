/*
 * Holds bytes in a fixed-size circular array: Push writes at Head, every Pop variant reads at
 * Tail, and both indices wrap through their property setters. One slot always stays unused, so
 * Head equal to Tail means empty and Free is one less than the room left in the array. Find
 * reports a marker's position counted from Tail, in the same units that Pop and PopLine(count)
 * consume. The timeout variants arm a one-shot timer whose callback only sets a flag, then poll
 * every 10 ms until enough data arrives or the flag trips.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Talrenix.USB
{
    sealed class Buffer : IDisposable
    {
        /// <summary>
        /// The usable size is one less than this, so the default buffer holds 4095 bytes.
        /// </summary>
        public const int DEFAULT_CAPACITY = 4096;

        private readonly byte[] data;
        /// <summary>
        /// Created disabled; SetTimeout arms it as a one-shot, and its callback only sets
        /// TimeExpired, which the waiting loops poll.
        /// </summary>
        private readonly Timer timer;

        private bool disposed = false;

        /// <summary>
        /// Head is the next slot to write and Tail the next slot to read. Volatile makes a thread
        /// polling Count see index updates made on another thread.
        /// </summary>
        private volatile int head, tail;

        private int Head
        {
            get
            {
                return head;
            }
            set
            {
                // Wrapping here lets callers write Head++ or Head += length without their own
                // modulo; with Capacity 8, Head 6 plus 4 becomes 2.
                head = value % Capacity;
            }
        }

        private int Tail
        {
            get
            {
                return tail;
            }
            set
            {
                tail = value % Capacity;
            }
        }

        private bool TimeExpired { get; set; }

        #region IBuffer

        public int Capacity => data.Length;
        public int Free => Capacity - 1 - Count;
        public int Count
        {
            get
            {
                // A negative difference means the data wraps past the array end; with Capacity 8,
                // Head 2 and Tail 6 give -4, corrected to 4 bytes.
                int count = Head - Tail;
                if (count < 0)
                {
                    count += Capacity;
                }
                return count;
            }
        }

        #endregion

        #region Constructor/Destructor

        public Buffer(int capacity = DEFAULT_CAPACITY)
        {
            data = new byte[capacity];
            timer = new Timer(o => { TimeExpired = true; }, null, -1, -1);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                timer.Dispose();
                disposed = true;
            }
        }

        #endregion

        #region Push

        public void Push(byte b)
        {
            // Full means Count equals Capacity - 1, because filling the last slot would make Head
            // equal Tail and read as empty.
            if (Free == 0)
            {
                throw new IOException("Buffer is full");
            }
            data[Head++] = b;
        }

        public void Push(byte[] b)
        {
            Push(b, b.Length);
        }

        public void Push(byte[] b, int length)
        {
            if (Free < length)
            {
                throw new IOException("Buffer is full");
            }
            // Splits the copy at the array end; with Capacity 8, Head 6 and length 4, two bytes go
            // to slots 6 and 7 and two go to slots 0 and 1.
            if (Head + length > Capacity)
            {
                int first = Capacity - Head;
                int second = length - first;
                Array.Copy(b, 0, data, Head, first);
                Array.Copy(b, first, data, 0, second);
            }
            else
            {
                Array.Copy(b, 0, data, Head, length);
            }
            Head += length;
        }

        #endregion

        #region Pop

        public byte Pop()
        {
            if (Count == 0)
            {
                throw new IOException("Buffer is empty");
            }

            // Tail++ reads the current slot, then the setter wraps the advanced index.
            return data[Tail++];
        }

        public void Pop(byte[] buffer, int index, int count)
        {
            if (Count < count)
            {
                throw new IOException("Not enough data in buffer");
            }

            if (Tail + count > Capacity)
            {
                int first = Capacity - Tail;
                int second = count - first;
                Array.Copy(data, Tail, buffer, index, first);
                Array.Copy(data, 0, buffer, index + first, second);
            }
            else
            {
                Array.Copy(data, Tail, buffer, index, count);
            }
            Tail += count;
        }

        public byte[] Pop(int count)
        {
            var b = new byte[count];
            Pop(b, 0, count);
            return b;
        }

        /// <summary>
        /// count includes the terminating byte, which is consumed but left out of the string; with
        /// "AB\n" buffered and count 3, as Find returns for the newline, the result is "AB".
        /// </summary>
        public string PopLine(int count)
        {
            if (Count < count)
            {
                throw new IOException("Not enough data in buffer");
            }

            string s;
            if (Tail + count > Capacity)
            {
                int first = Capacity - Tail;
                int second = count - first;
                // second is at least 1 on this path, so dropping one byte from the second piece
                // removes the terminator even when it sits alone at slot 0.
                s = Encoding.ASCII.GetString(data, Tail, first) + Encoding.ASCII.GetString(data, 0, second - 1);
            }
            else
            {
                s = Encoding.ASCII.GetString(data, Tail, count - 1);
            }
            Tail += count;
            return s;
        }

        #endregion

        public byte Peek()
        {
            if (Count == 0)
            {
                // An empty buffer yields 0 rather than an exception.
                return 0;
            }

            return data[Tail];
        }

        /// <summary>
        /// Returns the 1-based position counted from Tail, or 0 when the byte is absent; start
        /// skips that many leading bytes. Searching "AB\n" for a newline returns 3.
        /// </summary>
        public int Find(byte b, int start = 0)
        {
            // Count is read once, so bytes pushed during the scan are not searched.
            int count = Count;
            int current = 1 + start;
            int position = (Tail + start) % Capacity;
            while (current <= count)
            {
                if (data[position] == b)
                {
                    return current;
                }
                current++;
                position = (position + 1) % Capacity;
            }
            return 0;
        }

        public void Clear()
        {
            // Discards all unread bytes by moving the read index; the array contents are left as
            // they are.
            Tail = Head;
        }

        #region Timout

        private void SetTimeout(int timeout)
        {
            // The flag is cleared before re-arming, so an expiry left over from an earlier wait
            // does not end this one at once.
            TimeExpired = false;
            timer.Change(timeout, -1);
        }

        public string PopLine(char eol, int timeout)
        {
            SetTimeout(timeout);
            // count stays one past the bytes scanned so far. position is kept across polls, so
            // each wake resumes where the last scan stopped instead of rescanning.
            int count = 1;
            int position = Tail;
            bool found = false;
            while (!found)
            {
                // The flag is checked before each sleep and scan, so at least one 10 ms sleep
                // happens before the first scan.
                if (TimeExpired)
                {
                    string s;
                    // On timeout nothing is consumed: the scanned text goes into the message and
                    // into Data, and Tail stays put.
                    if (Tail + count > Capacity)
                    {
                        int first = Capacity - Tail;
                        int second = count - first;
                        s = Encoding.ASCII.GetString(data, Tail, first) + Encoding.ASCII.GetString(data, 0, second - 1);
                    }
                    else
                    {
                        s = Encoding.ASCII.GetString(data, Tail, count - 1);
                    }
                    var e = new TimeoutException($"No EOL after {count - 1} characters '{s}'")
                    {
                        Data =
                        {
                            { "Count", count - 1 },
                            { "Value", s }
                        }
                    };
                    throw e;
                }
                Thread.Sleep(10);

                // Stops at the first eol byte, leaving count as its 1-based position, or at Count
                // + 1 when the available data runs out.
                while (count <= Count)
                {
                    if (data[position] == (byte)eol)
                    {
                        found = true;
                        break;
                    }
                    count++;
                    position = (position + 1) % Capacity;
                }
            }

            string s2;
            if (Tail + count > Capacity)
            {
                int first = Capacity - Tail;
                int second = count - first;
                s2 = Encoding.ASCII.GetString(data, Tail, first) + Encoding.ASCII.GetString(data, 0, second - 1);
            }
            else
            {
                s2 = Encoding.ASCII.GetString(data, Tail, count - 1);
            }
            // The terminator is consumed along with the text.
            Tail += count;
            return s2;
        }

        public byte[] Pop(int count, int timeout)
        {
            SetTimeout(timeout);
            // Polls every 10 ms; a TimeoutException leaves the buffer untouched.
            while (Count < count)
            {
                if (TimeExpired)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(10);
            }

            return Pop(count);
        }

        public void Pop(byte[] buffer, int index, int count, int timeout)
        {
            SetTimeout(timeout);
            while (Count < count)
            {
                if (TimeExpired)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(10);
            }

            Pop(buffer, index, count);
        }

        #endregion
    }
}
