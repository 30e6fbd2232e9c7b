/*
 * At start, renders one page of the bundled sample PDF into a 1024x1024 texture and assigns it to
 * this object's mesh material.
 */
using UnityEngine;

namespace Paroxe.PdfRenderer.Examples
{
    public class PDFDocumentRenderToTextureExample : MonoBehaviour
    {
		public int m_Page;

        private void Start()
        {
			PDFDocument doc = new PDFDocument (PDFBytesSupplierExample.PDFSampleByteArray, "");

			if (doc.IsValid) {
				int pageCount = doc.GetPageCount ();

				PDFRenderer renderer = new PDFRenderer ();
				// The modulo wraps m_Page into range; for example, page 7 of a 5-page document
				// renders page 2.
				Texture2D tex = renderer.RenderPageToTexture (doc.GetPage (m_Page % pageCount), 1024, 1024);

				tex.filterMode = FilterMode.Bilinear;
				tex.anisoLevel = 8;

				GetComponent<MeshRenderer>().material.mainTexture = tex;
			}
        }
	}
}
