// Stand-in for LEGO.Core.LifeCycle (ILifeCycleService, LifeCycleManager): the SDK's app life-cycle service, a plain stand-in.
using UnityEngine;

namespace LEGO.Core.LifeCycle
{
    public interface ILifeCycleService
    {
    }

    /// <summary>The SDK's life-cycle component; nothing listens to it.</summary>
    public class LifeCycleManager : MonoBehaviour, ILifeCycleService
    {
    }
}
