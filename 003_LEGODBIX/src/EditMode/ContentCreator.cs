/*
 * Abstract base for edit-mode tools: subclasses implement Launch, SubmitData and Close, and call
 * ProcessClosed to notify ProcessClosedEvent subscribers.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public abstract class ContentCreator : MonoBehaviour
    {
        public delegate void OnFinishProcessHandler();
        public event OnFinishProcessHandler ProcessClosedEvent;

        public abstract void Launch();
        public abstract void SubmitData();
        public abstract void Close();

        protected void ProcessClosed()
        {
            ProcessClosedEvent?.Invoke();
        }
    }
}
