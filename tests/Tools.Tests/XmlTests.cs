using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PrireFen.Tools.Helper;
using PrireFen.Tools.Xml;
using Xunit;

namespace Tools.Tests
{
    public class AutoOrder
    {
        public string Id;
        public int Quantity;
    }

    public class HandOrder
    {
        public string Id;
    }

    public class HandOrderMarshaller : ICustomMarshaller
    {
        public XmlDocument Marshal(object obj_)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<HandOrder/>");
            doc.DocumentElement.SetAttribute("id", ((HandOrder)obj_).Id);
            return doc;
        }

        public object UnMarshal(XmlDocument doc_)
        {
            return new HandOrder { Id = doc_.DocumentElement.GetAttribute("id") };
        }
    }

    public class StreamOrder
    {
        public string Id;
    }

    public class StreamOrderMarshaller : ICustomStreamMarshaller
    {
        public void Marshal(object o_, XmlWriter output_)
        {
            output_.WriteStartElement("StreamOrder");
            output_.WriteAttributeString("id", ((StreamOrder)o_).Id);
            output_.WriteEndElement();
        }

        public object UnMarshal(XmlReader input_)
        {
            input_.MoveToContent();
            return new StreamOrder { Id = input_.GetAttribute("id") };
        }
    }

    public class QueuedOrder
    {
        public string Id;
    }

    /// <summary>The XmlSerializer refuses it: it has no parameterless constructor.</summary>
    public class NoDefaultOrder
    {
        public NoDefaultOrder(string id_) { Id = id_; }
        public string Id;
    }

    /// <summary>Listed in App.config's XmlPreSerializer section, with its reader and writer below.</summary>
    public class PreSerializedOrder : ISerializationNotify
    {
        public string Name;
        [XmlIgnore] public bool PreSerialized, PostSerialized, PostDeserialized;
        public void PreSerialization() { PreSerialized = true; }
        public void PostSerialization() { PostSerialized = true; }
        public void PostDeserialization() { PostDeserialized = true; }
    }

    /// <summary>Listed in the section too, but nothing here reads or writes it by hand.</summary>
    public class PlainOrder : ISerializationNotify
    {
        public string Name;
        [XmlIgnore] public bool Notified;
        public void PreSerialization() { Notified = true; }
        public void PostSerialization() { Notified = true; }
        public void PostDeserialization() { Notified = true; }
    }

    // What sgen would generate for PreSerializedOrder: Read*_<root> and Write*_<root> methods.
    public class PreSerializedOrderWriter : XmlSerializationWriter
    {
        protected override void InitCallbacks() { }

        public void Write1_PreSerializedOrder(object o)
        {
            WriteStartDocument();
            WriteStartElement("PreSerializedOrder");
            WriteElementString("Name", ((PreSerializedOrder)o).Name);
            WriteEndElement();
        }
    }

    public class PreSerializedOrderReader : XmlSerializationReader
    {
        protected override void InitCallbacks() { }
        protected override void InitIDs() { }

        public object Read1_PreSerializedOrder()
        {
            Reader.MoveToContent();
            Reader.ReadStartElement("PreSerializedOrder");
            var order = new PreSerializedOrder { Name = Reader.ReadElementString("Name") };
            Reader.ReadEndElement();
            return order;
        }
    }

    public class XmlTests
    {
        static readonly string s_assembly = typeof(XmlTests).Assembly.Location;

        static MarshalConfig Config(string rootTag_, Type objectType_, string mode_, Type marshalClass_)
        {
            return new MarshalConfig
            {
                Version = "2",
                RootTag = rootTag_,
                ObjectInOutType = objectType_.FullName,
                Marshal = new Marshaller
                {
                    type = mode_,
                    MarshalClass = new MarshalClass { Assembly = s_assembly, Type = marshalClass_.FullName },
                },
            };
        }

        static void AddConfigs(params MarshalConfig[] configs_)
        {
            MasterMarshaller.Instance.AddConfig(new MasterMarshallerConfig { MarshalConfig = configs_ }, true);
        }

        static XmlReader ReaderAtRoot(string xml_)
        {
            XmlReader reader = new XmlTextReader(new StringReader(xml_));
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void T4_ObjectsComeBackEqualInAutoHandAndHandStreamModes()
        {
            AddConfigs(
                Config("AutoOrder", typeof(AutoOrder), "auto", typeof(AutoOrder)),
                Config("HandOrder", typeof(HandOrder), "hand", typeof(HandOrderMarshaller)),
                Config("StreamOrder", typeof(StreamOrder), "hand_stream", typeof(StreamOrderMarshaller)));

            XmlDocument auto = MasterMarshaller.DoMarshal(new AutoOrder { Id = "A1", Quantity = 3 });
            Assert.Equal("2", XmlHelper.GetVersionId(auto));
            var autoBack = (AutoOrder)MasterMarshaller.DoUnMarshal(auto);
            Assert.Equal("A1", autoBack.Id);
            Assert.Equal(3, autoBack.Quantity);
            autoBack = (AutoOrder)MasterMarshaller.Instance.UnMarshal(ReaderAtRoot(auto.OuterXml));
            Assert.Equal(3, autoBack.Quantity);

            XmlDocument hand = MasterMarshaller.DoMarshal(new HandOrder { Id = "H1" });
            Assert.Equal("H1", ((HandOrder)MasterMarshaller.DoUnMarshal(hand)).Id);
            Assert.Equal("H1", ((HandOrder)MasterMarshaller.Instance.UnMarshal(ReaderAtRoot(hand.OuterXml))).Id);

            XmlDocument stream = MasterMarshaller.DoMarshal(new StreamOrder { Id = "S1" });
            Assert.Equal("StreamOrder", stream.DocumentElement.Name);
            Assert.Equal("S1", ((StreamOrder)MasterMarshaller.Instance.UnMarshal(ReaderAtRoot(stream.OuterXml))).Id);
        }

        [Fact]
        public void UnknownTagsTypesAndClashingConfigsAreRefused()
        {
            AddConfigs(Config("ClashOrder", typeof(HandOrder), "hand", typeof(HandOrderMarshaller)));

            Assert.Throws<MarshallingException>(() => MasterMarshaller.DoUnMarshal(ReaderDoc("<NoSuchTag/>")));
            Assert.Throws<MarshallingException>(() => MasterMarshaller.Instance.UnMarshal(ReaderAtRoot("<NoSuchTag/>")));
            Assert.Null(MasterMarshaller.DoMarshal(new Uri("http://127.0.0.1/")));

            // The same root tag again, without overwrite.
            Assert.Throws<MarshallingException>(() => MasterMarshaller.Instance.AddConfig(
                new MasterMarshallerConfig { MarshalConfig = new[] { Config("ClashOrder", typeof(StreamOrder), "hand_stream", typeof(StreamOrderMarshaller)) } }, false));
            // The same object type under another marshal class.
            Assert.Throws<MarshallingException>(() => MasterMarshaller.Instance.AddConfig(
                new MasterMarshallerConfig { MarshalConfig = new[] { Config("OtherTag", typeof(HandOrder), "hand_stream", typeof(StreamOrderMarshaller)) } }, false));

            // A mode that the direction does not take.
            AddConfigs(Config("XslOrder", typeof(PlainOrder), "xsl", typeof(HandOrderMarshaller)));
            Assert.Throws<MarshallingException>(() => MasterMarshaller.DoMarshal(new PlainOrder()));
            Assert.Throws<MarshallingException>(() => MasterMarshaller.DoUnMarshal(ReaderDoc("<XslOrder/>")));
        }

        [Fact]
        public void AnAutoTypeTheSerializerRefusesLeavesTheOthersQueuedWithItWorking()
        {
            AddConfigs(
                Config("QueuedOrder", typeof(QueuedOrder), "auto", typeof(QueuedOrder)),
                Config("NoDefaultOrder", typeof(NoDefaultOrder), "auto", typeof(NoDefaultOrder)));

            XmlDocument doc = MasterMarshaller.DoMarshal(new QueuedOrder { Id = "Q1" });
            Assert.Equal("Q1", ((QueuedOrder)MasterMarshaller.DoUnMarshal(doc)).Id);
            Assert.Throws<MarshallingException>(() => MasterMarshaller.DoMarshal(new NoDefaultOrder("N1")));
        }

        static XmlDocument ReaderDoc(string xml_)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml_);
            return doc;
        }

        [Fact]
        public void T5_TypeFromTheConfigSectionGoesThroughItsPreSerializer()
        {
            var order = new PreSerializedOrder { Name = "pre" };
            var text = new StringWriter();
            XmlPreSerializer.Serialize(order, text);
            // Only the pre-serializer's wrapper calls the hooks.
            Assert.True(order.PreSerialized && order.PostSerialized);
            Assert.Contains("<Name>pre</Name>", text.ToString());

            var back = (PreSerializedOrder)XmlPreSerializer.Deserialize(typeof(PreSerializedOrder), ReaderAtRoot(text.ToString()));
            Assert.Equal("pre", back.Name);
            Assert.True(back.PostDeserialized);
        }

        [Fact]
        public void TypeWithoutReaderAndWriterKeepsTheXmlSerializer()
        {
            XmlPreSerializer.AddTypeToExclusionList("PlainOrder");
            var plain = new PlainOrder { Name = "plain" };
            var text = new StringWriter();
            XmlPreSerializer.Serialize(plain, text);
            Assert.False(plain.Notified);
            var back = (PlainOrder)XmlPreSerializer.Deserialize(typeof(PlainOrder), ReaderAtRoot(text.ToString()));
            Assert.Equal("plain", back.Name);
            Assert.False(back.Notified);
        }

        [Fact]
        public void MarshallerUsesThePreSerializerWhenEnabled()
        {
            AddConfigs(Config("PreSerializedOrder", typeof(PreSerializedOrder), "auto", typeof(PreSerializedOrder)));
            MasterMarshaller.Instance.PreserializationEnabled = true;
            try
            {
                var order = new PreSerializedOrder { Name = "via marshaller" };
                XmlDocument doc = MasterMarshaller.DoMarshal(order);
                Assert.True(order.PostSerialized);
                var back = (PreSerializedOrder)MasterMarshaller.DoUnMarshal(doc);
                Assert.Equal("via marshaller", back.Name);
                Assert.True(back.PostDeserialized);
            }
            finally
            {
                MasterMarshaller.Instance.PreserializationEnabled = false;
            }
        }

        [Fact]
        public void SectionElementsWithoutTheirAttributesAreRefused()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<XmlPreSerializer><!-- c --><type typeName='A.B' assembly='C'/></XmlPreSerializer>");
            var handler = new PreSerializeConfigSectionHandler();
            Assert.Single((Array)handler.Create(null, null, doc.DocumentElement));
            doc.LoadXml("<XmlPreSerializer><type typeName='A.B'/></XmlPreSerializer>");
            Assert.Throws<Exception>(() => handler.Create(null, null, doc.DocumentElement));
        }
    }
}
