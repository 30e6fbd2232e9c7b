/*
 * Serializable step record that holds an id, a pay-attention step and a list of line models.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.PayAttention;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class MiscDataStep
    {
        public string id;
        public PayAttentionStep payAttention;
        public List<LineModel> lines;
    }
}
