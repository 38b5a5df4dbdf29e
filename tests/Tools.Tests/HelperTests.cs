using System;
using System.IO;
using System.Threading;
using System.Xml;
using PrireFen.Tools.Basic;
using PrireFen.Tools.Exceptions;
using PrireFen.Tools.General;
using PrireFen.Tools.Helper;
using PrireFen.Tools.Iso;
using PrireFen.Tools.Log.Interfaces;
using Xunit;

namespace Tools.Tests
{
    public class HelperTests
    {
        [Fact]
        public void T8_HelpersConvertFormatAndCreate()
        {
            var utc = new DateTime(2007, 3, 5, 8, 59, 0, DateTimeKind.Utc);
            string iso = ISODateTimeFormatter.ToString(utc, true);
            Assert.Equal("2007-03-05T08:59:00Z", iso);
            Assert.Equal(utc, ISODateTimeFormatter.FromString(iso, true));

            Assert.Equal(39146, DateHelper.GetIntDate(new DateTime(2007, 3, 5)));

            LogEntrySeverity level = LogEntrySeverity.Info;
            Assert.True(StringHelper.ConvertToLogEntrySeverity("Warning", ref level));
            Assert.Equal(LogEntrySeverity.Warning, level);
            Assert.Equal(new[] { 5, 3 }, StringHelper.SplitCommaSeperatedLongs("5, 3,5,x"));
            Assert.Equal("1,234,567.5", StringHelper.AddCommas("1234567.5"));

            var doc = new XmlDocument();
            XmlNode child = XmlHelper.GetOrMakeNode(doc, "root/a/b");
            Assert.Same(child, XmlHelper.GetOrMakeNode(doc, "root/a/b"));
            XmlHelper.SetVersionId(doc, "3");
            Assert.Equal("<root versionId=\"3\"><a><b /></a></root>", doc.OuterXml);
            Assert.Equal(new DateTime(2024, 1, 5, 9, 5, 0), XmlHelper.XmlParseStsmlDateTime("20240105 9:05:00"));

            string dir = FileHelper.GetAndCreateTempDirectory();
            string file = FileHelper.GetFullFilePath(dir, "tools-" + Guid.NewGuid().ToString("N") + ".txt");
            new FileHelper().WriteTextFile(file, "contents");
            Assert.Equal("contents", new FileHelper().ReadTextFile(file));

            string assembly = typeof(HelperTests).Assembly.Location;
            Assert.Equal(typeof(AutoOrder), ReflectHelper.GetTypeFromAssembly(assembly, "Tools.Tests.AutoOrder"));
            object made = ZensafenActivator.CreateInstance(new XmlTextReader(new StringReader(
                "<Protocol><Type>Tools.Tests.HandOrder</Type><AssemblyName>Tools.Tests</AssemblyName></Protocol>")));
            Assert.IsType<HandOrder>(made);

            Assert.Equal("Error", EnumConverter.Convert(LogEntrySeverity.Error));
            Assert.Equal(LogEntrySeverity.Trace, EnumConverter.Convert(typeof(LogEntrySeverity), "Trace"));

            var ran = new ManualResetEvent(false);
            string seen = null;
            Action<string> work = s => { seen = s; ran.Set(); };
            AsyncDelegateHelper.FireAndForget(work, "fired");
            Assert.True(ran.WaitOne(5000));
            Assert.Equal("fired", seen);
        }

        [Fact]
        public void IsoSeparatorsAreConfigurableButMustDiffer()
        {
            try
            {
                ISODateTimeFormatter.TimeSeperator = '.';
                var utc = new DateTime(2007, 3, 5, 8, 59, 7, DateTimeKind.Utc);
                string iso = ISODateTimeFormatter.ToString(utc, true);
                Assert.Equal("2007-03-05T08.59.07Z", iso);
                Assert.Equal(utc, ISODateTimeFormatter.FromString(iso, true));
                // A date alone is not shifted to UTC.
                Assert.Equal(new DateTime(2007, 3, 5), ISODateTimeFormatter.FromString("2007-03-05", true));
                // The offset's minus sign is not taken for a date separator.
                Assert.Equal(utc.AddHours(5), ISODateTimeFormatter.FromString("2007-03-05T08.59.07-05.00", true));

                ISODateTimeFormatter.DateSeperator = '.';
                ISODateTimeFormatter.TimeSeperator = ':';
                iso = ISODateTimeFormatter.ToString(utc, true);
                Assert.Equal("2007.03.05T08:59:07Z", iso);
                Assert.Equal(utc, ISODateTimeFormatter.FromString(iso, true));
                Assert.Equal(utc, ISODateTimeFormatter.FromString(ISODateTimeFormatter.ToString(utc, false), true));
                // '/' is what the parser reads, but "u" writes '-', so it must still be put in.
                ISODateTimeFormatter.DateSeperator = '/';
                iso = ISODateTimeFormatter.ToString(utc, true);
                Assert.Equal("2007/03/05T08:59:07Z", iso);
                Assert.Equal(utc, ISODateTimeFormatter.FromString(iso, true));
                ISODateTimeFormatter.DateSeperator = ISODateTimeFormatter.DEFAULT_DATE_SEPERATOR;

                ISODateTimeFormatter.TimeSeperator = '-';
                Assert.Throws<IllegalStateException>(() => ISODateTimeFormatter.ToString(utc, true));
            }
            finally
            {
                ISODateTimeFormatter.TimeSeperator = ISODateTimeFormatter.DEFAULT_TIME_SEPERATOR;
                ISODateTimeFormatter.DateSeperator = ISODateTimeFormatter.DEFAULT_DATE_SEPERATOR;
            }
        }

