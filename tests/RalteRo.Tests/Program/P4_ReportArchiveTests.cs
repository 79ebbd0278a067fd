/*
 * Checks how ReportLine shows data integrity as two percentages and picks the detector shape
 * image.
 */
using System;
using System.Globalization;
using System.Threading;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    public class P4_ReportArchiveTests
    {
        static ReportLine Line(DetectorShapes shape, double high, double low)
        {
            return new ReportLine(1, 987, new DateTime(2026, 1, 2), 12.5, 3, 4, "Mast", shape, high, low);
        }

        [Fact]
        public void P4_ReportLine_ShowsIntegrityAsTwoPercentagesAndTheShapeImage()
        {
            // Invariant culture fixes '.' as the decimal separator in the expected strings. The
            // finally block restores the thread's culture for later tests.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var round = Line(DetectorShapes.Round, 0.9731, 0.88);
                // Each value is shown as a percentage with one decimal: 0.9731 gives 97.3% and
                // 0.88 gives 88.0%. NaN is shown as N/A.
                Assert.Equal("97.3%/88.0%", round.DataIntegrity);
                Assert.Equal("Resources/Images/shape_type_circle.png", round.DetectorShape);

                var square = Line(DetectorShapes.Square, double.NaN, 1);
                Assert.Equal("N/A/100.0%", square.DataIntegrity);
                Assert.Equal("Resources/Images/shape_type_rect.png", square.DetectorShape);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
