/*
 * Colours the confetti particles with the franchise palette when the object wakes. A gradient is
 * rebuilt as four hard-edged colour bands and assigned as the particle start colour in
 * random-colour mode. In that mode each particle samples the gradient at a random point, so each
 * band's width sets how likely its colour is.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class ConfettiPainter : MonoBehaviour
    {
        #region Variables

        [SerializeField] private ParticleSystem particleSystem;

        [SerializeField] private Gradient gradient;

        [SerializeField] private Color lightGray, darkGray;

        [SerializeField] private FranchiseData franchiseData;

        #endregion Variables

        #region Unity Methods

        private void Awake()
        {
            // Runs once in Awake, so franchiseData must be assigned in the inspector beforehand.
            SetFranchiseColours(franchiseData.GetPrimaryColor(), franchiseData.GetSecondaryColor());
        }

        #endregion Unity Methods

        #region Private Methods

        private void SetFranchiseColours(Color primary, Color secondary)
        {
            // MainModule is a struct view onto the particle system, so writing startColor through
            // this copy changes the live system.
            ParticleSystem.MainModule mainPS = particleSystem.main;
            List<GradientColorKey> colorKeys = new List<GradientColorKey>();

            // Pairs of keys at the same time make sharp steps instead of blends. The bands are
            // light gray from 0 to 0.2, primary from 0.2 to 0.5, dark gray from 0.5 to 0.7 and
            // secondary from 0.7 to 1, giving roughly 20/30/20/30 percent of particles. This uses
            // exactly 8 colour keys, the most a Unity Gradient accepts.
            colorKeys.Add(new GradientColorKey(lightGray, 0));
            colorKeys.Add(new GradientColorKey(lightGray, 0.2f));
            colorKeys.Add(new GradientColorKey(primary, 0.2f));
            colorKeys.Add(new GradientColorKey(primary, 0.5f));
            colorKeys.Add(new GradientColorKey(darkGray, 0.5f));
            colorKeys.Add(new GradientColorKey(darkGray, 0.7f));
            colorKeys.Add(new GradientColorKey(secondary, 0.7f));
            colorKeys.Add(new GradientColorKey(secondary, 1));

            // The existing alpha keys are kept, so transparency still comes from the inspector
            // setting.
            gradient.SetKeys(colorKeys.ToArray(), gradient.alphaKeys);
            mainPS.startColor = new ParticleSystem.MinMaxGradient(gradient) { mode = ParticleSystemGradientMode.RandomColor };
        }

        #endregion Private Methods
    }
}
