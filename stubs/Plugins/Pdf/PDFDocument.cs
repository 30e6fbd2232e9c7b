// Stand-in for Paroxe.PdfRenderer.PDFDocument, PDFPage and PDFRenderer: the PDF renderer plug-in's document model, reading documents with PdfPig; pages draw nothing.
using System;
using UnityEngine;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// A PDF document held in memory. A buffer PdfPig cannot open gives a document that is not
    /// valid and has no pages.
    /// </summary>
    public class PDFDocument
    {
        private readonly int pageCount;

        public PDFDocument(byte[] buffer, string password)
        {
            try
            {
                using (PdfPigDocument document = PdfPigDocument.Open(buffer))
                {
                    pageCount = document.NumberOfPages;
                    // Every page is read, so a document with a broken page is not valid.
                    for (int i = 0; i < pageCount; i++)
                    {
                        document.GetPage(i + 1);
                    }
                    IsValid = pageCount > 0;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Not a readable PDF document: " + e.Message);
            }
        }

        public bool IsValid { get; }

        public int GetPageCount() => pageCount;

        public PDFPage GetPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= pageCount)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            return new PDFPage();
        }
    }

    /// <summary>One page of a document.</summary>
    public class PDFPage
    {
        internal PDFPage()
        {
        }
    }

    /// <summary>Renders pages into textures of the asked size; the textures stay blank.</summary>
    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            return new Texture2D(width, height);
        }
    }
}
