/*
 * Asset holding a StepPanelUI reference, created from the Dependency Links menu.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
	[CreateAssetMenu(menuName = "Dependency Links/Step PanelUI Link")]
	public class StepPanelUILink : ScriptableObject
	{
		public StepPanelUI stepPanelUI;
	}
}
