/*
 * Shows a PDF viewer and back button, then loads the PDF at the configured URL from the web. Back
 * unloads the document and hides both objects again.
 */
using UnityEngine;
using Paroxe.PdfRenderer;

public class SimplifiedPDFViewerFlow : MonoBehaviour
{
    [SerializeField] protected PDFViewer pdfViewer;

    [SerializeField]
    protected string url = "";
    [SerializeField]
    protected GameObject backButton;
    public void LoadPDF()
    {
        backButton.SetActive(true);
        pdfViewer.gameObject.SetActive(true);
        pdfViewer.LoadDocumentFromWeb(url, 0);
    }    
    public void Back()
    {
        pdfViewer.UnloadDocument();
        pdfViewer.gameObject.SetActive(false);
        backButton.SetActive(false);
    }
}
