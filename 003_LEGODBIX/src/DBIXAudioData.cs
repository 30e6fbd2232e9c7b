/*
 * Holds the clips, mixer snapshots and timing that DBIXAudioManager reads, as an asset that can be
 * created from the editor's Create menu under DATA. The fields are public and serialized, so each
 * is assigned in the inspector and read directly by the manager.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace LEGO.DBIX
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "DATA/DBIX Audio Data")]
    public class DBIXAudioData : ScriptableObject
    {
        [Space]
        [Header("DBIX AUDIO DATA")]
        [SerializeField]
        public bool _useTurnSound;
        
        [Space]
        [Header("AUDIO CLIPS")]
        [SerializeField] public AudioClip clickClip;
        [Space]
        [SerializeField] public AudioClip stepBackClip;
        /// <summary>
        /// The forward and back clips are both played on the manager's single step source, chosen
        /// by step direction.
        /// </summary>
        [SerializeField] public AudioClip stepForwardClip;
        [SerializeField] public AudioClip stepXmasClip;
        [Space]
        [SerializeField] public AudioClip frameSnapClip;
        [Space]
        [SerializeField] public AudioClip modelCompleteLongClip;
        [SerializeField] public AudioClip subbuildCompleteClip;
        [SerializeField] public AudioClip modelCompleteShortClip;
        [Space]
        [SerializeField] public AudioClip toggleEOPClip;
        [Space]
        [SerializeField] public AudioClip checkMarkClip;
        [SerializeField] public AudioClip checkMarkClickClip;
        
        [Space]
        [Header("Bag")]
        [SerializeField] public AudioClip bagAppearClip;
        /// <summary>
        /// The appear and tap clips both play on the manager's bag source.
        /// </summary>
        [SerializeField] public AudioClip bagTapClip;
        
        [Space]
        [Header("More Menu")]
        [SerializeField] public AudioClip toggleHiddenOnClip;
        [SerializeField] public AudioClip toggleHiddenOffClip;
        [SerializeField] public AudioClip toggleHiddenButtonsOnClip;
        [SerializeField] public AudioClip toggleHiddenButtonsOffClip;
        
        [Space]
        [Header("Trash")]
        [SerializeField] public AudioClip toggleTrashingClip;
        [SerializeField] public AudioClip dropTrashClip;

        [Space]
        [Header("Turning")]
        [SerializeField] public AudioClip turnToggleClip;
        [SerializeField] public AudioClip turnLoopClip;

        [Space]
        [Header("MUSIC")]
        [SerializeField] public AudioClip briteroMusic;
        [SerializeField] public AudioClip stepMusic;
        [SerializeField] public AudioClip assemblyMusic;

        [Space]
        [Header("AUDIO SNAPSHOTS")]
        [SerializeField] public AudioMixerSnapshot normal;
        [SerializeField] public AudioMixerSnapshot silence;
        
        [Space]
        [SerializeField, Range(0.01f, 2f)]
        public float _transitionTime = 0.3f;
    }
}
