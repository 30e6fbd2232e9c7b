using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Outcome of a parent/child check, or the user's cancel.
    /// </summary>
    public enum Result
    {
        IsParent,
        IsChild,
        UserCancelled
    }
}
