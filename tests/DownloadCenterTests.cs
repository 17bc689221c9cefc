/*
 * Exercises the XML readers for download-center records, products and manifests, the manifest
 * writer and the version-mask helper, each through a new controller instance, so no state carries
 * between tests. Each reader test parses an XML string with Node and passes in a message list. It
 * then checks either the filled-in object or a null result plus at least one message.
 * Rule-breaking inputs are made by string-replacing a fragment of GoodRecord or GoodManifest. The
 * round-trip test writes a manifest to an XmlDocument and reads it back under a different culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using DSADownloadCenter;
using Xunit;

namespace DSA.Tests
{
    public class DownloadCenterTests
    {
        /// <summary>
        /// A record with three files. Two have TypeId 1 and carry OS lists, sizes and a language;
        /// the third has TypeId 4 and no size, hash, language or OS list. Only the first file has
        /// an MD5. The second file lists OS 12345, which the first test expects as a message rather
        /// than a rejection. The rejection theory edits fragments of this text, so changing them
        /// changes what those cases test.
        /// </summary>
        private const string GoodRecord = @"<Record>
  <RecordId>29001</RecordId><Name>Graphics Driver</Name><Version>26.20.100.7262</Version>
  <ReleaseDate>2019-10-01</ReleaseDate><FileDate>2019-09-30</FileDate><Details>Graphics driver</Details>
  <Files>
    <File><Name>gfx_win10_64.exe</Name><TypeId>1</TypeId><Url>https://downloadmirror.vendor.example/29001/gfx.exe</Url><MD5>0123</MD5><Size>1024</Size><LanguageCode>eng</LanguageCode><OSes><OS>88002</OS></OSes></File>
    <File><Name>gfx_win7_64.zip</Name><TypeId>1</TypeId><Url>https://downloadmirror.vendor.example/29001/gfx.zip</Url><Size>2048</Size><LanguageCode>eng</LanguageCode><OSes><OS>42656</OS><OS>12345</OS></OSes></File>
    <File><Name>manifest.xml</Name><TypeId>4</TypeId><Url>https://downloadmirror.vendor.example/29001/manifest.xml</Url></File>
  </Files>
</Record>";

        /// <summary>
        /// A manifest with two components: a Graphics component with every detection field and two
        /// hardware signatures, and a BIOS component with only a version and one OS override. The
        /// ampersands are written as &amp;amp; so the parsed text holds a plain &amp;, which the
        /// signature assertion compares against. Its RecordId 29001 is the prefix the rejection
        /// messages are expected to carry.
        /// </summary>
        private const string GoodManifest = @"<Manifest CreatedDate=""2019-09-30T10:00:00Z"" CreatedByUser=""builder"">
  <RecordId>29001</RecordId><CommandParameters>-s -overwrite</CommandParameters><Reboot>Deferred</Reboot>
  <ExcludedFiles><FileName>readme.txt</FileName></ExcludedFiles>
  <OnlyForIntelSystems>false</OnlyForIntelSystems>
  <Components>
    <Component><Type>Graphics</Type><Version>26.20.100.7262</Version><FileDate>2019-09-30</FileDate>
      <HardwareSignatures><Signature>PCI\VEN_8086&amp;DEV_3E9B</Signature><Signature>PCI\VEN_8086&amp;DEV_3EA0</Signature></HardwareSignatures>
      <VersionDetectionType>Default</VersionDetectionType><ReleaseDateDetectionType>Default</ReleaseDateDetectionType>
      <VersionDisplayMask>X.X.O.O</VersionDisplayMask><VersionDetectionMask>X.X.O.O</VersionDetectionMask><Overwrite4Id>true</Overwrite4Id>
    </Component>
    <Component><Type>BIOS</Type><Version>0063</Version><OsOverrides><OsOverride>88001</OsOverride></OsOverrides></Component>
  </Components>
</Manifest>";

        /// <summary>
        /// Parses a whole XML string and hands back its root element, the node every reader under
        /// test takes. LoadXml throws XmlException on malformed text, so a broken fixture fails the
        /// test before any reader runs.
        /// </summary>
        private static XmlNode Node(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        /// <summary>
        /// Checks one property of each file in order. File 0's single OS 88002 is expected as
        /// Windows10_64bit, file 1's .zip name as the Zip extension, and file 2's TypeId 4 as the
        /// manifest file type.
        /// </summary>
        [Fact]
        public void RecordWithSeveralFilesIsRead()
        {
            var messages = new List<string>();
            var record = new DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(Node(GoodRecord), messages);

            Assert.NotNull(record);
            Assert.Equal(29001, record.RecordId);
            Assert.Equal(3, record.Files.Count);
            Assert.Equal(DownloadCenterTypes.OperatingSystem.Windows10_64bit, record.Files[0].OSes.Single());
            Assert.Equal(DownloadCenterFile.FileExtensionType.Zip, record.Files[1].FileExtension);
            Assert.Equal(DownloadCenterTypes.FileType.DSAManifest, record.Files[2].FileType);
            // the unknown OS id, the missing hash and the manifest's missing size are warnings, not errors
            Assert.Contains(messages, m => m.Contains("12345"));
            // File 0's Size of 1024 is expected unchanged even though reading the record also
            // produced warnings.
            Assert.Equal(1024, record.Files[0].Size);
        }

        /// <summary>
        /// The cases drop the RecordId element, drop the record's Name element, and turn TypeId 1
        /// into 77. string.Replace changes every occurrence, so the last case alters both type-1
        /// files.
        /// </summary>
        [Theory]
        [InlineData("<RecordId>29001</RecordId>", "")]
        [InlineData("<Name>Graphics Driver</Name>", "")]
        [InlineData("<TypeId>1</TypeId>", "<TypeId>77</TypeId>")]
        public void RecordBreakingARuleIsRejectedWithAMessage(string part, string replacement)
        {
            var messages = new List<string>();
            var record = new DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(Node(GoodRecord.Replace(part, replacement)), messages);

            // Rejection shows as a null record, and the reader is expected to have left its reason
            // in the message list.
            Assert.Null(record);
            Assert.NotEmpty(messages);
        }

        [Fact]
        public void RecordWithoutFilesIsRejected()
        {
            var messages = new List<string>();
            // Every header field is present but there is no Files element. The assertion below
            // matches the message text exactly, so rewording it in the reader breaks this test.
            var xml = @"<Record><RecordId>1</RecordId><Name>n</Name><Version>1</Version><ReleaseDate>2019-01-01</ReleaseDate><FileDate>2019-01-01</FileDate></Record>";

            Assert.Null(new DownloadCenterRecordController().ReadDownloadCenterRecordFromXml(Node(xml), messages));
            Assert.Contains("Record does not have any downloadable files.", messages);
        }

        [Fact]
        public void ProductIsReadAndAnIncompleteOneRejected()
        {
            var controller = new DownloadCenterProductController();
            // One message list serves both reads, so the closing NotEmpty check would also count
            // anything the first read had added.
            var messages = new List<string>();

            var product = controller.ReadDownloadCenterProductFromXml(Node("<Product><ProductId>126147</ProductId><ProductName>NUC Kit</ProductName><Model>NUC8BEB</Model></Product>"), messages);
            Assert.Equal(126147, product.ProductId);
            Assert.Equal("NUC8BEB", product.Model);

            // A product with only a ProductName, without ProductId or Model, is expected to come
            // back as null.
            Assert.Null(controller.ReadDownloadCenterProductFromXml(Node("<Product><ProductName>NUC Kit</ProductName></Product>"), messages));
            Assert.NotEmpty(messages);
        }

        [Fact]
        public void ManifestWithSeveralComponentsIsRead()
        {
            var messages = new List<string>();
            // Component Ids are expected to be numbered 0 and 1 in document order. Signature 1 of
            // component 0 is expected with its entity decoded, and the BIOS override 88001 is
            // expected as Windows10_32bit.
            var manifest = new ManifestController().ReadDSAManifestFromXml(Node(GoodManifest), messages);

            Assert.NotNull(manifest);
            Assert.Equal(29001, manifest.RecordId);
            Assert.Equal(ManifestTypes.RebootType.Deferred, manifest.Reboot);
            Assert.Equal("-s -overwrite", manifest.CommandParameters);
            Assert.Equal(new[] { "readme.txt" }, manifest.ExcludedFiles);
            Assert.Equal(2, manifest.Components.Count);
            Assert.Equal(new[] { 0, 1 }, manifest.Components.Select(c => c.Id));
            Assert.Equal(@"PCI\VEN_8086&DEV_3EA0", manifest.Components[0].HardwareSignatures[1]);
            Assert.Equal(DownloadCenterTypes.OperatingSystem.Windows10_32bit, manifest.Components[1].OsOverrides.Single());
        }

        /// <summary>
        /// Each case breaks one rule: the Graphics signatures are removed, the display mask becomes
        /// O.X.O (which MaskValidity also expects to be invalid), Speaker is an unknown component
        /// type, and an unrecognised Extra element sits inside Components.
        /// </summary>
        [Theory]
        [InlineData("<HardwareSignatures><Signature>PCI\\VEN_8086&amp;DEV_3E9B</Signature><Signature>PCI\\VEN_8086&amp;DEV_3EA0</Signature></HardwareSignatures>", "", "hardware signatures")]
        [InlineData("<VersionDisplayMask>X.X.O.O</VersionDisplayMask>", "<VersionDisplayMask>O.X.O</VersionDisplayMask>", "O.X.O")]
        [InlineData("<Type>Graphics</Type>", "<Type>Speaker</Type>", "type")]
        [InlineData("<Components>", "<Components><Extra/>", "Extra")]
        public void ManifestBreakingARuleIsRejectedWithAMessage(string part, string replacement, string expectedInMessage)
        {
            var messages = new List<string>();
            var manifest = new ManifestController().ReadDSAManifestFromXml(Node(GoodManifest.Replace(part, replacement)), messages);

            Assert.Null(manifest);
            // Expected messages take the form "29001: ...", tying each one to the manifest's
            // RecordId, and must name the offending value or item.
            Assert.Contains(messages, m => m.StartsWith("29001: ") && m.Contains(expectedInMessage));
        }

        [Fact]
        public void ManifestWrittenToXmlReadsBackTheSame()
        {
            var controller = new ManifestController();
            var original = controller.ReadDSAManifestFromXml(Node(GoodManifest), new List<string>());

            // The writer's output has a Manifests root, checked below, so the read-back takes its
            // Manifest child.
            var document = controller.DSAManifestToXmlDocument(original);
            // The culture is saved and then restored in finally, so the change cannot leak to
            // later code on this thread even when the read throws.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB"); // a day-first culture reads the dates back
            Manifest copy;
            try
            {
                copy = controller.ReadDSAManifestFromXml(document.DocumentElement["Manifest"], new List<string>());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal("Manifests", document.DocumentElement.Name);
            Assert.Equal(original.RecordId, copy.RecordId);
            Assert.Equal(original.CommandParameters, copy.CommandParameters);
            Assert.Equal(original.Reboot, copy.Reboot);
            // CreatedDate and FileDate are the fields the culture switch targets. Equal values
            // mean the written date format reads back to the same day and month under en-GB.
            Assert.Equal(original.CreatedDate, copy.CreatedDate);
            Assert.Equal(original.ExcludedFiles, copy.ExcludedFiles);
            Assert.Equal(original.Components.Select(c => c.Type), copy.Components.Select(c => c.Type));
            Assert.Equal(original.Components[0].HardwareSignatures, copy.Components[0].HardwareSignatures);
            Assert.Equal(original.Components[0].FileDate, copy.Components[0].FileDate);
            Assert.Equal(original.Components[1].OsOverrides, copy.Components[1].OsOverrides);
            Assert.Equal(original.Components[0].VersionDisplayMask, copy.Components[0].VersionDisplayMask);
        }

        /// <summary>
        /// X.X, with no O part, is expected to be invalid, as are empty parts (X..O, .X.O) and any
        /// letter other than X or O. O.X passing while O.X.O fails shows that validity depends on
        /// more than which letters appear.
        /// </summary>
        [Theory]
        [InlineData("X.X.O.O", true)]
        [InlineData("O.X", true)]
        [InlineData("O.X.O", false)]
        [InlineData("X..O", false)]
        [InlineData(".X.O", false)]
        [InlineData("X.X", false)]
        [InlineData("X.Y.O", false)]
        public void MaskValidity(string mask, bool valid)
        {
            Assert.Equal(valid, new MaskController().IsValidMask(mask));
        }

        [Fact]
        public void MaskComparesOnlyTheUnmaskedParts()
        {
            var masks = new MaskController();

            // With X.X.O.O on 26.20.100.7262 only the O positions are kept as numbers, giving
            // [100, 7262]. A version with fewer parts than the mask, or one that is not numeric,
            // gives null rather than a partial array.
            Assert.Equal(new[] { 100, 7262 }, masks.ApplyMaskForComparison("26.20.100.7262", "X.X.O.O"));
            Assert.Null(masks.ApplyMaskForComparison("26.20", "X.X.O.O"));
            Assert.Null(masks.ApplyMaskForComparison("not a version", "X.X.O.O"));
        }

        [Fact]
        public void MaskDisplaysMaskedPartsAsX()
        {
            var masks = new MaskController();

            // Masked positions print as lowercase x, while unmasked ones keep their original text,
            // leading zeros of 0000 included. A three-part mask that MaskValidity rejects gives
            // null for a four-part version.
            Assert.Equal("x.0000.101.5361", masks.ApplyMaskForDisplay("1.0000.101.5361", "X.O.O.O"));
            Assert.Equal("x.x.100.7262", masks.ApplyMaskForDisplay("26.20.100.7262", "X.X.O.O"));
            Assert.Null(masks.ApplyMaskForDisplay("26.20.100.7262", "O.X.O"));
        }
    }
}
