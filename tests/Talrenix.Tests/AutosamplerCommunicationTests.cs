/*
 * Checks how IdentifyAutosampler takes model, version and series from a raw version reply, how its
 * static factory picks a communication class from a port's FirmwareVersion, and how the two
 * version-number types compare.
 */
using System;
using Talrenix.Autosampler.Communication;
using Talrenix.Mirario;
using Xunit;

namespace Talrenix.Tests
{
    public class AutosamplerCommunicationTests
    {
        /// <summary>
        /// These replies keep their trailing carriage return, the form the identifier is handed.
        /// </summary>
        private const string Asx7100 = "TALRENIX Technologies ASX-7100HR V 1.2.5 12-Mar-2015, Build 12\r";
        /// <summary>
        /// This reply has another shape: a lower-case maker prefix, the version right after V, and
        /// the model later in the line.
        /// </summary>
        private const string Asx520 = "Talrenix Technologies ASFLASH V 4.29 ASX-520, 24-May-2010 24-May-2010 14:57:16\r";
        private const string Asx560 = "TALRENIX Technologies ASX-560 V 1.02.12 22-Dec-2009 14:42:46\r";

        [Fact]
        public void ModelAndVersionAreReadFromTheVersionReply()
        {
            var asx7100 = new IdentifyAutosampler(Asx7100);
            var asx520 = new IdentifyAutosampler(Asx520);
            var asx560 = new IdentifyAutosampler(Asx560);

            Assert.True(asx7100.is7x00Series);
            Assert.Equal("ASX-7100HR", asx7100.Model);
            Assert.Equal("1.2.5", asx7100.Version);
            Assert.True(asx520.is520Series);
            Assert.Equal("ASX-520", asx520.Model);
            Assert.Equal("4.29", asx520.Version);
            Assert.True(asx560.is560Series);
            Assert.Equal("ASX-560", asx560.Model);
        }

        [Fact]
        public void ErrorAndUnknownRepliesNameNoModel()
        {
            var error = new IdentifyAutosampler("Error:005 Illegal command\r");

            Assert.True(error.isError);
            // On an error reply Model throws ArgumentException rather than returning empty text.
            Assert.Throws<ArgumentException>(() => error.Model);
            // A reply that is neither a known model nor an error makes Version throw
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new IdentifyAutosampler("HELLO\r").Version);
        }

        [Fact]
        public void DriverIsPickedByTheFirmwareVersion()
        {
            Assert.IsType<ASX_5x0>(IdentifyAutosampler.AppropriateCommunicationInstance(new COMPort("DEMO") { FirmwareVersion = Asx520 }));
            Assert.IsType<ASX_7000>(IdentifyAutosampler.AppropriateCommunicationInstance(new COMPort("DEMO") { FirmwareVersion = Asx7100 }));
            // Unrecognised firmware gives null, so a caller must check for it.
            Assert.Null(IdentifyAutosampler.AppropriateCommunicationInstance(new COMPort("DEMO") { FirmwareVersion = "HELLO\r" }));
        }

        [Fact]
        public void VersionNumbersCompareByValue()
        {
            // Segments compare as numbers: 14 beats 9, although "1" sorts before "9" as text.
            Assert.True(new SegmentedVerNo("2.0.14") > new SegmentedVerNo("2.0.9"));
            Assert.True(new VersionNo("12") < new VersionNo("13"));
            // A missing trailing segment counts as zero, so 1.2 equals 1.2.0.
            Assert.Equal(0, VersionNo.Compare(new SegmentedVerNo("1.2"), new SegmentedVerNo("1.2.0")));
            Assert.False(new SegmentedVerNo("1.256").Dotted);
            // Comparing a plain VersionNo with a SegmentedVerNo throws, and Assert.Throws requires
            // exactly Exception.
            Assert.Throws<Exception>(() => new VersionNo("12") > new SegmentedVerNo("1.2"));
        }
    }
}
