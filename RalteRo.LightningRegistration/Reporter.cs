/*
 * Builds a report for a card analysis by mail-merging its card id and ampere into a Word template
 * and rendering the result as PDF bytes in memory. It stores rows carrying those bytes in the
 * Reports table through LINQ to SQL, then offers a save dialog that writes the merged document to
 * a chosen file and opens it. The constructor sets the document library's license and registers a
 * handler that continues in trial mode once the free limit is reached. Report maps the table's
 * columns, Registrations is the data context, and DebugTextWriter receives and discards the
 * context's SQL log. Database failures go to MainWindowViewModel.AlertMissingDb and do not stop
 * the save dialog.
 */
using System.Data.Linq.Mapping;
using System.Linq;
using System;
using System.IO;
using Version = GemBox.Document.Version;

using System.Windows.Forms;
using RalteRo.LightningReader;


using GemBox.Document;
using GemBox.Document.MailMerging;
using GemBox.Document.Tables;

using System.Data.Linq;

namespace RalteRo.LightningRegistration
{
    public class Reporter
    {
        public Registrations db { get; set; }
        public Reporter()
        {
            ComponentInfo.SetLicense("FREE-LIMITED-KEY");
            ComponentInfo.FreeLimitReached += ComponentInfoTrialRenewer;
        }

        static void ComponentInfoTrialRenewer(object sender, FreeLimitEventArgs eventArg)
        {
            eventArg.FreeLimitReachedAction = FreeLimitReachedAction.ContinueAsTrial;
        }


        public void Generate(CardAnalysis cardAnalysis)
        {
            // The template path is relative to the working directory.
            var document = DocumentModel.Load("./Templates/ReportTemplate.docx");

            Report report = new Report();
            report.CardId = cardAnalysis.CardId;
            report.Ampere = cardAnalysis.Ampere;

            // Fills the template's merge fields from the report object's CardId and Ampere
            // properties.
            document.MailMerge.Execute(report);


            // just for debug
            document.Save("test.docx");

            //we create a save filedialog to allow user chose path and filename and open the saved file.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "PDF file|*.pdf";
            dialog.Title = "Save pdf File";

            // The stream is closed once the PDF is written, but MemoryStream.ToArray still returns
            // its bytes afterwards.
            MemoryStream stream = new MemoryStream();
            using (stream)
            {
                document.Save(stream, SaveOptions.PdfDefault);
            }

            // SQL-Stuff
            using (Registrations db = this.db = new Registrations(
                    @"Data Source=(LocalDB)\v11.0;"
                    + "AttachDbFilename=|DataDirectory|\\ReportArchive.mdf;"
                    + "Integrated Security=True")
                ) {

                try {
                Report report2 = new Report();
                report2.CardId = cardAnalysis.CardId;
                report2.Ampere = cardAnalysis.Ampere;
                report2.PDF = stream.ToArray();

                db.Log = new DebugTextWriter();
    

                db.Reports.InsertOnSubmit(report2);
                db.Reports.InsertOnSubmit(report2);
                db.Reports.InsertOnSubmit(report2);
                db.Reports.InsertOnSubmit(report2);

                // Id is database-generated, so SubmitChanges writes the new key back into
                // report2.Id.
                db.SubmitChanges();


                Table<Report> rt = db.GetTable<Report>();
                foreach (Report rep in db.Reports)
                    { }

                var a = from rep in rt select rep;
                foreach (var rep in a)
                    { }

                foreach (var rep in db.Reports)
                    { }

                } catch (Exception e) { MainWindowViewModel.AlertMissingDb(e); }

            }

            // The save dialog runs whether or not the database step succeeded.
            if (dialog.ShowDialog() == DialogResult.OK) 
            {
                document.Save(dialog.FileName);

                try
                {
                    // Failures to open the saved file are ignored.
                    System.Diagnostics.Process.Start(dialog.FileName);
                }
                catch { }
            }


        }
        /// <summary>
        /// Maps the Reports table for LINQ to SQL; Storage points each column at its backing field,
        /// and each setter assigns only when the value changes.
        /// </summary>
        [Table(Name = "Reports")]
        public class Report
        {
            int _Id;
            int _CardId;
            double _Ampere;

            byte [] _PDF;

            [Column(IsPrimaryKey = true, IsDbGenerated = true, Storage = "_Id")]
            public int Id
            {
            get { return this._Id; }
            set
                {
                    if ((_Id != value))
                    {
                        this._Id = value;
                    }
                }
            }

            [Column(Storage = "_CardId")]
            public int CardId
            {
                get { return this._CardId; }
                set
                {
                    if ((_CardId != value))
                    {
                        this._CardId = value;
                    }
                }
            }

            [Column(Storage = "_Ampere")]
            public double Ampere
            {
                get { return this._Ampere; }
                set
                {
                    if ((_Ampere != value))
                    {
                        this._Ampere = value;
                        }
                }
            }

            [Column(Storage = "_PDF")]
            public byte[] PDF
            {
                get { return this._PDF; }
                set
                {
                    if ((_PDF != value))
                    {
                        this._PDF = value;
                        }
                }
            }
        }


        [Database]
public class Registrations : DataContext
{

    // Table for Registration
    public Table<Report> Reports
    {
        get
        {
            return this.GetTable<Report>();
        }
    }

    // Constructor
    public Registrations(string connection) : base(connection) { }
}

/// <summary>
/// Accepts every write and discards it; Encoding is overridden because TextWriter requires it.
/// </summary>
private class DebugTextWriter : System.IO.TextWriter
{
    public override void Write(char[] buffer, int index, int count)
    {
    }
    public override void Write(string value)
    {
    }
    public override System.Text.Encoding Encoding
    {
        get { return System.Text.Encoding.Default; }
    }
}

    }
}
