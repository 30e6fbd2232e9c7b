/*
 * Lists the animated transition kinds: none, multibuild and subbuild.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public enum AnimatedTransition
    {
        None,
        Multibuild,
        Subbuild
    }
}
