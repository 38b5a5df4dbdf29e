using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PrireFen.IxraVo
{
   /// <summary>
   /// Replays a recording in order. Bytes the test writes to its pipe are checked against recorded
   /// DataToServer items. Recorded DataFromServer items are written back into the pipe.
   /// </summary>
   public class IxraVoPlaybackLayer : IxraVoAbstractLayer,
                                       IIxraVoConnectionStatus,
                                       IIxraVoTestDataStream

   {

      //
      // Public instance constructors.
      //

      public IxraVoPlaybackLayer(string file_)
         :
         this(file_, new DefaultHandler())
      {
      }

      public IxraVoPlaybackLayer(string file_, IIxraVoPlaybackHandler handler_)
      {
         m_handler = handler_;
         m_file = file_;
      }

      //
      // IxraVoAbstractLayer Member Functions.
      //

      protected override IxraVoAbstractLayer CloneAbstractLayer()
      {
         // The handler must implement ICloneable, or the cast throws.
         return new IxraVoPlaybackLayer(
            m_file, (IIxraVoPlaybackHandler) ((ICloneable) m_handler) . Clone());
      }
      
      //
      // Protected instance methods.
      //

      protected void Init()
      {
         // Records must be loaded before the handler's Init, which may already push leading
         // replies. The first read starts last.
         SetupFile();
         m_handler . Init(this);
         BeginReceiveData();
      }

      //
      // IIxraVoTestDataStream Member Functions.
      //

      IxraVoTestDataStateEnum IIxraVoTestDataStream . TestDataState
      {
         get
         {
            IxraVoTestDataStateEnum state;
            // m_count is the next unread record. It equals the length once all are used.
            if(m_data . Length == m_count)
            {
               state = IxraVoTestDataStateEnum.CLOSED;
            }
            else if(typeof(IxraVoRecordingLayer.DataToServer) ==
                    m_data[m_count] . GetType())
            {
               // The exact type is compared, so a subclass of DataToServer counts as incoming.
               state = IxraVoTestDataStateEnum.OUTGOING_DATA;
            }
            else
            {
               state = IxraVoTestDataStateEnum.INCOMING_DATA;
            }
            return state;
         }
      }

      void IIxraVoTestDataStream . SendDataToTest(
         IxraVoBuffer dataToTest_)
      {
         m_pipe . SyncWrite(
            dataToTest_ . GetBytes(),
            dataToTest_ . ReadOffset,
            dataToTest_ . Size,
            0);
         // The whole buffer is marked consumed once written.
         dataToTest_ . Processed(dataToTest_ . Size);
      }

      void IIxraVoTestDataStream . RetreiveTestDataFromEndPointToTest(
         IxraVoBuffer putDataInHere_)
      {
         // m_count must be below the record count. It only advances when the type matches.
         IxraVoRecordingLayer.DataFromServer record =
            m_data[m_count] as IxraVoRecordingLayer.DataFromServer;
         if(record == null)
         {
            throw new InvalidOperationException(
               "You are expecting data from the server, " +
               "but the test recorded data to the server at this point");
         }
         putDataInHere_ . AddToBackOfBuffer(record . Data);
         ++m_count;
      }

      void IIxraVoTestDataStream . RetreiveTestDataFromTestToEndPoint(
         IxraVoBuffer putDataInHere_)
      {
         IxraVoRecordingLayer.DataToServer record =
            m_data[m_count] as IxraVoRecordingLayer.DataToServer;
         if(record == null)
         {
            throw new InvalidOperationException(
               "You are expecting data to the server, " +
               "but the test recorded data from the server at this point");
         }
         putDataInHere_ . AddToBackOfBuffer(record . Data);
         ++m_count;
      }
      
      //
      // Protected instance methods.
      //

      protected void SetupFile()
      {
         // The name is the path prefix plus the pipe ID plus ".xml"; prefix "rec" with ID "7"
         // opens "rec7.xml". DTDs are prohibited and no resolver is set, so no external content is
         // fetched.
         using(FileStream file = File.Open(
            m_file + (string) m_id + ".xml", FileMode.Open, FileAccess.Read))
         {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings . DtdProcessing = DtdProcessing.Prohibit;
            settings . XmlResolver = null;
            XmlSerializer xs = new XmlSerializer(typeof (IxraVoRecordingLayer.DataItem[]));
            m_data = (IxraVoRecordingLayer.DataItem[]) xs . Deserialize(
               XmlReader.Create(file, settings));
         }
         m_count = 0;
      }

      //
      // IxraVoAbstractLayer Member Functions.
      //

      protected override void ConfigureLayer(IxraVoLayerConfig config_)
      {
         m_pipe = config_ . IOPipe;
         // The pipe must be a IxraVoBidirectionalPipe. Its ID is needed before SetupFile builds
         // the file name.
         m_id = ((IxraVoBidirectionalPipe) m_pipe) . ID;
         Init();
      }

      //
      // Protected instance methods.
      //

      protected void BeginReceiveData()
      {
         IxraVoRecordingLayer.DataToServer record = null;
         // Used when the next record is not outgoing or none is left.
         int howMuchToRead = 10000;
         // Read as much as possible, but make sure that
         // we only read one send's worth of data from the test.
         if(m_count < m_data . Length)
         {
            record = m_data[m_count] as IxraVoRecordingLayer.DataToServer;
         }
         if(record != null)
         {
            // Reads exactly one recorded send; a 42-byte record gives a 42-byte read, so one read
            // never spans two sends.
            howMuchToRead = record . Data . Length;
         }
         byte[] data = new byte[howMuchToRead];
         m_pipe . BeginRead(
            data, 0, howMuchToRead, new AsyncCallback(EndReceiveData), data);
      }

      protected void EndReceiveData(IAsyncResult res_)
      {
         int nread = m_pipe . EndRead(res_);
         byte[] data = (byte[]) res_ . AsyncState;
         m_handler . DataFromTestToRemoteEndPoint(
            new IxraVoBuffer(data, nread));
         // A read is re-armed unless it ended with 0 bytes, when the test has completed its side.
         // An exception from the handler, such as a mismatch, leaves the callback before this and
         // ends reading.
         if(nread > 0)
         {
            BeginReceiveData();
         }
      }

      //
      // IIxraVoConnectionStatus Member Functions.
      //

      public event IxraVoConnectionLayerStateDelegate OnState
      {
         add { m_stateHandler += value; }
         remove { m_stateHandler -= value; }
      }

      IxraVoConnectionLayerStateEnum IIxraVoConnectionStatus . State
      {
         // Always reports ESTABLISHED.
         get { return IxraVoConnectionLayerStateEnum.ESTABLISHED; }
      }
      
      //
      // Protected instance member data.
      //

      protected string m_file;
      protected IxraVoRecordingLayer.DataItem[] m_data;
      protected int m_count;
      protected IIxraVoIOPipe m_pipe;
      protected IIxraVoPlaybackHandler m_handler;
      private IxraVoConnectionLayerStateDelegate m_stateHandler;

      //
      // Protected helper classes.

      protected class DefaultHandler : IIxraVoPlaybackHandler, ICloneable
      {

         //
         // Public instance constructors.
         //
         
         public DefaultHandler()
         {

         }
         
         //
         // IIxraVoPlaybackHandler Member Functions.
         //

         void IIxraVoPlaybackHandler . Init(IIxraVoTestDataStream testStream_)
         {
            // Each Init starts a fresh comparison buffer.
            m_compareData = new IxraVoBuffer();
            m_testStream = testStream_;
            // Pushes replies recorded before the first outgoing send.
            SendOutDataIfItsThere();
         }

         void IIxraVoPlaybackHandler . DataFromTestToRemoteEndPoint(
            IxraVoBuffer testData_)
         {
            //
            // testData_ contains exactly 1 send - 
            // it is up to read calls to break that up, not the input stream.
            // Therefore, check the big buffer for data. Keep getting data,
            // until we have something at least equal to the testData_ size.
            //
            
            while(
               IxraVoTestDataStateEnum.OUTGOING_DATA ==
               m_testStream . TestDataState &&
               m_compareData . Size < testData_ . Size)
            {
               m_testStream .
                  RetreiveTestDataFromTestToEndPoint(m_compareData);
            }
            // The recording ran out of outgoing bytes before matching this send.
            if(m_compareData . Size < testData_ . Size)
            {
               throw new Exception(
                  "More data was sent than recorded");
            }
            // Recorded bytes beyond this send stay in m_compareData for the next send.
            CompareBytesInBuffer(m_compareData, testData_, testData_ . Size);
            // Now because we are being a bit "lazy" the EQ might
            // consume more data than we compared ( which is the whole
            // purpose of this class ).
            m_compareData . Processed(testData_ . Size);
            testData_ . Processed(testData_ . Size);
            // After each matched send, any replies now due are pushed.
            SendOutDataIfItsThere();
         }

         //
         // Protected static methods.
         //

         protected void CompareBytesInBuffer(
            IxraVoBuffer one_, IxraVoBuffer two_, int size_)
         {
            for(int i = 0; i < size_; i++)
            {
               // i counts from each buffer's read offset. The exception names the first differing
               // position.
               if(one_ . GetBytes()[one_ . ReadOffset + i] !=
                  two_ . GetBytes()[two_ . ReadOffset + i])
               {
                  throw new InvalidOperationException(
                     "The 2 buffers are not equal @ " + i);
               }
            }
         }

         protected void SendOutDataIfItsThere()
         {
            while(IxraVoTestDataStateEnum.INCOMING_DATA ==
                  m_testStream . TestDataState)
            {
               IxraVoBuffer readFromTestDataHere = new IxraVoBuffer();
               m_testStream .
                  RetreiveTestDataFromEndPointToTest(
                     readFromTestDataHere);
               m_testStream .
                  SendDataToTest(readFromTestDataHere);
            }
         }

         object ICloneable.Clone()
         {
            // The clone holds no buffer or stream; Init sets both.
            return new DefaultHandler();
         }

         //
         // Protected member data.
         //

         protected IxraVoBuffer m_compareData;
         protected IIxraVoTestDataStream m_testStream;
         
      }

   }

}
