/*
 * Presents one seekable, readable and writable byte stream stored as a list of fixed-size chunks.
 * The first chunks are MemoryStreams, and later ones are temp files once inMemoryCount chunks
 * exist. A cursor made of a chunk index and a position within that chunk stands for the logical
 * position. Read, Write, Seek and SetLength move that cursor chunk by chunk and keep currentStream
 * seeked to it. streamLength and partialLength change together so the length equals (chunk count -
 * 1) * chunkSize + partialLength.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace extractor
{
    public class ChunkedStream : Stream
    {
        private bool isDisposed;
        public static readonly int DefaultChunkSize = 2097152;
        public static readonly int DefaultInMemoryCount = 4;
        /// <summary>
        /// Chunks that currently make up the stream, in order; chunk i holds logical bytes i *
        /// chunkSize up to (i + 1) * chunkSize. The constructor adds the first chunk and SetLength
        /// keeps at least one, so Last() is always valid.
        /// </summary>
        private readonly List<Stream> chunkStreams = new List<Stream>();
        /// <summary>
        /// Every chunk ever created, including ones SetLength has dropped from chunkStreams, so
        /// Dispose can release them all.
        /// </summary>
        private readonly List<Stream> allStreams = new List<Stream>();
        private readonly List<string> tempFiles = new List<string>();
        private readonly byte[] junkBuffer = new byte[4096];
        private long streamLength;
        /// <summary>
        /// Bytes used in the last chunk, from 0 up to chunkSize inclusive. When the last chunk is
        /// full this holds chunkSize, rather than an empty next chunk being opened.
        /// </summary>
        private int partialLength;
        /// <summary>
        /// blockPosition may equal chunkSize, meaning the end of that chunk, which is the same
        /// logical offset as position 0 of the next chunk.
        /// </summary>
        private int blockIndex;
        private int blockPosition;
        private Stream currentStream;
        /// <summary>
        /// Replaceable factory for temp file paths; it is static, so every instance shares it.
        /// </summary>
        public static Func<string> GetTempFileName = () => Path.GetTempFileName();
        private readonly int inMemoryCount;
        private readonly int chunkSize;
        public override bool CanRead
        {
            get
            {
                CheckDisposed();
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                CheckDisposed();
                return true;
            }
        }
        public override bool CanWrite
        {
            get
            {
                CheckDisposed();
                return true;
            }
        }

        public override long Length
        {
            get
            {
                CheckDisposed();
                return streamLength;
            }
        }

        public override long Position
        {
            get
            {
                CheckDisposed();
                return GetStreamOffset(blockIndex, blockPosition);
            }
            // Setting the position can grow the stream, since a Seek from Begin past the end calls
            // SetLength.
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override void Flush()
        {
            // After disposal Flush does nothing instead of throwing.
            if (isDisposed) return;
            if (0 < chunkStreams.Count)
            {
                foreach (var stream in chunkStreams)
                {
                    stream.Flush();
                }
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckDisposed();
            if (origin == SeekOrigin.Begin)
            {
                // Seeking past the end extends the stream first, so the branch below then finds
                // offset equal to the length.
                if (offset > streamLength)
                    SetLength(offset);
                // The end is placed on the last chunk instead of being divided out. With chunkSize
                // 10 and length 20, GetBlockIndex(20) gives 2 but only chunks 0 and 1 exist, so
                // the cursor becomes chunk 1, position 10.
                if (offset == streamLength)
                {
                    blockIndex = chunkStreams.Count - 1;
                    blockPosition = partialLength;
                    currentStream = chunkStreams.Last();
                }
                else
                {
                    if (offset < 0)
                        throw new ArgumentOutOfRangeException("offset", "offset cannot be < 0");
                    blockIndex = GetBlockIndex(offset);
                    blockPosition = GetBlockPosition(offset);
                    currentStream = chunkStreams[blockIndex];
                }

                currentStream.Seek(blockPosition, SeekOrigin.Begin);
                return offset;
            }

            if (origin == SeekOrigin.End)
            {
                // End moves the cursor to the end of the stream, then offset is applied as a
                // relative step, the same as for Current.
                blockIndex = chunkStreams.Count - 1;
                blockPosition = partialLength;
                currentStream = chunkStreams.Last();
            }

            // Growing before the walk gives the forward steps chunks to move into; a relative seek
            // 5 bytes past a length of 20 first makes the length 25.
            var position = GetStreamOffset(blockIndex, blockPosition) + offset;
            if (position > streamLength)
                SetLength(position);
            long delta = offset;
            long remaining = Math.Abs(delta);
            while (remaining != 0)
            {
                if (delta > 0)
                {
                    // Takes what is left in the current chunk, starting the next chunk when this
                    // one is full. With chunkSize 10 at chunk 0 position 7, a delta of 5 moves 3
                    // to position 10, hops to chunk 1 position 0, and then moves 2 to position 2.
                    var adjust = chunkSize - blockPosition;
                    if (adjust == 0) { adjust = chunkSize; blockPosition = 0; blockIndex++; }
                    int forward = (int)Math.Min(remaining, adjust);
                    blockPosition += forward;
                    remaining -= forward;
                    // No hop on the last chunk, so the end of the stream stays at position
                    // chunkSize of that chunk.
                    if (blockPosition == chunkSize && blockIndex < chunkStreams.Count - 1)
                    {
                        blockPosition = 0;
                        blockIndex++;
                    }
                }
                else if (delta < 0)
                {
                    // At position 0 of any chunk but the first, the cursor is re-expressed as
                    // position chunkSize of the previous chunk. With chunkSize 10 at chunk 2
                    // position 5, a delta of -5 ends at chunk 1 position 10, which is offset 20.
                    int backward = (int)Math.Min(remaining, blockPosition);
                    blockPosition -= backward;
                    remaining -= backward;
                    if (blockPosition == 0 && blockIndex > 0)
                    {
                        blockPosition = chunkSize;
                        blockIndex--;
                    }
                }
            }

            currentStream = chunkStreams[blockIndex];
            currentStream.Seek(blockPosition, SeekOrigin.Begin);
            return GetStreamOffset(blockIndex, blockPosition);
        }

        public override void SetLength(long value)
        {
            CheckDisposed();
            // store position
            int oldBlockIndex = blockIndex;
            int oldBlockPosition = blockPosition;
            Stream oldStream = currentStream;

            var difference = value - streamLength;
            if (difference > 0)
            {
                // Growth fills the last chunk up to chunkSize and then appends chunks, leaving the
                // cursor where it is. With chunkSize 10 and length 7, SetLength(25) adds 3 to the
                // last chunk, then a full chunk of 10, then a chunk of 5, so partialLength ends at
                // 5.
                Stream stream = chunkStreams.Last();
                int grow = (int)Math.Min(difference, chunkSize - partialLength);
                if (grow > 0)
                {
                    partialLength += grow;
                    streamLength += grow;
                    difference -= grow;
                    stream.SetLength(partialLength);
                }
                while (difference > 0)
                {
                    stream = AppendNew();
                    var newChunkLength = (int)Math.Min(chunkSize, difference);
                    stream.SetLength(newChunkLength);
                    difference -= newChunkLength;
                    streamLength += newChunkLength;
                    partialLength = newChunkLength;
                }
            }
            else if (difference < 0)
            {
                // Shrinking trims the last chunk. When that chunk empties and others remain, it
                // leaves chunkStreams but stays in allStreams until Dispose, and the previous
                // chunk, already full, becomes the last.
                difference = -difference;
                while (difference > 0)
                {
                    Stream stream = chunkStreams.Last();
                    var shrink = (int)Math.Min(difference, partialLength);
                    partialLength -= shrink;
                    streamLength -= shrink;
                    difference -= shrink;
                    if (partialLength == 0 && chunkStreams.Count > 1)
                    {
                        partialLength = chunkSize;
                        chunkStreams.RemoveAt(chunkStreams.Count - 1);
                        Stream removedStream = stream;
                        stream = chunkStreams.Last();
                        // A cursor on the dropped chunk moves to the end of the new last chunk.
                        if (removedStream == currentStream)
                        {
                            currentStream = stream;
                            blockIndex = chunkStreams.Count - 1;
                            blockPosition = partialLength;
                        }
                    }
                    else
                    {
                        stream.SetLength(partialLength);
                        if (currentStream == stream)
                        {
                            // A cursor past the new end of the last chunk is clamped to that end.
                            if (blockPosition > partialLength)
                            {
                                blockPosition = partialLength;
                            }
                        }
                    }
                }
            }

            // restore position
            if (oldBlockIndex != blockIndex || oldBlockPosition != blockPosition || oldStream != currentStream)
            {
                // Only the chunk's own position is synced; a cursor that shrinking moved keeps its
                // new place.
                currentStream.Seek(blockPosition, SeekOrigin.Begin);
            }            
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckDisposed();
            int sourceReadOffset = offset;
            int dataRead = 0;
            while (count > 0)
            {
                int toRead;
                // In the last chunk only partialLength bytes are data, so reading stops at the
                // logical end; earlier chunks are read up to chunkSize.
                if (blockIndex == chunkStreams.Count - 1)
                {
                    toRead = Math.Min(count, partialLength - blockPosition);
                    if (toRead == 0)
                    {
                        break;
                    }
                }
                else
                {
                    toRead = Math.Min(count, chunkSize - blockPosition);
                }
                // For a non-last chunk, toRead is 0 when the cursor sits at position chunkSize,
                // and the step below moves on to the next chunk. A short read from the chunk just
                // loops again.
                if (toRead > 0)
                {
                    toRead = currentStream.Read(buffer, sourceReadOffset, toRead);
                    sourceReadOffset += toRead;
                    count -= toRead;
                    blockPosition += toRead;
                    dataRead += toRead;
                }
                if (blockIndex == chunkStreams.Count - 1 && blockPosition == partialLength)
                {
                    break;
                }
                if (blockPosition == chunkSize)
                {
                    blockIndex++;
                    blockPosition = 0;
                    currentStream = chunkStreams[blockIndex];
                    currentStream.Seek(0, SeekOrigin.Begin);
                }
            }
            return dataRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckDisposed();
            int sourceWriteOffset = offset;
            while (count > 0)
            {
                // Each pass writes at most up to the end of the current chunk. At position
                // chunkSize the cursor moves into the next chunk, or a new chunk is appended.
                int chunkCount = Math.Min(count, chunkSize - blockPosition);
                if (chunkCount == 0)
                {
                    blockPosition = 0;
                    blockIndex++;
                    if (blockIndex < chunkStreams.Count)
                    {
                        currentStream = chunkStreams[blockIndex];
                        currentStream.Seek(0, SeekOrigin.Begin);
                    }
                    else
                    {
                        currentStream = AppendNew();
                        partialLength = 0;
                    }
                    chunkCount = Math.Min(count, chunkSize);
                }

                currentStream.Write(buffer, sourceWriteOffset, chunkCount);
                sourceWriteOffset += chunkCount;
                blockPosition += chunkCount;
                count -= chunkCount;
                // Only writes in the last chunk that pass partialLength extend the stream, so
                // overwriting earlier bytes keeps the length. With chunkSize 10, partialLength 7
                // and the cursor at the end, writing 5 bytes puts 3 in the last chunk, then
                // appends a chunk holding 2; the length grows by 5 and partialLength ends at 2.
                if (blockIndex == chunkStreams.Count - 1 && blockPosition > partialLength)
                {
                    streamLength += blockPosition - partialLength;
                    partialLength = blockPosition;
                }
            }
        }

        public ChunkedStream(int chunkSize, int inMemoryCount)
        {
            if (chunkSize < 1) throw new ArgumentOutOfRangeException("chunkSize", "chunkSize cannot be < 1");
            if (inMemoryCount < 1) throw new ArgumentOutOfRangeException("inMemoryCount", "inMemoryCount cannot be < 1");
            this.chunkSize = chunkSize;
            this.inMemoryCount = inMemoryCount;
            // The first chunk is always in memory, which keeps chunkStreams non-empty from the
            // start.
            this.currentStream = new MemoryStream(chunkSize);
            chunkStreams.Add(this.currentStream);
            allStreams.Add(this.currentStream);
        }

        public ChunkedStream(int chunkSize)
            : this(chunkSize, DefaultInMemoryCount)
        {
        }

        public ChunkedStream()
            : this(DefaultChunkSize, DefaultInMemoryCount)
        {
        }

        private int GetBlockIndex(long globalPosition)
        {
            return (int)(globalPosition / chunkSize);
        }

        private int GetBlockPosition(long globalPosition)
        {
            return (int)(globalPosition % chunkSize);
        }

        private long GetStreamOffset(int block, int blockPosition)
        {
            // The long cast happens before the multiply, so offsets past int range do not
            // overflow. For example, chunkSize 2097152 times block 1024 is 2^31.
            return (long)chunkSize * block + blockPosition;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // A second Dispose returns here. Chunks and temp files are released only when
                // disposing is true.
                if (isDisposed) return;
                isDisposed = true;
                foreach (var stream in allStreams)
                {
                    DisposeStream(stream);
                }
                foreach (string item in tempFiles)
                {
                    // Delete failures are swallowed so the remaining temp files are still tried.
                    try
                    {
                        File.Delete(item);
                    }
                    catch
                    {
                    }
                }
            }
        }
        private void CheckDisposed()
        {
            if (isDisposed) throw new ObjectDisposedException(string.Empty);
        }
        private void DisposeStream(Stream stream)
        {
            // File chunks have their first junkBuffer.Length bytes overwritten and are cut to zero
            // length before closing; memory chunks are only disposed.
            if (stream is FileStream)
            {
                // Clear temporary filecache (and occupied diskspace).
                stream.Seek(0L, SeekOrigin.Begin);
                stream.Write(junkBuffer, 0, junkBuffer.Length);
                stream.SetLength(0L);
            }
            stream.Dispose();
        }

        private Stream AppendNew()
        {
            Stream stream;
            // With inMemoryCount 4, chunks 0 to 3 are MemoryStreams and chunk 4 onward are temp
            // files. The count is taken from chunkStreams, so chunks dropped by SetLength free
            // room for memory chunks.
            if (chunkStreams.Count < inMemoryCount)
            {
                stream = new MemoryStream(chunkSize);
            }
            else
            {
                string tempFileName = GetTempFileName();
                // FileMode.Create truncates whatever file the factory returned, and FileShare.None
                // keeps it exclusive until disposal.
                stream = File.Open(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                tempFiles.Add(tempFileName);
            }
            chunkStreams.Add(stream);
            allStreams.Add(stream);
            return stream;
        }
    }
}
