// Stand-in for LEGO.Core.Utilities.ScriptExecutionOrderAttribute: the SDK's script order attribute, written for this project's callers.
using UnityEngine;

namespace LEGO.Core.Utilities
{
    /// <summary>
    /// Gives a script its place in the engine's execution order; lower orders run their engine
    /// messages first, as with DefaultExecutionOrder, which it extends.
    /// </summary>
    public class ScriptExecutionOrderAttribute : DefaultExecutionOrder
    {
        public ScriptExecutionOrderAttribute(int order) : base(order)
        {
        }
    }
}
