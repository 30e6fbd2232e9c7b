/*
 * Runs a line-drawing editor for the current build step. It keeps line models keyed by their list
 * buttons, shows the selected line's points as movable 3D markers, and draws every line as
 * segments through ArrowController. LinesManager, PointsManager, PositioningManager and
 * LineConfigurator raise events that land in the callbacks here. Each marker or style change ends
 * in RefreshLines, which copies marker positions back into the current model before redrawing, and
 * usually in RefreshTexts. Start wires the events once, Launch loads or creates the step's lines,
 * and Close tears the session down; preview and point edits rely on Launch having set _worldAxis
 * and _currentLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using LEGO.ModelSDK.Model;
using LEGO.DBIX.MiscStepsData;
namespace LEGO.DBIX.EditMode
{
    public class LineDesignerContentCreator : ContentCreator
    {
        [Header("References")]
        [SerializeField] private GameObject rootUI;
        [SerializeField] private LinesManager linesManager;
        [SerializeField] private PointsManager pointsManager;
        [SerializeField] private PositioningManager positioningManager;
        [SerializeField] private LineConfigurator lineConfigurator;
        [SerializeField] private GameObject baseUI;
        [SerializeField] private ToggleC previewToggle;
        [Header("Prefabs")]
        [SerializeField] private GameObject pointPrefab;
        [SerializeField] private GameObject worldAxisPrefab;
        
        /// <summary>
        /// Maps each point-list button to the 3D marker it controls; the button's sibling order in
        /// PointsManager gives the marker's place in the current line.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> _points = new Dictionary<GameObject, GameObject>();
        private GameObject _worldAxis;
        /// <summary>
        /// Parent of every marker and the root handed to ArrowController; destroying it in
        /// OnDestroy removes any markers still under it.
        /// </summary>
        private GameObject _rootLines;
        /// <summary>
        /// Maps each line-list button to its LineModel. Models loaded in Launch are the step's own
        /// objects, so edits made here change the step data in place.
        /// </summary>
        private Dictionary<GameObject, LineModel> _lines = new Dictionary<GameObject, LineModel>();
        private ArrowController _arrowController;
        /// <summary>
        /// The line whose points are shown as markers; null before Launch and after Close, which
        /// the configurator callbacks check for.
        /// </summary>
        private LineModel _currentLine;

       
        private void Start()
        {
            _rootLines = new GameObject("LineDesigner");
            _rootLines.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            _arrowController = new ArrowController(_rootLines);

            rootUI.SetActive(false);
            linesManager.CreateLineEvent += CreateLineCallback;
            linesManager.DeleteLineEvent += DeleteLineCallback;
            linesManager.SelectLineEvent += SelectLineCallback;
            linesManager.CloneLineEvent += CloneLineCallback;
            pointsManager.CreatePointEvent += CreatePointCallback;
            pointsManager.DeletePointEvent += DeletePointCallback;
            pointsManager.OrderChangedEvent += OrderChangedCallback;
            pointsManager.SelectPointEvent += SelectPointCallback;
            positioningManager.MoveEvent += MoveCallback;
            lineConfigurator.ColorChangedEvent += ColorChangedCallback;
            lineConfigurator.SizeChangedEvent += SizeChangedCallback;
            lineConfigurator.StyleChangedEvent += StyleChangedCallback;
            previewToggle.onValueChanged.AddListener(PreviewCallback);
        }

        /// <summary>
        /// Unsubscribes from every manager it subscribed to in Start, then destroys _rootLines
        /// along with any markers left under it.
        /// </summary>
        private void OnDestroy()
        {
            _points.Clear();
            _arrowController.Clear();
            _arrowController = null;
            _lines.Clear();

            linesManager.CreateLineEvent -= CreateLineCallback;
            linesManager.DeleteLineEvent -= DeleteLineCallback;
            linesManager.SelectLineEvent -= SelectLineCallback;
            linesManager.CloneLineEvent -= CloneLineCallback;
            pointsManager.CreatePointEvent -= CreatePointCallback;
            pointsManager.DeletePointEvent -= DeletePointCallback;
            pointsManager.OrderChangedEvent -= OrderChangedCallback;
            pointsManager.SelectPointEvent -= SelectPointCallback;
            positioningManager.MoveEvent -= MoveCallback;
            lineConfigurator.ColorChangedEvent -= ColorChangedCallback;
            lineConfigurator.SizeChangedEvent -= SizeChangedCallback;
            lineConfigurator.StyleChangedEvent -= StyleChangedCallback;
            previewToggle.onValueChanged.RemoveAllListeners();
            
            Destroy(_rootLines);
        }

        private void PreviewCallback(bool on)
        {
            // Preview hides the editing UI and the axis, and the redraw switches the other lines
            // from 0.3 alpha to full opacity.
            baseUI.SetActive(!on);
            _worldAxis.SetActive(!on);
            RefreshLines();
        }

        private void CreateLineCallback(GameObject button)
        {
            LineModel lineModel = new LineModel
            {
                color = lineConfigurator.Color,
                size = lineConfigurator.Size,
                style = lineConfigurator.Style,
                points = new List<Vector3>()
            };
            // The button already exists; the previous line's markers are removed before the empty
            // model is loaded, so the point list starts empty.
            _lines.Add(button, lineModel);
            UnloadCurrentLine();
            LoadLine(lineModel);
        }
        
        private void DeleteLineCallback(GameObject button)
        {
            _lines.Remove(button);
            
            // LinesManager refuses to delete the last line, so at least one entry remains here;
            // the first entry the dictionary enumerates becomes the selection.
            var button2 = _lines.Keys.ToList()[0];
            var lineModel = _lines.Values.ToList()[0];
            
            linesManager.HighlightLineButton(button2.GetComponent<ToggleC>());
            // If the deleted line was current, _currentLine still refers to the removed model, so
            // its markers are unloaded; if the first remaining line is already current, the
            // markers stay and LoadLine returns without work.
            if (!ReferenceEquals(_currentLine, lineModel))
            {
                UnloadCurrentLine();
            }
            LoadLine(lineModel);
        }

        private void SelectLineCallback(GameObject button)
        {
            // Reselecting the line that is already current does nothing, so its markers are not
            // built twice.
            if (!ReferenceEquals(_currentLine, _lines[button]))
            {
                UnloadCurrentLine();
                LoadLine(_lines[button]);
            }
        }

        private void CloneLineCallback(GameObject button)
        {
            if (_currentLine != null)
            {
                LineModel newLineModel = new LineModel
                {
                    color = _currentLine.color,
                    size = _currentLine.size,
                    style = _currentLine.style,
                    points = new List<Vector3>()
                };
                // Copies the positions into a new list, so moving the clone's points leaves the
                // source line unchanged.
                foreach (Vector3 point in _currentLine.points)
                {
                    newLineModel.points.Add(point);
                }
                _lines.Add(button, newLineModel);
                UnloadCurrentLine();
                LoadLine(newLineModel);
            }
        }
        
        private void RefreshLines()
        {
            // Only active buttons come back, so a button that PointsManager is deleting is already
            // left out here.
            var pointButtons = pointsManager.GetButtonsInOrder();
            
            // The current model's points are rebuilt from the markers on every refresh, so marker
            // positions are what counts while a line is loaded.
            _currentLine.points.Clear();

            foreach (var button in pointButtons)
            {
                _currentLine.points.Add(_points[button].transform.position);
            }

            // All segments are cleared and rebuilt, so every refresh redraws every line, not just
            // the edited one.
            _arrowController.Clear();

            // A line with n points draws n-1 segments, and a line with 0 or 1 points draws
            // nothing. For points A, B and C the segments are A-B and B-C.
            foreach (LineModel line in _lines.Values)
            {
                for (int i = 0; i < line.points.Count - 1; i++)
                {
                    var p0 = line.points[i];
                    var p1 = line.points[i + 1];
                    
                    // The current line keeps its own color. Other lines are dimmed to alpha 0.3,
                    // or kept at 1 while preview is on.
                    var lineColor = ReferenceEquals(_currentLine, line) ? _currentLine.color : new Color(line.color.r, line.color.g, line.color.b, previewToggle.IsOn ? 1f : 0.3f);
                    
                    var lineInfo = new LineInfo(p0, p1, p0, p1, 
                        0, 0, 
                        line.size, 
                        lineColor, 
                        line.style,
                        line.depthAware);
                    
                    _arrowController.AddLine(lineInfo);
                }
            }

            _arrowController.Show();
        }

        private void CreatePointCallback(GameObject button)
        {
            var point = CreatePoint(button);
            // The new button is already the last active child, so the positioning step can find
            // the point before it.
            AutoPositionPoint(point);
            RefreshLines();
            RefreshTexts();
        }

        private GameObject CreatePoint(GameObject button)
        {
            var point = Instantiate(pointPrefab, _rootLines.transform);
            _points.Add(button, point);
            return point;
        }

        private void AutoPositionPoint(GameObject point)
        {
            Vector3 position;
            // Count includes the new marker, which CreatePoint has just added. With A and B placed
            // and C new, the order is [A, B, C], and index Count-2 = 1 picks B, so C starts on top
            // of B.
            if (_points.Count > 1)
            {
                var buttonsInOrder = pointsManager.GetButtonsInOrder();
                position = _points[buttonsInOrder[buttonsInOrder.Count - 2]].transform.position;
            }
            else
            {
                // The first point of a line starts at the first brick of the first step of the
                // current step's parent.
                position = ComputePosition();
            }
            point.transform.position = position;
        }
        
        private Vector3 ComputePosition()
        {
            return DbixApplication.Instance.Player.CurrentStepInfo.Parent.FirstStep.Bricks[0].transform.position;
        }
        
        private void DeletePointCallback(GameObject button)
        {
            // PointsManager has already deactivated this button, so RefreshLines no longer lists
            // it and never looks up the removed marker.
            Destroy(_points[button]);
            _points.Remove(button);
            RefreshLines();
            RefreshTexts();
        }

        private void SelectPointCallback(GameObject button, bool on)
        {
            // Both arguments are ignored; only whether any point is selected matters.
            CheckShowWorldAxis();
        }

        private void OrderChangedCallback()
        {
            RefreshLines();
            RefreshTexts();
        }
        
        private void MoveCallback(Vector3 delta)
        {
            // Every selected point moves by the same delta, so the points keep their layout
            // relative to each other.
            var selectedButtons = pointsManager.GetSelectedButtons();

            if (selectedButtons.Count > 0)
            {
                foreach (var button in selectedButtons)
                {
                    _points[button].transform.position += delta;
                }
                
                RefreshLines();
                RefreshTexts();
            }
        }

        private void RefreshTexts()
        {
            var buttonsInOrder = pointsManager.GetButtonsInOrder();
            var index = 0;
            
            foreach (var button in buttonsInOrder)
            {
                var pointPosition = _points[button].transform.position;
                // Positions print with up to two decimals: x = 1.5 gives "x:1.5" and x = 2.0 gives
                // "x:2".
                button.GetComponentInChildren<TextMeshProUGUI>().text = $"{index + 1}. Point (x:{pointPosition.x:0.##}, y:{pointPosition.y:0.##}, z:{pointPosition.z:0.##})";
                index++;
            }
        }
        
        private void StyleChangedCallback(LineStyle style)
        {
            // Ignored when no line is loaded, as after Close; the same guard protects the size and
            // color callbacks.
            if (_currentLine == null)
            {
                return;
            }
            _currentLine.style = style;
            RefreshLines();
        }
        
        private void SizeChangedCallback(float size)
        {
            if (_currentLine == null)
            {
                return;
            }
            _currentLine.size = size;
            RefreshLines();
        }
        
        private void ColorChangedCallback(Color color)
        {
            if (_currentLine == null)
            {
                return;
            }
            _currentLine.color = color;
            RefreshLines();
        }
        
        private void LoadLine(LineModel line)
        {
            // Loading the line that is already current would duplicate its markers, so that case
            // is skipped.
            if (!ReferenceEquals(_currentLine, line))
            {
                _currentLine = line;
            
                foreach (Vector3 point in _currentLine.points)
                {
                    // Creates one button and one marker per stored point, in stored order, so the
                    // button order matches the model.
                    var button = pointsManager.CreateButton();
                    var go = CreatePoint(button);
                    go.transform.position = point;
                }

                // Pushes the line's settings into the configurator so its controls show the loaded
                // line.
                lineConfigurator.Style = _currentLine.style;
                lineConfigurator.Size = _currentLine.size;
                lineConfigurator.Color = _currentLine.color;

                // RefreshLines reads the new markers back into the model, which yields the same
                // positions.
                RefreshLines();
                RefreshTexts();
            
                CheckShowWorldAxis();
            }
        }

        private void UnloadCurrentLine()
        {
            // Only the buttons and markers are removed. _currentLine is left in place, and its
            // points were already synced by the last RefreshLines.
            pointsManager.Clear();

            foreach (var point in _points.Values)
            {
                Destroy(point);
            }
            _points.Clear();
        }

        private void OnAnyTouchEnter(InputManager.Zone zone, Vector2 position)
        {
            var ray = DbixApplication.Instance.StepCamera.Camera.ScreenPointToRay(position);

            // Selected points snap to the hit collider's transform position, not to the exact
            // point the ray hit.
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                var selectedButtons = pointsManager.GetSelectedButtons();
                
                if (selectedButtons.Count > 0)
                {
                    foreach (var button in selectedButtons)
                    {
                        _points[button].transform.position = hit.collider.transform.position;
                    }
                
                    RefreshLines();
                    RefreshTexts();
                }
            }
        }

        private void CheckShowWorldAxis()
        {
            var selectedButtons = pointsManager.GetSelectedButtons();

            // The world axis shows only while at least one point is selected.
            _worldAxis.SetActive(selectedButtons.Count > 0);
        }

        public override void Launch()
        {
            rootUI.SetActive(true);
            
            // The handler is subscribed only between Launch and Close, so screen touches move
            // points only while the editor is open.
            InputManager.Instance.AnyTouchEnterRecognized += OnAnyTouchEnter;
            
            var stepInfo = DbixApplication.Instance.Player.CurrentStepInfo;
            // Bricks from the current step's index onward get colliders, which the touch raycast
            // can then hit.
            var bricksAfterStep = stepInfo.Parent.GetSceneBricks(stepInfo.Index, int.MaxValue);
            GetComponent<ColliderController>().AddColliders(bricksAfterStep);
            
            positioningManager.SetDefaultValues();
            lineConfigurator.SetDefaultValues();

            // The axis is parented to the step camera at a fixed local offset, so it stays in the
            // same place on screen.
            _worldAxis = Instantiate(worldAxisPrefab, DbixApplication.Instance.StepCamera.transform);
            _worldAxis.transform.localPosition = new Vector3(1.4f, -1.3f, 10.9f);
            
            _points.Clear();
            // MiscData may be null; that case, like an empty list, falls through to creating a
            // fresh line.
            var lines = DbixApplication.Instance.Player.CurrentStepInfo.MiscData?.lines;
            if (lines != null && lines.Count > 0)
            {
                foreach (var line in lines)
                {
                    var button = linesManager.CreateButton();
                    _lines.Add(button, line);
                }

                // The first stored line becomes current.
                LoadLine(_lines.First().Value);
            }
            else
            {
                // A step with no lines gets one empty line built from the configurator defaults
                // set above, so there is always a current line.
                LineModel lineModel = new LineModel
                {
                    color = lineConfigurator.Color,
                    size = lineConfigurator.Size,
                    style = lineConfigurator.Style,
                    points = new List<Vector3>()
                };
                var button = linesManager.CreateButton();
                _lines.Add(button, lineModel);
                linesManager.HighlightLineButton(button.GetComponent<ToggleC>());
                LoadLine(lineModel);
            }

            CheckShowWorldAxis();
        }

        public override void SubmitData()
        {
        }

        public override void Close()
        {
            rootUI.SetActive(false);
            
            InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnter;
            
            GetComponent<ColliderController>().RemoveColliders();

            // Markers are removed while _points still holds them, before the lists are cleared
            // below.
            UnloadCurrentLine();

            lineConfigurator.Clear();
            positioningManager.Clear();
            
            linesManager.Clear();
            _arrowController.Clear();
            _lines.Clear();
            _points.Clear();
            // With _currentLine null, the configurator callbacks do nothing until the next Launch,
            // and LoadLine accepts any line.
            _currentLine = null;
            
            // Launch creates a new axis each time, so this one is destroyed here.
            Destroy(_worldAxis);
        }
    }
}
