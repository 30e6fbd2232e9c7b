/*
 * Remembers the last page viewed in each PDF, stored in PlayerPrefs under the file name without
 * its .pdf extension, and returns to that page when the document loads again. Each page change is
 * written as it happens.
 */
using System.Linq ;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer ;


namespace LEGO.CollectAndBuild
{
    [RequireComponent(typeof(PDFViewer))]
    public class SaveResumePDF : MonoBehaviour
    {

        /// <summary>
        /// Unique name for PlayerPref -- base on PDF name
        /// </summary>
        protected string name ;
        protected PDFViewer viewer ;

        void Awake()
        {
            viewer = GetComponent<PDFViewer>();
            viewer.OnDocumentLoaded += OnPDFLoaded ;
            viewer.OnCurrentPageChanged += OnPDFPageChanged ;
        }

        protected void OnPDFLoaded ( PDFViewer sender, PDFDocument document) {
            string[] url = sender.FileURL.Split('/') ;
            foreach ( string s in url) {
                if ( s.Contains(".pdf")) {
                    // E.g. a URL ending in /manual_01.pdf gives the key manual_01; the first path
                    // segment containing .pdf is used.
                    name = s.Substring(0, s.IndexOf(".pdf",System.StringComparison.InvariantCultureIgnoreCase) ) ;
                    Debug.Log ( "pdf save name: " + name) ;
                    if ( PlayerPrefs.HasKey ( name)){
                        // A stored index beyond the document's page count is reduced to that
                        // count.
                        sender.GoToPage ( Mathf.Min( PlayerPrefs.GetInt ( name), document.GetPageCount())) ;
                    }                       
                    break ;
                }
            }
        }

        protected void OnPDFPageChanged(PDFViewer sender, int oldePageIndex, int newPageIndex) {
            PlayerPrefs.SetInt ( name, newPageIndex) ;
        }
    }
}
