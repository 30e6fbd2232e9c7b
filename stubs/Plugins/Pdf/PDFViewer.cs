// Stand-in for Paroxe.PdfRenderer.PDFViewer: the PDF renderer plug-in's viewer component, keeping the open document and current page; pages draw nothing.
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// Opens a document from a file or a URL, raises OnDocumentLoaded once it is read and
    /// OnCurrentPageChanged when GoToPage moves to another page (indices start at 0 and are kept
    /// inside the document). A document that cannot be read is not loaded.
    /// </summary>
    public class PDFViewer : MonoBehaviour
    {
        public enum PageFittingType
        {
            ViewerWidth
        }

        public delegate void DocumentEventHandler(PDFViewer sender, PDFDocument document);

        public delegate void PageChangedEventHandler(PDFViewer sender, int oldPageIndex, int newPageIndex);

        /// <summary>The viewer's inner parts; m_ScrollRect scrolls the pages.</summary>
        [Serializable]
        public class PDFViewerInternal
        {
            public ScrollRect m_ScrollRect;
        }

        public PDFViewerInternal m_Internal = new PDFViewerInternal();

        public event DocumentEventHandler OnDocumentLoaded;
        public event DocumentEventHandler OnDocumentUnloaded;
        public event PageChangedEventHandler OnCurrentPageChanged;

        public PageFittingType PageFitting { get; set; }

        public string FileURL { get; set; }

        public PDFDocument Document { get; private set; }

        public int CurrentPageIndex { get; private set; }

        public void LoadDocumentFromFile(string filePath, int pageIndex)
        {
            if (!File.Exists(filePath))
            {
                Debug.LogError("PDF file not found: " + filePath);
                return;
            }
            LoadDocument(new PDFDocument(File.ReadAllBytes(filePath), ""), pageIndex);
        }

        public void LoadDocumentFromWeb(string url, int pageIndex)
        {
            FileURL = url;
            StartCoroutine(LoadDocumentFromWebCo(url, pageIndex));
        }

        private IEnumerator LoadDocumentFromWebCo(string url, int pageIndex)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogError("PDF download failed: " + request.error);
                    yield break;
                }
                LoadDocument(new PDFDocument(request.downloadHandler.data, ""), pageIndex);
            }
        }

        private void LoadDocument(PDFDocument document, int pageIndex)
        {
            UnloadDocument();
            if (!document.IsValid)
            {
                return;
            }
            Document = document;
            CurrentPageIndex = Mathf.Clamp(pageIndex, 0, document.GetPageCount() - 1);
            OnDocumentLoaded?.Invoke(this, document);
        }

        public void UnloadDocument()
        {
            PDFDocument document = Document;
            if (document == null)
            {
                return;
            }
            Document = null;
            CurrentPageIndex = 0;
            OnDocumentUnloaded?.Invoke(this, document);
        }

        public void GoToPage(int pageIndex)
        {
            if (Document == null)
            {
                return;
            }
            int oldPageIndex = CurrentPageIndex;
            CurrentPageIndex = Mathf.Clamp(pageIndex, 0, Document.GetPageCount() - 1);
            if (CurrentPageIndex != oldPageIndex)
            {
                OnCurrentPageChanged?.Invoke(this, oldPageIndex, CurrentPageIndex);
            }
        }
    }
}
