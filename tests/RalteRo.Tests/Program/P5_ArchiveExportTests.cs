/*
 * Writes a report archive with ReportSaver.SaveReportData and opens it as a zip. A report with a
 * PDF yields an XML entry that reads back through DataContractSerializer with its track data,
 * followed by a PDF entry holding the same bytes. A report without a PDF still gets a PDF entry,
 * and it is empty.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    public class P5_ArchiveExportTests
    {
        [Fact]
        public void P5_SaveReportData_ZipHoldsTheReportAsXmlWithItsTrackDataAndItsPdf()
        {
            var report = new Reports { Id = 7, CardId = 987, Ampere = 12.5, Timestamp = new DateTime(2026, 1, 2, 3, 4, 5), PdfFile = new byte[] { 37, 80, 68, 70 } };
            // The track links back to report 7 both by ReportsId and by its Reports reference.
            report.TrackData.Add(new TrackData { Id = 3, ReportsId = 7, Track2 = new byte[] { 9, 8 }, TrackTypeHiCo = true, Reports = report });
            // GetTempFileName creates an empty file. SaveReportData writes the archive to that
            // path, and the finally block deletes it.
            var path = Path.GetTempFileName();
            try
            {
                new ReportSaver().SaveReportData(report, path);

                using (var zip = new ZipArchive(File.OpenRead(path)))
                {
                    // Entry names join the card id, the report id and the timestamp as
                    // yyyyMMdd-HHmmss. The XML entry comes first and the PDF second.
                    Assert.Equal(new[] { "Raw_987_7_20260102-030405.xml", "Report_987_7_20260102-030405.pdf" }, zip.Entries.Select(e => e.FullName));
                    Reports back;
                    using (var xml = zip.Entries[0].Open())
                        back = (Reports)new DataContractSerializer(typeof(Reports)).ReadObject(xml);
                    Assert.Equal(987, back.CardId);
                    Assert.Equal(12.5, back.Ampere);
                    var track = back.TrackData.Single();
                    Assert.Equal(new byte[] { 9, 8 }, track.Track2);
                    Assert.Equal(7, track.ReportsId);
                    // The stored PDF bytes must equal the report's PdfFile exactly.
                    var pdf = new MemoryStream();
                    using (var stored = zip.Entries[1].Open())
                        stored.CopyTo(pdf);
                    Assert.Equal(report.PdfFile, pdf.ToArray());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void P5_SaveReportData_AReportWithoutPdfGetsAnEmptyPdfEntry()
        {
            var report = new Reports { Id = 8, CardId = 987, Timestamp = new DateTime(2026, 1, 2, 3, 4, 5) };
            var path = Path.GetTempFileName();
            try
            {
                new ReportSaver().SaveReportData(report, path);

                using (var zip = new ZipArchive(File.OpenRead(path)))
                {
                    Assert.Equal("Report_987_8_20260102-030405.pdf", zip.Entries[1].FullName);
                    // Without PdfFile, the PDF entry still exists and has length 0.
                    Assert.Equal(0, zip.Entries[1].Length);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
