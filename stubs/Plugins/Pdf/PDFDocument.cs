// Stand-in for Paroxe.PdfRenderer.PDFDocument, PDFPage and PDFRenderer: the PDF renderer plug-in's document model, reading documents with PdfPig; pages draw nothing.
using System;
using System.IO;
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
        private readonly float[] pageWidths = new float[0];
        private readonly float[] pageHeights = new float[0];

        public PDFDocument(byte[] buffer, string password)
        {
            try
            {
                using (PdfPigDocument document = string.IsNullOrEmpty(password)
                           ? PdfPigDocument.Open(buffer)
                           : PdfPigDocument.Open(buffer, new UglyToad.PdfPig.ParsingOptions { Password = password }))
                {
                    int count = document.NumberOfPages;
                    pageWidths = new float[count];
                    pageHeights = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        var page = document.GetPage(i + 1);
                        pageWidths[i] = (float)page.Width;
                        pageHeights[i] = (float)page.Height;
                    }
                    IsValid = count > 0;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Not a readable PDF document: " + e.Message);
            }
        }

        public bool IsValid { get; }

        public int GetPageCount() => pageWidths.Length;

        public PDFPage GetPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= pageWidths.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            return new PDFPage(this, pageIndex, new Vector2(pageWidths[pageIndex], pageHeights[pageIndex]));
        }
    }

    /// <summary>One page of a document, with its size in points.</summary>
    public class PDFPage
    {
        internal PDFPage(PDFDocument document, int pageIndex, Vector2 size)
        {
            Document = document;
            PageIndex = pageIndex;
            Size = size;
        }

        public PDFDocument Document { get; }
        public int PageIndex { get; }
        public Vector2 Size { get; }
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
