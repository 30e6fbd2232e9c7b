/*
 * Declares two view kinds and an ordered sequence of edit states; Na is 0, and the aliases First
 * and Last mark its ends at values 1 and 6.
 */
using System;

namespace LEGO.DBIX.EditMode
{
    public enum PayAttentionViewType
    {
        MainView,
        WidgetView
    }

    [Serializable]
    internal enum PayAttentionState
    {
        Na,
        First,
        PositionCamera = First,
        SetWidgetButtonParameters,
        PositionWidgetButton,
        WidgetWindowInfo,
        PositionWidgetWindow,
        SubmitConfirmation,
        Last = SubmitConfirmation,
    }
}
