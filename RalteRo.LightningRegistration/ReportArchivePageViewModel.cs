/*
 * Lists archived reports, filters them from a search box, and exports a chosen report as a PDF or
 * as a zip of its data. Activate reloads every row from ReportArchiveContext, newest first, into
 * ReportLine objects and wraps the new list in its default collection view filtered by
 * ReportLineFilter. Setting SearchField, or running SearchCommand, reparses the text in
 * PrepareSearch into SearchColumnName and SearchText and refreshes the view. The save commands
 * pass the clicked ReportLine to a ReportSaver, which reloads the full report by Id and asks for a
 * target file through a save dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using GemBox.Document;
using Microsoft.Win32;
using RalteRo.LightningReader;
using System.Threading;
using System.Globalization;

namespace RalteRo.LightningRegistration
{

    public class ReportArchivePageViewModel : PageViewModelBase
    {
        private string _searchField;
        public List<ReportLine> ReportLines { get; set; } = new List<ReportLine>();
        /// <summary>
        /// Before the first Activate the view is null, so the text is only stored; after that,
        /// every change reparses the search and refreshes the filtered rows.
        /// </summary>
        public string SearchField { get { return _searchField; } set { _searchField = value; if (ReportView != null) { PrepareSearch();  ReportView.Refresh(); } } }
        public PageViewModelBase CurrentView { get; set; }
        public List<System.Windows.Controls.Button> PageButtons { get; set; }
        
        public ReportArchivePageViewModel()
        {
            Configuration.Style("WhiteToRedButtonStyle");

            CurrentView = this;
            // Column names typed as 'column=text' are title-cased with the culture of the thread
            // that built this view model.
            textInfo = cultureInfo.TextInfo;

            ViewModelNavigator.Register(NavigationPageId.ReportShow, this);
        }

        public override void Activate()
        {
            // An empty SearchText matches every row in ReportLineFilter, because IndexOf with an
            // empty string returns 0, so a reactivated page starts with the full list.
            SearchField = "";
            SearchText = "";

            RetrieveReports();

            // RetrieveReports assigns a new list, so the view must be fetched again afterwards and
            // the filter attached to that new view.
            ReportView = CollectionViewSource.GetDefaultView(ReportLines);
            ReportView.Filter = ReportLineFilter;
        }

        private void RetrieveReports()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                using (var context = new ReportArchiveContext())
                {
                    // Any exception is swallowed. A failure before the list is replaced keeps the
                    // previous rows, and a failure during enumeration leaves the rows read so far;
                    // in both cases no change notification is sent.
                    context.Database.Connection.Open();
                    var reports = context.Reports
                        .OrderByDescending(r => r.Timestamp);
                    ReportLines = new List<ReportLine>();
                    foreach (Reports report in reports)
                    {
                        // Null Ampere and stripe integrity values become NaN, and the stored shape
                        // number is cast to DetectorShapes.
                        ReportLines.Add(
                            new ReportLine(
                                report.Id,
                                report.CardId,
                                report.Timestamp,
                                report.Ampere ?? Double.NaN,
                                report.Distance,
                                report.DetectorCrossSection,
                                report.Installation,
                                (DetectorShapes) report.DetectorShape ,
                                report.HighCoComplete ?? Double.NaN,
                                report.LowCoComplete ?? Double.NaN
                                )
                            );


                    }

                    OnPropertyChanged("ReportLines");
                }
            }
            catch (Exception e)
            {
            }
        }

        private string SearchColumnName { get; set; }
        private string SearchText { get; set; }
        private CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        private TextInfo textInfo;

        /// <summary>
        /// Example: 'cardid=42' gives col 'cardid', which is title-cased to 'Cardid' and matches
        /// 'CardId' ignoring case, so SearchColumnName becomes 'CardId' and SearchText becomes
        /// '42'. Text without '=' searches all columns.
        /// </summary>
        private void PrepareSearch()
        {
            SearchText = SearchField;

            if (SearchField.Contains("="))
            {
                // With an empty ReportLines the indexer throws before SearchColumnName is reset,
                // and the catch leaves SearchText as the whole input.
                try
                {
                    //Split by '=' and Titlecase
                    string[] splits = SearchField.Split('=');
                    string col = splits[0];
                    col.ToLower();
                    col = textInfo.ToTitleCase(col);

                    //Get element if existing
                    var props = ReportLines[0].GetType().GetProperties();
                    SearchColumnName = null;
                    // Only properties are searched, so the Id field can never be chosen. If
                    // several property names contain col, the last one in GetProperties order
                    // wins; if none does, the search falls back to all columns using only the text
                    // after '='.
                    foreach (var prop in props)
                    {
                        if (prop.Name.IndexOf(col, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            SearchColumnName = prop.Name;
                        }
                    }

                    // For 'a=b=c' only 'b' becomes the search text.
                    SearchText = splits[1];

                }
                catch (Exception e)
                { }
            }
            else
                SearchColumnName = null;
        }

        /// <summary>
        /// With a column name, that property's text must contain SearchText case-sensitively, and
        /// Date is formatted with the configured DateFormatString first. Without a column name, the
        /// date test is case-sensitive and the other listed columns are compared ignoring case.
        /// </summary>
        private bool ReportLineFilter(object item)
        {
            bool found = false;

            ReportLine tab = item as ReportLine;
            tab.Date?.ToString(Configuration.Locals("DateFormatString")).Contains(SearchText);

            //If Column name is given, look for match in the specified attribute
            if (SearchColumnName != null)
            {
                // A null property value throws inside the try, and the row is then hidden.
                try
                {
                    if (SearchColumnName.Equals("Date"))
                        found = (tab.GetType().GetProperty(SearchColumnName).GetValue(tab) as DateTime?).Value.ToString(Configuration.Locals("DateFormatString")).Contains(SearchText);
                    else
                        found = tab.GetType().GetProperty(SearchColumnName).GetValue(tab).ToString().Contains(SearchText);
                }
                catch (Exception e)
                { }
            }
            else if (tab.Date?.ToString(Configuration.Locals("DateFormatString")).Contains(SearchText) == true
                    || tab.CardId.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || tab.InstallationText.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || tab.Ampere.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || tab.Distance.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || tab.DetectorCrossSection.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || tab.DataIntegrity.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                found = true;

            return found;
        }
        
        /// <summary>
        /// Exports the clicked row as a zip of XML data and PDF; the command parameter must be a
        /// ReportLine.
        /// </summary>
        public ICommand RawSaveCommand
        {
            get
            {
                return new RelayCommand(
                    parameter =>
                        { ReportSaver.SaveExportData(parameter as ReportLine); }
                    );
            }
        }

        /// <summary>
        /// Saves the clicked row's stored PDF to a file the user picks, then opens it.
        /// </summary>
        public ICommand GridSelectCommand
        {
            get
            {
                return new RelayCommand(
                    parameter =>
                        { ReportSaver.SavePdfFile(parameter as ReportLine); }
                    );
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand(
                    parameter =>
                        {
                            // A null parameter keeps the current text; assigning SearchField
                            // already reparses and refreshes, so the two calls after it repeat
                            // that work.
                            SearchField = parameter == null ? SearchField : parameter.ToString();
                            PrepareSearch();
                            ReportView.Refresh();
                        });
            }
        }

        public ICommand NewScanCommand
        {
            get
            {
                return new RelayCommand(
                    parameter =>
                        {
                            Messenger.Publish(new ViewModelNavigator.Navigation(NavigationPageId.FrontPage));
                        });
            }
        }

        public ICollectionView ReportView { get; private set; }

        /// <summary>
        /// One saver per page view model; ReportSaver holds no state between calls.
        /// </summary>
        protected ReportSaver ReportSaver = new ReportSaver();
        private static Random rnd = new Random();
    }

    /// <summary>
    /// Flattened display form of one stored report; PrepareSearch and ReportLineFilter read its
    /// public properties by reflection.
    /// </summary>
    public class ReportLine
    {
        /// <summary>
        /// A public field rather than a property, so column searches never see it; SavePdfFile and
        /// GetReports use it to reload the stored report.
        /// </summary>
        public int Id;

        public DateTime? Date { get; set; }
        public int CardId { get; set; }
        public string InstallationText { get; set; }
        public double Ampere { get; set; }
        public double Distance { get; set; }
        public double DetectorCrossSection { get; set; }
        /// <summary>
        /// Holds an image resource path rather than a shape name.
        /// </summary>
        public string DetectorShape { get; set; }
        public string DataIntegrity { get; set; }

        
        public string SavePDFImage { get; set; }
        public string Test { get; set; }

        private string searchString { get; set; }

        public ReportLine(int id, int cardId, DateTime? date, double ampere, double distance, double detectorCrossSection, string installationText, DetectorShapes detectorShape, double stripeOneIntegrity, double stripeTwoIntegrity)
        {
            Id = id;
            CardId = cardId;
            Date = date;
            Ampere = ampere;
            InstallationText = installationText;
            Distance = distance;
            DetectorCrossSection = detectorCrossSection;
            // Round shows the circle image; every other shape shows the rectangle image.
            DetectorShape = detectorShape == DetectorShapes.Round ? @"Resources/Images/shape_type_circle.png" : @"Resources/Images/shape_type_rect.png";
            // Example: 0.953 and a value that SqlFix maps to null give '95.3%/' followed by
            // Configuration.Unavailable; the 'F1' format uses the current culture's decimal
            // separator.
            DataIntegrity = ((stripeOneIntegrity.SqlFix() == null ? Configuration.Unavailable : (100.0 * stripeOneIntegrity).ToString("F1") + "%") + "/" + (stripeTwoIntegrity.SqlFix() == null ? Configuration.Unavailable : (100.0 * stripeTwoIntegrity).ToString("F1") + "%"));
            SavePDFImage = @"Resources/Images/save_pdf_icon.png";
            Test = Configuration.Locals("DateFormatString");
        }
    }

    public class ReportSaver
    {
        /// <summary>
        /// Fills the configured ExportFileNameFormat with the prefix as {0}, the card id as {1},
        /// the report id as {2}, the timestamp formatted by ExportFileTimeFormat as {3} and the
        /// file type as {4}; a missing timestamp uses the current time.
        /// </summary>
        private string GenerateFileName(string prefix, Reports report, string filetype)
        {
            var timestamp = report.Timestamp ?? DateTime.Now;
            return String.Format(Configuration.Locals("ExportFileNameFormat"), prefix, report.CardId, report.Id, timestamp.ToString(Configuration.Locals("ExportFileTimeFormat")), filetype);
        }

        public void SavePdfFile(ReportLine reportLine)
        {
            var cardId = reportLine.CardId;

            using (var context = new ReportArchiveContext())
            {
                var reports = context.Reports
                    .Where(r => r.Id == reportLine.Id);

                // Nothing happens when the report no longer exists or has no stored PDF.
                Reports report = reports.FirstOrDefault();

                if (report != null && report.PdfFile != null)
                {
                    var dialog = new Microsoft.Win32.SaveFileDialog();

                    dialog.FileName = GenerateFileName(Configuration.Locals("ReportFileNamePrefix"), report, "pdf");
                    dialog.Filter = Configuration.Locals("DialogPdfFilterText");
                    dialog.Title = Configuration.Locals("DialogPdfSaveText");

                    byte[] PdfFile = report.PdfFile.ToArray();

                    var result = dialog.ShowDialog();
                    // Only a confirmed dialog writes the file; File.Create replaces an existing
                    // file of that name.
                    if (result == true)
                    {
                        Stream pdfStream = new MemoryStream(PdfFile);

                        using (var fileStream = System.IO.File.Create(dialog.FileName))
                        {
                            pdfStream.CopyTo(fileStream);
                        }

                        System.Diagnostics.Process.Start(dialog.FileName);    // Open exported in user-set program
                    }
                }
            }
        }

        public void SaveExportData(ReportLine reportLine)
        {
            // The report must still exist, because a null result from GetReports makes
            // GenerateFileName throw.
            var report = GetReports(reportLine);
            var dialog = new Microsoft.Win32.SaveFileDialog();

            dialog.FileName = GenerateFileName(Configuration.Locals("ExportFileNamePrefix"), report, "zip");
            dialog.Filter = Configuration.Locals("DialogExportFilterText");
            dialog.Title = Configuration.Locals("DialogExportSaveText");

            var result = dialog.ShowDialog();
            if (result != true)
                return;

            SaveReportData(report, dialog.FileName);
        }

        /// <summary>
        /// Writes a zip holding an XML serialization of the report and its track data, followed by
        /// the PDF, each named by GenerateFileName; FileMode.Create overwrites an existing target.
        /// </summary>
        public void SaveReportData(Reports report, string targetFileName)
        {
            // Save ZIP of PDF and report serialization
            using (FileStream fs = new FileStream(targetFileName, FileMode.Create))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                var rowEntry = archive.CreateEntry(GenerateFileName(Configuration.Locals("RawFileNamePrefix"), report, "xml"));
                using (StreamWriter writer = new StreamWriter(rowEntry.Open()))
                {
                    SerializeReports(report, writer);
                }

                var pdfEntry = archive.CreateEntry(GenerateFileName(Configuration.Locals("ReportFileNamePrefix"), report, "pdf"));
                // An entry with no content is still written if PdfFile is empty or missing.
                using (var pdfStream = new MemoryStream(report.PdfFile ?? new byte[0]))
                {
                    pdfStream.CopyTo(pdfEntry.Open());
                }
            }
        }

        protected Reports GetReports(ReportLine reportLine)
        {
            using (var context = new ReportArchiveContext())
            {
                // TrackData is loaded eagerly because the context is disposed before
                // SerializeReports reads that collection.
                return context.Reports.Include(r => r.TrackData).Where(r => r.Id == reportLine.Id).FirstOrDefault();
            }
        }
        
        protected void SerializeReports(Reports report, TextWriter writer)
        {
            // Until no circular references exist any more
            var reportCopy = new Reports()
            {
                Ampere = report.Ampere,
                CardId = report.CardId,
                Id = report.Id,
                Installation = report.Installation,
                InstallationPlacement = report.InstallationPlacement,
                LowCoComplete = report.LowCoComplete,
                OperatorId = report.OperatorId,
                PdfFile = report.PdfFile,
                ReplacementDate = report.ReplacementDate,
                Timestamp = report.Timestamp,
                HighCoComplete = report.HighCoComplete,
                Distance = report.Distance,
                Confidence = report.Confidence,
                DetectorCrossSection = report.DetectorCrossSection,
                InstallationDate = report.InstallationDate,
                DetectorShape = report.DetectorShape
            };
            // The copies carry only scalar values and ReportsId, with no navigation back to the
            // report, so the serializer sees a tree; report.TrackData must be loaded, or this
            // throws.
            List<TrackData> trackDataCopies = report.TrackData.Select(t => new TrackData() {
                Id = t.Id,
                ReportsId = t.ReportsId,
                Track1 = t.Track1,
                Track2 = t.Track2,
                Track3 = t.Track3,
                TrackTypeHiCo = t.TrackTypeHiCo
            }).ToList();
            reportCopy.TrackData = trackDataCopies;

            SerializeObj<Reports>(reportCopy, writer);
        }

        public static void SerializeObj<T>(T obj, TextWriter writer)
        {
            var serializer = new DataContractSerializer(typeof(T));
            // Writes indented XML through an XmlTextWriter over the caller's writer; the caller
            // owns and disposes that writer.
            serializer.WriteObject(new XmlTextWriter(writer) { Formatting = Formatting.Indented }, obj);
        }
    }
}
