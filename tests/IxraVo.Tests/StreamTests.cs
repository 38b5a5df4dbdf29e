using System;
using System.IO;
using System.Text;
using System.Threading;
using PrireFen.IxraVo;
using Xunit;

namespace IxraVo.Tests
{
    /// <summary>
    /// The in-memory streams under the layers: the bidirectional pipe, the growing byte buffer,
    /// the IO stream's pipe ownership, the memory stream's chunks and the compound stream.
    /// </summary>
    public class StreamTests
    {
        const int WAIT = 10000;

        static byte[] Ascii(string text_)
        {
            return Encoding.ASCII.GetBytes(text_);
        }

        /// <summary>
        /// Runs read_ on its own thread and returns what it threw, or null; the thread must end
        /// within WAIT.
        /// </summary>
        static Exception Run(Action read_)
        {
            Exception error = null;
            Thread reader = new Thread(() => { try { read_(); } catch (Exception e) { error = e; } });
            reader.IsBackground = true;
            reader.Start();
            Assert.True(reader.Join(WAIT));
            return error;
        }

        // ---------------------------------------------------------------- I9 pipe

        [Fact]
        public void PipeSyncReadWaitsOnlyForItsTimeout()
        {
            IIxraVoIOPipe pipe = new IxraVoBidirectionalPipe();
            Exception error = Run(() => pipe.SyncRead(new byte[4], 0, 4, 200));
            Assert.Equal("Operation timed out", error.Message);
        }

        [Fact]
        public void BytesWrittenAfterAReadTimedOutGoToTheNextRead()
        {
            IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
            IIxraVoIOPipe reader = pipe;
            byte[] buffer = new byte[4];
            Assert.NotNull(Run(() => reader.SyncRead(buffer, 0, 4, 100)));

            pipe.OtherPipe.Write(Ascii("data"), 0, 4);
            int count = 0;
            Assert.Null(Run(() => count = reader.SyncRead(buffer, 0, 4, WAIT)));
            Assert.Equal("data", Encoding.ASCII.GetString(buffer, 0, count));
        }

        [Fact]
        public void CompleteEndsAPipeReadThatWaits()
        {
            IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
            ManualResetEvent done = new ManualResetEvent(false);
            IAsyncResult read = pipe.BeginRead(new byte[4], 0, 4, r => done.Set(), null);
            pipe.Complete();
            Assert.True(done.WaitOne(WAIT));
            Assert.Equal(0, pipe.EndRead(read));
        }

        // ---------------------------------------------------------------- I9 and I11: SetException

        /// <summary>
        /// A sync Read on stream_ waits; setException_ is called until the read ends, so the read
        /// is queued when it lands. Returns what the read threw.
        /// </summary>
        static Exception FailWaitingRead(Stream stream_, Action<Exception> setException_, Exception e_)
        {
            Exception error = null;
            Thread reader = new Thread(() => { try { stream_.Read(new byte[4], 0, 4); } catch (Exception e) { error = e; } });
            reader.IsBackground = true;
            reader.Start();
            for (int waited = 0; !reader.Join(20); waited += 20)
            {
                Assert.True(waited < WAIT);
                setException_(e_);
            }
            return error;
        }

        [Fact]
        public void SyncReadRethrowsTheExceptionSetOnTheStream()
        {
            IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
            IOException pipeError = new IOException("pipe failed");
            Assert.Same(pipeError, FailWaitingRead(pipe, pipe.SetException, pipeError));

            IxraVoCompoundStream compound = new IxraVoCompoundStream();
            IOException compoundError = new IOException("compound failed");
            Assert.Same(compoundError, FailWaitingRead(compound, compound.SetException, compoundError));
        }

        // ---------------------------------------------------------------- buffer

