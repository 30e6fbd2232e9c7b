/*
 * Outcome codes: success, wrong answer, or cancelled by the user.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public enum Result
    {
        SUCCESS,
        WRONG_ANSWER,
        USER_CANCELLED
    }
}
