/*
 * Cycles the shared unit setting each time the Button on the same GameObject is clicked:
 * centimetres to inches to LEGO and back to centimetres.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentUnitSelector : MonoBehaviour
    {
        void Start()
        {
            // The object needs a Button component; without one GetComponent returns null and
            // AddListener throws.
            GetComponent<Button>().onClick.AddListener(OnButtonClicked);
        }

        /// <summary>
        /// Writes only the controller's CurrentMetricUnits; it calls nothing that rebuilds the
        /// ruler or updates texts.
        /// </summary>
        private void OnButtonClicked()
        {
            if (AlignmentElementsController.Instance.CurrentMetricUnits == AlignmentLayoutElement.MetricUnits.Centimeters)
            {
                AlignmentElementsController.Instance.CurrentMetricUnits = AlignmentLayoutElement.MetricUnits.Inches;
            }
            else if (AlignmentElementsController.Instance.CurrentMetricUnits == AlignmentLayoutElement.MetricUnits.Inches)
            {
                AlignmentElementsController.Instance.CurrentMetricUnits = AlignmentLayoutElement.MetricUnits.Lego;
            }
            else if (AlignmentElementsController.Instance.CurrentMetricUnits == AlignmentLayoutElement.MetricUnits.Lego)
            {
                AlignmentElementsController.Instance.CurrentMetricUnits = AlignmentLayoutElement.MetricUnits.Centimeters;
            }
        }
    }
}
