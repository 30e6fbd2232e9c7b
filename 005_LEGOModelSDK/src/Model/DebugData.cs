/*
 * Holds a lazily created singleton list of render pipeline modes and an index into it, so debug
 * tools can read the current mode and step through the others. Init runs once, on first access to
 * Instance. It always adds the old-pipeline mode, and on capable devices it also adds two
 * depth-peeling modes and selects the last one. GetMode returns the mode at the current index, and
 * Next moves the index forward, wrapping around.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK.Model
{
    /// <summary>
    /// Stores data used during debugging. For instance, the pipeline used for color/blending.
    /// Static instead of prefs, so all users primed to 'new' pipeline for now.
    /// </summary>
    public class DebugData
    {
        public enum Pipelines
        {
            oldMode=      0,
            depthPeeling= 1,
            newMode=      2,
            test1=        3,
            test2=        4,
            test3=        5,
            test4=        6,
            test5=        7,                        
            test6=        8
        }

        public struct Mode
        {
            public string name;
            public Pipelines pipeline;
            public int layers;
            public float size;

            public Mode(string _name, Pipelines _pipeline, int _layers, float _size)
            {
                name = _name;
                pipeline = _pipeline;
                layers = _layers;
                size = _size;
            }
        }
        private static DebugData ms_instance;

        public static DebugData Instance
        {
            get
            {
                if (ms_instance == null)
                {
                    ms_instance = new DebugData();
                    ms_instance.Init();
                }

                return ms_instance;
            }
        }

        List<Mode> _modeList;
        int _currentMode;

        void Init()
        {
            _modeList= new List<Mode>();
            Debug.Log("SystemInfo.graphicsShaderLevel: " + SystemInfo.graphicsShaderLevel);
            // A device counts as low end when its shader level is below 30, for example 25.
            bool isLowEnd = SystemInfo.graphicsShaderLevel < 30;

            _currentMode = 0;
            // Index 0 is always present, so the list is never empty and Next's modulo never
            // divides by zero.
            _modeList.Add(new Mode("old 0.5", Pipelines.oldMode, 0, 0.5f));

            // Use Depthpeeling as "new" default for 'good' devices
            if (LEGOApplication.MemorySize > 1024 && !isLowEnd)
            {
                _modeList.Add(new Mode("dp 2 0.5", Pipelines.depthPeeling, 2, 0.5f));
                _modeList.Add(new Mode("dp 4 1", Pipelines.depthPeeling, 4, 1));
                _currentMode = _modeList.Count - 1;
            }


        }

        public void Next()
        {
            // With three modes the index goes 2 to 0. With one mode it stays 0.
            _currentMode = (_currentMode+1) % _modeList.Count;
        }

        public Mode GetMode()
        {
            return _modeList[_currentMode];
        }
    }
}