        [Fact]
        public void BufferStoresABlockLargerThanItsArray()
        {
            IxraVoBuffer buffer = new IxraVoBuffer();
            byte[] block = new byte[3 * buffer.GetBytes().Length];
            for (int i = 0; i < block.Length; i++) block[i] = (byte)i;
            buffer.Store(Ascii("head"), 0, 4);
            buffer.Store(block, 0, block.Length);

            byte[] stored = new byte[4 + block.Length];
            buffer.Retrieve(stored);
            Assert.Equal("head", Encoding.ASCII.GetString(stored, 0, 4));
            Assert.Equal(block, new ArraySegment<byte>(stored, 4, block.Length));
        }

        [Fact]
        public void BufferMadeFromPartOfAnArrayHoldsThatPart()
        {
            IxraVoBuffer buffer = new IxraVoBuffer(Ascii("abcdef"), 2, 3);
            byte[] held = new byte[buffer.Size];
            buffer.Retrieve(held);
            Assert.Equal("cde", Encoding.ASCII.GetString(held));
        }

        // ---------------------------------------------------------------- IO stream

        /// <summary>
        /// A pipe that counts how often it is disposed.
        /// </summary>
        class CountingPipe : IxraVoBidirectionalPipe
        {
            public int Disposed;

            protected override void Dispose(bool disposing_)
            {
                Disposed++;
                base.Dispose(disposing_);
            }
        }

        [Fact]
        public void AnAssignedIOStreamTakesOverThePipeItsSourceOwned()
        {
            CountingPipe pipe = new CountingPipe();
            IxraVoIOStream source = new IxraVoIOStream(pipe, true);
            IxraVoIOStream assigned = new IxraVoIOStream();
            assigned.Assign(source);

            source.Close();
            Assert.Equal(0, pipe.Disposed);
            assigned.Close();
            Assert.Equal(1, pipe.Disposed);
        }

        // ---------------------------------------------------------------- memory stream

        static string Chunk(IIxraVoUnderlyingByteRetrieval stream_)
        {
            byte[] data; int start, length;
            Assert.Equal(IxraVoChunkTypeEnum.LAST, stream_.RetrieveNextChunk(out data, out start, out length));
            return Encoding.ASCII.GetString(data, start, length);
        }

        [Fact]
        public void MemoryStreamOverACallersArrayGivesItsOwnBytes()
        {
            byte[] bytes = Ascii("abcdef");
            Assert.Equal("abcdef", Chunk(new IxraVoMemoryStream(bytes)));
            Assert.Equal("abcdef", Chunk(new IxraVoMemoryStream(bytes, false)));
            Assert.Equal("cde", Chunk(new IxraVoMemoryStream(bytes, 2, 3)));
            Assert.Equal("cde", Chunk(new IxraVoMemoryStream(bytes, 2, 3, false)));
            Assert.Equal("cde", Chunk(new IxraVoMemoryStream(bytes, 2, 3, true, true)));

            int start = 1;
            byte[] data = ((IIxraVoUnderlyingByteRetrieval)new IxraVoMemoryStream(bytes, 2, 3)).RetrieveData(ref start, 2);
            Assert.Equal("de", Encoding.ASCII.GetString(data, start, 2));
        }

        // ---------------------------------------------------------------- I11 compound stream

        [Fact]
        public void CompoundStreamReadWhileAnotherThreadWritesGetsEveryByteInOrder()
        {
            const int COUNT = 200000;
            byte[] bytes = new byte[COUNT];
            for (int i = 0; i < COUNT; i++) bytes[i] = (byte)(i % 251);
            // The writer and the reader race on the newest buffer, so three streams are run.
            for (int round = 0; round < 3; round++)
            {
                IxraVoCompoundStream stream = new IxraVoCompoundStream();
                Thread writer = new Thread(() =>
                {
                    for (int i = 0; i < COUNT; i++) stream.Write(bytes, i, 1);
                    stream.Complete();
                });
                writer.IsBackground = true;

                MemoryStream read = new MemoryStream();
                Exception error = Run(() =>
                {
                    writer.Start();
                    byte[] buffer = new byte[256];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) read.Write(buffer, 0, n);
                });
                Assert.Null(error);
                Assert.True(writer.Join(WAIT));
                Assert.Equal(bytes, read.ToArray());
            }
        }
    }
}
