using UnityEngine;
using TMPro;
using UnityEngine.Profiling;

public class MemoryProfiler : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI monoText;
    
    [SerializeField]
    private TextMeshProUGUI totalAllocatedText;
    
    [SerializeField]
    private TextMeshProUGUI totalReservedText;
    
    [SerializeField]
    private TextMeshProUGUI totalUnusedText;

    private static MemoryProfiler _instance = null;
    
    /// <summary>
    /// The first instance survives scene loads. Later copies destroy their own GameObject.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
        monoText.text = "Mono Heap:" + GetMegs(Profiler.GetMonoHeapSizeLong());
        totalAllocatedText.text = "Total allocated:" + GetMegs(Profiler.GetTotalAllocatedMemoryLong());
        totalReservedText.text = "Total reserved:" + GetMegs(Profiler.GetTotalReservedMemoryLong());
        totalUnusedText.text = "Total unused:" + GetMegs(Profiler.GetTotalUnusedReservedMemoryLong());
    }

    private float GetMegs(long size)
    {
        // Bytes to MiB: 52428800 / 1048576 = 50.
        return size / 1048576f;
    }
}
