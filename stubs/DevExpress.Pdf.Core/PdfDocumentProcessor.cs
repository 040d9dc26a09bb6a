// Stand-in for the DevExpress PDF processor (DevExpress.Pdf): PDF files read, searched for text and their
// pages copied into a new file, by PdfPig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Writer;
using PigDocument = UglyToad.PdfPig.PdfDocument;

namespace DevExpress.Pdf
{
    public enum PdfTextSearchStatus { NotFound, Found, Finished }

    public class PdfTextSearchParameters
    {
        public bool CaseSensitive { get; set; }
        public bool WholeWords { get; set; }
    }

    public class PdfTextSearchResults
    {
        internal PdfTextSearchResults(PdfTextSearchStatus status, int pageNumber) { Status = status; PageNumber = pageNumber; }
        public PdfTextSearchStatus Status { get; }
        /// <summary>The page of the text found, from 1.</summary>
        public int PageNumber { get; }
    }

    /// <summary>A page of a loaded file: its source and its text.</summary>
    public class PdfPage
    {
        internal PdfPage(PigDocument source, int number, string text) { Source = source; Number = number; Text = text; }
        internal PigDocument Source { get; }
        internal int Number { get; }
        internal string Text { get; }
    }

    public class PdfDocument
    {
        public List<PdfPage> Pages { get; } = new List<PdfPage>();
    }

    /// <summary>
    /// Loads a file, or creates an empty one that is written with its pages when disposed. FindText goes on
    /// from the last text found, page by page.
    /// </summary>
    public class PdfDocumentProcessor : IDisposable
    {
        private PigDocument source;
        private string createdPath;
        private int searchPage;
        private int searchIndex;
        private bool foundSinceStart;

        public PdfDocument Document { get; private set; } = new PdfDocument();

        public void LoadDocument(string path)
        {
            source?.Dispose();
            source = PigDocument.Open(path);
            Document = new PdfDocument();
            foreach (var page in source.GetPages())
                Document.Pages.Add(new PdfPage(source, page.Number, page.Text));
            searchPage = searchIndex = 0;
        }

        /// <summary>The same load: the pages are read at once, so the file is never held open after it.</summary>
        public void LoadDocument(string path, bool detachStreamAfterLoadComplete)
        {
            LoadDocument(path);
        }

        public void CreateEmptyDocument(string path)
        {
            createdPath = path;
            Document = new PdfDocument();
            searchPage = searchIndex = 0;
        }

        public PdfTextSearchResults FindText(string text, PdfTextSearchParameters parameters)
        {
            string pattern = Regex.Escape(text);
            if (parameters.WholeWords) pattern = @"\b" + pattern + @"\b";
            var regex = new Regex(pattern, parameters.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            for (; searchPage < Document.Pages.Count; searchPage++, searchIndex = 0)
            {
                Match m = regex.Match(Document.Pages[searchPage].Text, searchIndex);
                if (m.Success)
                {
                    searchIndex = m.Index + Math.Max(1, m.Length);
                    foundSinceStart = true;
                    return new PdfTextSearchResults(PdfTextSearchStatus.Found, searchPage + 1);
                }
            }
            searchPage = searchIndex = 0;
            bool finished = foundSinceStart;
            foundSinceStart = false;
            return new PdfTextSearchResults(finished ? PdfTextSearchStatus.Finished : PdfTextSearchStatus.NotFound, 0);
        }

        public void Dispose()
        {
            if (createdPath != null)
            {
                var builder = new PdfDocumentBuilder();
                foreach (PdfPage page in Document.Pages) builder.AddPage(page.Source, page.Number);
                File.WriteAllBytes(createdPath, builder.Build());
                createdPath = null;
            }
            source?.Dispose();
            source = null;
        }
    }
}
