/*
 * When the component starts, it appends the application's persistent data path to a UI text
 * notice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Paroxe.PdfRenderer.Examples
{
	public class ShowPersistentData : UIBehaviour
	{
		[SerializeField]
	    Text m_Notice;

	    protected override void Start()
	    {
	        base.Start();
	        m_Notice.text += " " + Application.persistentDataPath;
	    }
	}
}
