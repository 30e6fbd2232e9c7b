/*
 * Shows its GameObject while the PDF viewer holds a document and hides it once the document is
 * unloaded; its reset action sends the assigned viewer to page 0.
 */
using UnityEngine;
using Paroxe.PdfRenderer;

namespace LEGO.CollectAndBuild
{
    public class BackToTop : MonoBehaviour
    {
        [SerializeField]
        protected PDFViewer pdfViewer;

        public void PDFDocumentLoaded(PDFViewer sender, PDFDocument document)
        {
            this.gameObject.SetActive(true);
        }

        public void PDFDocumentUnloaded(PDFViewer sender, PDFDocument document)
        {
            this.gameObject.SetActive(false);
        }

        public void ResetPDFProgress()
        {
            pdfViewer.GoToPage(0);
        }
    }
}
