using System;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// The argument type of events that carry no value.
    /// </summary>
    [Serializable]
    public struct Void
    {
    }
}
