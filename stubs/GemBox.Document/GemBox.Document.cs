// Stand-in for GemBox.Document (commercial, not served here): only the members that the
// Lightning Registration program calls. Compile surface; the document work follows.
using System;
using GemBox.Document.MailMerging;

namespace GemBox.Document
{
    public enum FreeLimitReachedAction { ThrowException, Stop, ContinueAsTrial }

    public class FreeLimitEventArgs : EventArgs
    {
        public FreeLimitReachedAction FreeLimitReachedAction { get; set; }
    }

    /// <summary>The library's licence entry points; this stand-in has no free limit.</summary>
    public static class ComponentInfo
    {
        public static void SetLicense(string serialKey) { }

        public static event EventHandler<FreeLimitEventArgs> FreeLimitReached;
    }

    public sealed class Version
    {
    }

    public sealed class DocumentModel
    {
        public MailMerge MailMerge { get; } = new MailMerge();

        public static DocumentModel Load(string path) => throw new NotImplementedException();

        public void Save(string path) => throw new NotImplementedException();
    }
}

namespace GemBox.Document.MailMerging
{
    public sealed class MailMerge
    {
        public int Execute(object source) => throw new NotImplementedException();
    }
}

namespace GemBox.Document.Tables
{
    // Reporter imports this namespace; a namespace exists in an assembly only through its types.
    public sealed class Table
    {
    }
}
