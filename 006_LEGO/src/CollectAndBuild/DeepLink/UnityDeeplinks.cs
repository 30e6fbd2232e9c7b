/*
 * Declares two serializable payload shapes for deep-link requests and replies, and a component
 * that survives scene loads. The component logs each deep-link string passed to onDeeplink and
 * forwards it to any OnDeeplink subscriber.
 */
using System;
using UnityEngine;

namespace LEGO.CollectAndBuild.DeepLink
{
  [Serializable]
  public class PayloadVO
  {
    public string action;
    public string returnURLScheme;
    public string sku;
    public string franchise;
    public string model;
    public string path;
  }

  [Serializable]
  public class ResponsePayload
  {
    public string action;
    public string sku;
    public int currentStep;
    public int totalSteps;
    public bool success;
    public string message;
  }

  public class UnityDeeplinks : MonoBehaviour
  {
    public Action<string> OnDeeplink;

    /// <summary>
    /// Keeping the object across scene loads means the receiver and its subscribers stay in place
    /// when scenes change.
    /// </summary>
    private void Awake()
    {
      DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    private void Start()
    {
    }

    public void onDeeplink(string deeplink)
    {
      Debug.Log("onDeeplink " + deeplink);

      if (OnDeeplink != null)
      {
        OnDeeplink.Invoke(deeplink);
      }
    }
  }
}
