// Stand-in for LEGO.Core.LifeCycle (ILifeCycleService, LifeCycleManager): the SDK's app pause and resume notices, a plain stand-in.
using System;
using UnityEngine;

namespace LEGO.Core.LifeCycle
{
    public interface ILifeCycleService
    {
        event Action<bool> ApplicationPaused;
    }

    /// <summary>Passes the engine's pause message on to the SDK services.</summary>
    public class LifeCycleManager : MonoBehaviour, ILifeCycleService
    {
        public event Action<bool> ApplicationPaused;

        private void OnApplicationPause(bool paused)
        {
            ApplicationPaused?.Invoke(paused);
        }
    }
}