        [Fact]
        public void SerialDatesKeepTheFictitiousLeapDay()
        {
            Assert.Equal(1, DateHelper.DMYToExcelSerialDate(1, 1, 1900));
            Assert.Equal(59, DateHelper.DMYToExcelSerialDate(28, 2, 1900));
            Assert.Equal(60, DateHelper.DMYToExcelSerialDate(29, 2, 1900));
            Assert.Equal(61, DateHelper.DMYToExcelSerialDate(1, 3, 1900));
            Assert.Equal(0, DateHelper.DMYToExcelSerialDate(0, 0, 0));
            foreach (int serial in new[] { 1, 59, 60, 61, 39146 })
            {
                int d = 0, m = 0, y = 0;
                DateHelper.ExcelSerialDateToDMY(serial, ref d, ref m, ref y);
                Assert.Equal(serial, DateHelper.DMYToExcelSerialDate(d, m, y));
            }
        }

        [Fact]
        public void StringRulesAndBadInput()
        {
            LogEntrySeverity level = LogEntrySeverity.Info;
            Assert.False(StringHelper.ConvertToLogEntrySeverity("warning", ref level));
            Assert.False(StringHelper.ConvertToLogEntrySeverity("2", ref level));
            Assert.False(StringHelper.ConvertToLogEntrySeverity(null, ref level));
            Assert.Equal(LogEntrySeverity.Info, level);

            Assert.Equal("5,3", StringHelper.JoinCommaSeperatedLongs(new[] { 5, 3 }));
            Assert.Empty(StringHelper.SplitCommaSeperatedLongs(" ,x"));
            Assert.Equal("123", StringHelper.AddCommas("123"));
            Assert.Equal("-123,456", StringHelper.AddCommas("-123456"));
            Assert.Equal("12.000", StringHelper.PadTZ("12", 3));
            Assert.Equal("12.5", StringHelper.StripTZ("12.500"));
            Assert.Equal("12", StringHelper.StripTZ("12.000"));
            Assert.Equal("FF", StringHelper.GetHex(255));
            Assert.Equal("0", StringHelper.GetHex(0));
            DateTime dt;
            Assert.False(StringHelper.ConvertToDateTime("not a date", out dt));
            Assert.Equal(DateTime.Now.Date, dt);

            Assert.Throws<ArgumentException>(() => EnumConverter.Convert(typeof(LogEntrySeverity), "error"));
            Assert.Equal("PrireFen.Tools.Log.Interfaces.LogEntrySeverity.Critical", EnumConverter.Convert(LogEntrySeverity.Critical, true));
        }

        [Fact]
        public void XmlLookupsAndParsesReportWhatIsMissing()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><a>1</a><a>2</a><b>x</b></r>");
            Assert.Equal("x", XmlHelper.GetSingleElementByTagName(doc.DocumentElement, "b").InnerText);
            Assert.Throws<InfraException>(() => XmlHelper.GetSingleElementByTagName(doc.DocumentElement, "a"));
            Assert.Throws<InfraException>(() => XmlHelper.GetChildrenByTagName(doc.DocumentElement, "c"));
            Assert.Equal(new[] { "1", "2" }, XmlHelper.GetStringValueListAtPath(doc, "r/a"));
            Assert.Null(XmlHelper.GetStringValueListAtPath(doc, "r/c"));
            Assert.Null(XmlHelper.GetVersionId(doc));
            Assert.Equal(2, XmlHelper.GetChildNodesNamed(doc, "r", "a").Count);
            // A leading slash starts at the document, wherever the search begins.
            Assert.Equal("x", XmlHelper.GetOrMakeNode(doc.DocumentElement.FirstChild, "/r/b").InnerText);

            var bad = Assert.Throws<InfraException>(() => XmlHelper.XmlParseStsmlDate("2024-01-05"));
            Assert.IsType<FormatException>(bad.InnerException);
            Assert.Throws<InfraException>(() => XmlHelper.XmlParseStsmlDateTime(null));
        }

        [Fact]
        public void ActivatorAndReflectionReportWhatIsMissing()
        {
            Assert.Throws<ActivatorException>(() => ZensafenActivator.CreateInstance(new XmlTextReader(new StringReader(
                "<Protocol><AssemblyName>Tools.Tests</AssemblyName></Protocol>"))));
            Assert.Throws<ActivatorException>(() => ZensafenActivator.CreateInstance(new XmlTextReader(new StringReader(
                "<Protocol><Type>Tools.Tests.HandOrder</Type></Protocol>"))));
            Assert.Throws<FileNotFoundException>(() => ReflectHelper.GetAssemblyByName("NoSuchAssembly"));
            Assert.Null(ReflectHelper.GetStreamFromAssembly(typeof(HelperTests).Assembly, "no.such.resource"));

            Assert.Equal(@"C:\data\a.txt", FileHelper.GetFullFilePath(@"C:\data\", "a.txt"));
            Assert.Equal(@"C:\data\a.txt", FileHelper.GetFullFilePath(@"C:\data", "a.txt"));
            Assert.False(FileHelper.IsPathFreeFilename(@"dir\a.txt"));

            // A failing delegate is swallowed on the pool thread.
            var ran = new ManualResetEvent(false);
            Action fail = () => { ran.Set(); throw new InvalidOperationException(); };
            AsyncDelegateHelper.FireAndForget(fail);
            Assert.True(ran.WaitOne(5000));
        }
    }
}
