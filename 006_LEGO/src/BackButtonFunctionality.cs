/*
 * Handles the device back key (Escape) for a scene. On each key release, unless one of the listed
 * overlay objects is active, it switches rendering to the high performance profile. Then, in order
 * of preference, it clicks an override button, steps the state manager back, or quits the
 * application.
 */
using LEGO.CollectAndBuild;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Class that exposes Back Button Functionality in a very generic 
/// way.
/// </summary>
public class BackButtonFunctionality : MonoBehaviour
{
    public StateManager stateManager;

    public Button backButtonOverride;

    public List<GameObject> listOverlays;

    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape) && IsBackButtonFunctionalityActive())
        {
            //Set the high performance profile when the user comes back
            OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1f);
            // When an override button is assigned, the state manager and quit branches are skipped
            // entirely, even if that button is hidden or not interactable; in that case the key
            // press only changes the rendering profile.
            if (backButtonOverride != null)
            {
                if (backButtonOverride.gameObject.activeInHierarchy && backButtonOverride.interactable)
                {
                    backButtonOverride.onClick?.Invoke();
                    return;
                }                                                
            }
            else if (stateManager.GetPreviousStackSize() > 0)
            {
                // Back is used only while the previous-state stack holds at least one entry; at
                // the root the application quits instead.
                stateManager.Back();
            }
            else
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Returns false as soon as any non-null overlay is active in the hierarchy; a null or empty
    /// list leaves back handling active.
    /// </summary>
    public bool IsBackButtonFunctionalityActive()
    {
        //Active check on all overlays
        if (listOverlays != null)
        {
            foreach (var item in listOverlays)
            {
                if (item != null && item.activeInHierarchy)
                {
                    return false;
                }
            }
        }       

        return true;
    }
}
