/*
 * Sits between a caller and the next layer and passes connects and stream traffic through to it.
 * Along the way it records every byte written to and read from the next stream. The chunks are
 * copied into a synchronized queue as DataToServer and DataFromServer items, in the order they
 * occur. BeginConnect or SyncConnect creates a new XML file in the recording directory. Close
 * serializes the queued items into that file as a DataItem array, then closes the file and the
 * next connector. StreamProvider and Connector must be set before use, because stream and connect
 * calls go straight to them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace PrireFen.IxraVo
{
    #region IxraVoRecordingLayer
    /// <summary>
    /// Summary description for IxraVoRecordingLayer.
    /// </summary>
    public class IxraVoRecordingLayer : IxraVoAbstractLayer, IIxraVoConnector,
        IIxraVoIOStreamProvider
    {
        #region classes : DataItem, DataFromServer, DataToServer
        /// <summary>
        /// Base type of a recorded chunk. The XmlInclude attributes let XmlSerializer write and
        /// read both subclasses inside a DataItem array.
        /// </summary>
        [Serializable]
        [XmlInclude(typeof(DataFromServer))]
        [XmlInclude(typeof(DataToServer))]
        public class DataItem
        {
            protected byte[] m_data;
            public byte[] Data
            {
                get
                {
                    return m_data;
                }
                set
                {
                    m_data = value;
                }
            }
            public DataItem()
            {
            }
        }
        /// <summary>
        /// A chunk the caller wrote toward the next stream.
        /// </summary>
        [Serializable]
        public class DataToServer : DataItem
        {
            public DataToServer()
            {
            }
            public DataToServer(byte[] data_)
            {
                m_data = data_;
            }
        }
        /// <summary>
        /// A chunk returned by reads on the next stream.
        /// </summary>
        [Serializable]
        public class DataFromServer : DataItem
        {
            public DataFromServer()
            {
            }
            public DataFromServer(byte[] data_)
            {
                m_data = data_;
            }
        }
        #endregion
        protected RecordingStream m_recordingStream;

        /// <summary>
        /// The next layers, set through StreamProvider and Connector. All traffic and connect calls
        /// are forwarded to them.
        /// </summary>
        protected IxraVoAbstractStream m_nextStream;
        protected IIxraVoIOStreamProvider m_nextProvider;
        protected IIxraVoConnector m_nextConnector;

        /// <summary>
        /// The synchronized wrapper lets write calls and read completion callbacks enqueue
        /// concurrently.
        /// </summary>
        protected System.Collections.Queue m_queue =
            System.Collections.Queue.Synchronized(new System.Collections.Queue());

            
        /// <summary>
        /// Opened by SetupFile when connecting, then written and closed by Close. It is null before
        /// any connect.
        /// </summary>
        protected FileStream m_file; // Current file stream for dest file,
        protected string m_directory; // directory for the recording.


        /// <summary>
        /// The directory string is joined to file names exactly as given, with no separator added.
        /// For example, "rec/" produces "rec/" + m_id + ".0.xml", while "rec" would run straight
        /// into the id.
        /// </summary>
        public IxraVoRecordingLayer(string directory_)
        {
            m_directory = directory_;
            m_recordingStream = new RecordingStream(this);
        }

        #region record convenience functions
        // These 2 Write and read functions are here to specifically just to record the data 

        public void Write(byte[] bytes_, int offset_, int count_)
        {
            // Copying the slice keeps the recording unchanged if the caller reuses its buffer. A
            // count of zero records an empty array.
            byte[] newBytes = new byte[count_];
            Array.Copy(bytes_, offset_, newBytes, 0, count_);
            m_queue.Enqueue(new DataToServer(newBytes));
        }

        public void Read(byte[] bytes_, int offset_, int count_)
        {
            byte[] newBytes = new byte[count_];
            Array.Copy(bytes_, offset_, newBytes, 0, count_);
            m_queue.Enqueue(new DataFromServer(newBytes));
        }
        #endregion
        #region Implementation of IxraVoAbstractLayer
        protected override IxraVoAbstractLayer CloneAbstractLayer()
        {
            // A clone gets only the directory. The next layers and any recorded items are not
            // carried over.
            return new IxraVoRecordingLayer(m_directory);
        }
        #endregion

        #region Implementation of IIxraVoIOStreamProvider
        [IxraVoLayerDependency(typeof(IIxraVoIOStreamProvider))]
        public IIxraVoIOStreamProvider StreamProvider
        {
            set
            {
                m_nextProvider = value;
                // The next stream is read once, at assignment time, so the provider must already
                // expose its stream when it is set.
                m_nextStream = m_nextProvider.Stream;
            }
        }
        #endregion 

        #region Implementation of IIxraVoConnector
        [IxraVoLayerDependency(typeof(IIxraVoConnector))]
        public IIxraVoConnector Connector
        {
            set
            {
                m_nextConnector = value;
            }
        }
        #endregion
        #region accessors
        public IxraVoAbstractStream NextStream
        {
            get
            {
                return m_nextStream;
            }
        }
        #endregion
        #region functions: specifics for recording layer
        /// <summary>
        /// Tries directory + m_id + "." + i + ".xml" for i = 0, 1, 2 and so on. For example, if the
        /// ".0.xml" and ".1.xml" files exist, it creates ".2.xml", which leaves earlier recordings
        /// untouched.
        /// </summary>
        public void SetupFile()
        {
            string fileName;
            int i = 0;

            // first loop to get a valid file name that doesn't exist
            while (true)
            {
                fileName = m_directory +
                    m_id + "." + i + ".xml";
                if (!File.Exists(fileName))
                    break;
                ++i; // If the file exists, we'll try the next one
            }

            //setup file
            m_file = File.Open(fileName, System.IO.FileMode.Create);
        }
        #endregion
        #region Implementation of IIxraVoConnector

        /// <summary>
        /// The file is created before the connect starts, so a recording file exists even if the
        /// connect fails.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback cb_, object o_)
        {
            SetupFile();
            return m_nextConnector.BeginConnect(cb_, o_);
        }

        public IIxraVoEndPoint EndConnect(IAsyncResult res_)
        {
            // No file setup is needed here, because BeginConnect already did it.
            return m_nextConnector.EndConnect(res_);
        }

        public IIxraVoEndPoint SyncConnect(int timeOutMilliseconds_)
        {
            SetupFile();
            return m_nextConnector.SyncConnect(timeOutMilliseconds_); 
        } 


        /// <summary>
        /// Drains the queue, writes the items as an XML DataItem array in recorded order, then
        /// closes the file and the next connector. It needs an earlier connect so that m_file is
        /// open.
        /// </summary>
        public void Close()
        {
            // The array is sized from Count at this moment, and only that many items are dequeued
            // and written.
            DataItem[] items = new
                DataItem[m_queue.Count];
            for (int i = 0; i < items.Length; ++i)
                items[i] = ((DataItem)m_queue.Dequeue());

            XmlSerializer s = new XmlSerializer(typeof(DataItem[]));

            s.Serialize(m_file, items);
            m_file.Close();
            m_nextConnector.Close(); 
        }

        public void Disconnect()
        {
        }
        #endregion

        #region Implementation of IIxraVoStreamProvider
        public IxraVoAbstractStream Stream
        {
            get
            {
                return m_recordingStream;
            }
        }
        #endregion

        #region class : RecordingStream
        /// <summary>
        /// The stream handed to callers. Each write or read is recorded through the parent's Write
        /// or Read and forwarded to the parent's NextStream.
        /// </summary>
        protected class RecordingStream : IxraVoAbstractStream
        {
            protected IxraVoRecordingLayer m_parent;

            #region class : ReadAsyncResult 
            /// <summary>
            /// Keeps the caller's buffer, offset and count so the completion callback can record
            /// exactly the bytes the next stream filled.
            /// </summary>
            protected class ReadAsyncResult : IxraVoIntAsyncOperation
            {
                /// <summary>
                /// Property to access the bytes from which this Async operation
                /// arises
                /// </summary>
                protected byte[] m_bytes;
                public byte[] Bytes 
                {
                    get 
                    {
                        return m_bytes;
                    }
                }

                /// <summary>
                /// Property to find out the start index from which
                /// this async Operation arises
                /// </summary>
                protected int m_start;
                public int Start
                {
                    get
                    {
                        return m_start;
                    }
                }

                /// <summary>
                /// Accessor to find out the bytes within the buffer
                /// corresponding to this async Operation
                /// </summary>
                protected int m_length;
                public int Length
                {
                    get
                    {
                        return m_length;
                    }
                }

                /// <summary>
                /// Constructs a read Async result 
                /// </summary>
                public ReadAsyncResult(byte[] bytes_, int start_, int length_,
                    AsyncCallback cb_, object state_) : base(cb_, state_)
                {
                    m_bytes = bytes_;
                    m_start = start_;
                    m_length = length_;
                }
            }
            #endregion

            /// <summary>
            /// Holds only the parent, so this stream and its clones record into the same queue.
            /// </summary>
            public RecordingStream(IxraVoRecordingLayer parent_)
            {
                m_parent = parent_;
            }

            #region Implementation of ICloneable
            public override object Clone()
            {
                return new RecordingStream(m_parent);
            }
            #endregion

            #region Implementation of IxraVoAbstractStream
            public override IAsyncResult BeginWrite(byte[] buffer_, int offset_, int count_,
                AsyncCallback cb_, object state_)
            {
                // The write is recorded before it is passed on, so it appears in the recording
                // even if the next stream's write then fails.
                m_parent.Write(buffer_, offset_, count_); // Record the write, so it can be played back
                return m_parent.NextStream.BeginWrite(buffer_, offset_, count_, cb_, state_);
            }

            public override void  EndWrite (IAsyncResult res_)
            {
                m_parent.NextStream.EndWrite(res_);
            }

            public override IAsyncResult BeginRead(byte[] buffer_, int offset_, int count_,
                AsyncCallback cb_, object state_)
            {
                // The caller receives this wrapper instead of the next stream's result. The next
                // stream's completion arrives in DoneRead, with the wrapper passed as its state.
                ReadAsyncResult res = new ReadAsyncResult(buffer_, offset_, count_, cb_, state_);
                m_parent.NextStream.BeginRead(buffer_, offset_, count_, new AsyncCallback(DoneRead), res);
                return res;
            }

            protected void DoneRead(IAsyncResult res_)
            {
                // Here res_ is the next stream's result, and the caller's wrapper comes back
                // through its AsyncState.
                ReadAsyncResult res = (ReadAsyncResult)res_.AsyncState;
                try 
                {
                    // Only the bytes actually read are recorded. For example, a 1024-byte request
                    // that returns 300 records the bytes from Start to Start+299.
                    res.Result = m_parent.NextStream.EndRead(res_);
                    
                    // Record the exact bytes as read from the real thing
                    m_parent.Read(res.Bytes, res.Start, res.Result); 
                } 
                catch (Exception e)
                {
                    // A failure is stored on the wrapper instead of escaping the callback. The
                    // user is still notified below.
                    res.Exception = new Exception("Error in read", e);
                }
                // Runs after both success and failure, so the caller's callback fires for every
                // read.
                res.OperationDoneNotifyUser();
            }

            public override int EndRead(IAsyncResult res_)
            {
                ReadAsyncResult res = (ReadAsyncResult)res_;
                // EndOperation finishes the caller's side only, because the next stream's EndRead
                // was already called in DoneRead.
                res.EndOperation();
                return res.Result;
            }

            public override void Write(byte[] buffer_, int offset_, int size_)
            {
                m_parent.Write(buffer_, offset_, size_);
                m_parent.NextStream.Write(buffer_, offset_, size_);
            }

            public override int Read(byte[] buffer_, int offset_, int size_)
            {
                // The recording uses the count actually returned, so a result of zero records an
                // empty DataFromServer item.
                int result =  m_parent.NextStream.Read(buffer_, offset_, size_);

                m_parent.Read(buffer_, offset_, result);
                return result;

            }
            #endregion
        }
        #endregion
    }
    #endregion
}
