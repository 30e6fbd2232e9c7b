namespace LEGO.DBIX.UI
{
    using UnityEngine;

    /// <summary>
    /// One arithmetic question for the parental gate: a multiplication or a division of whole
    /// numbers, with its answer. A new question is drawn on every construction.
    /// </summary>
    public class ParentalGateModel
    {
        private const int MinimumFactor = 2;
        private const int MaximumFactor = 9;
        private const int MinimumMultiplicand = 11;
        private const int MaximumMultiplicand = 19;

        public int LeftHandSide { get; private set; }
        public int RightHandSide { get; private set; }
        public string Sign { get; private set; }
        public int Answer { get; private set; }

        /// <summary>
        /// The largest answer any question can have, 19 x 9 = 171.
        /// </summary>
        public int MaximumValue => MaximumMultiplicand * MaximumFactor;

        public ParentalGateModel()
        {
            var multiplicand = Random.Range(MinimumMultiplicand, MaximumMultiplicand + 1);
            var factor = Random.Range(MinimumFactor, MaximumFactor + 1);
            var type = Random.Range(0, 2) == 0 ? QuestionType.Multiplication : QuestionType.Division;

            if (type == QuestionType.Multiplication)
            {
                LeftHandSide = multiplicand;
                RightHandSide = factor;
                Sign = "x";
                Answer = multiplicand * factor;
            }
            else
            {
                // The dividend is built from the answer, so every division comes out whole.
                LeftHandSide = multiplicand * factor;
                RightHandSide = factor;
                Sign = ":";
                Answer = multiplicand;
            }
        }
    }
}
