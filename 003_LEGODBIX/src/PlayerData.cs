/*
 * Serializable container holding one player identifier string.
 */
using System;

namespace LEGO.DBIX
{
    [Serializable]
    public class PlayerData
    {
        public string playerId;
    }
}
