/*
 * MonoBehaviour that declares a serialized TextMeshPro UI text reference plus private state: a
 * coroutine handle, a time value, a stack of strings, an export output string that starts empty,
 * the last ModelDraft and a split-by-group flag that starts false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LEGO.ModelSDK.Storage;
using TMPro;
using LEGO.ModelSDK;

namespace LEGO.ModelSDK
{
    public class RuntimeModelExporter : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI textMesh;

        private Coroutine _progressCoroutine;
        private float _currentRealtimeTime;
        private Stack<string> _batch;
        private string _exportOutput = "";
        private Model.ModelDraft _lastDraft;
        private bool _splitByGroup = false;
    }
}
