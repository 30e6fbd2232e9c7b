using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The device the app runs on: starts the content server, builds the app's scenes, runs frames and carries out
    /// the user's commands (tap, type, swipe, back, wait, qr, deeplink, background, server, screen, quit), returning what they print.
    /// </summary>
    public class App
    {
        private ContentServer.Server server;
        private AppScenes scenes;
        private int urlsSeen;
        private int soundsSeen;
        private int vibrationsSeen;
        private int errorsSeen;

        /// <summary>Set once the app asked to quit or the user typed quit.</summary>
        public bool Quit { get; private set; }

        /// <summary>The content server the app's hosts are mapped to.</summary>
        public ContentServer.Server Server => server;

        /// <summary>
        /// Starts the content server on its data folder (by default the one it ships with), which a command may take off
        /// line before the app starts.
        /// </summary>
        public App(string serverData = null)
        {
            server = new ContentServer.Server(serverData ?? ContentServer.Server.DefaultDataFolder);
            server.Start();
        }

        /// <summary>
        /// Starts the app with its persistent data under dataFolder (kept between starts) on an Android phone, or an
        /// iPhone when platform is "ios", and loads the Start scene; given a link, the app is opened by it, as another
        /// app opens it.
        /// </summary>
        public string Start(string dataFolder, string platform = null, string link = null)
        {
            Host.Reset();
            Host.QuietLog = true;
            Host.Platform = platform == "ios" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android;
            string shipped = AppContext.BaseDirectory;
            Host.SetFolders(System.IO.Path.GetFullPath(dataFolder), System.IO.Path.Combine(shipped, "StreamingAssets"), shipped, System.IO.Path.Combine(shipped, "Resources"));
            Host.SetScreen(1080, 1920, 420f);

            foreach (var host in ContentServer.Server.HostPrefixes)
            {
                Host.MapHost(host.Key, server.BaseUrl + host.Value);
            }

            scenes = new AppScenes { DbixSettings = Dbix.DbixScenes.Register() };
            Host.RegisterScene("Start", scenes.BuildStart);
            Host.RegisterScene("Main", scenes.BuildMain);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
            if (link != null)
            {
                // The phone hands the link that opened the app to its receiver once the scene has woken.
                Host.Step();
                Host.SendMessage("UnityDeeplinks", "onDeeplink", link);
            }
            Host.RunFor(0.2f);
            return Events();
        }

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public string Execute(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            string argument = parts.Length > 1 ? parts[1].Trim() : "";
            var output = new StringBuilder();
            switch (parts[0].ToLowerInvariant())
            {
                case "tap" when argument.Length == 0:
                    TouchKit.SimulateTap(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f));
                    Host.RunFor(0.2f);
                    break;
                case "tap":
                    GameObject target = Find(argument);
                    if (target == null)
                        output.AppendLine("no active object " + argument);
                    else
                    {
                        PointAt(target, argument);
                        if (!Host.Click(target) && !(argument.StartsWith("\"") && target.GetComponentsInParent<Selectable>().Any(s => Host.Click(s.gameObject))))
                            output.AppendLine(argument + " did not take the tap");
                    }
                    Host.RunFor(0.2f);
                    break;
                case "hold":
                    output.Append(Hold(argument));
                    break;
                case "type":
                    string[] field = argument.Split(new[] { ' ' }, 2);
                    TMP_InputField input = Find(field[0])?.GetComponentInChildren<TMP_InputField>();
                    if (input == null)
                        output.AppendLine("no input field " + field[0]);
                    else
                        input.text = field.Length > 1 ? field[1] : "";
                    Host.RunFor(0.2f);
                    break;
                case "swipe":
                    output.Append(Swipe(argument));
                    break;
                case "drag":
                    output.Append(Drag(argument));
                    break;
                case "pinch":
                    output.Append(Pinch(argument));
                    break;
                case "back":
                    Host.PressKey(KeyCode.Escape);
                    Host.RunFor(0.2f);
                    break;
                case "wait":
                    Host.RunFor(float.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                case "qr":
                    DeviceCameraController.FeedFrame(File.ReadAllBytes(argument));
                    Host.RunFor(0.5f);
                    break;
                case "deeplink":
                    Host.SendMessage("UnityDeeplinks", "onDeeplink", argument);
                    Host.RunFor(0.2f);
                    break;
                case "background":
                    Host.Pause(true);
                    Host.Pause(false);
                    Host.RunFor(0.2f);
                    break;
                case "server":
                    if (argument == "stop")
                        server.Stop();
                    else
                        server.Start();
                    output.AppendLine("server " + (server.IsRunning ? "running" : "stopped"));
                    break;
                case "screen":
                    output.Append(Describe());
                    break;
                case "quit":
                    Quit = true;
                    break;
                default:
                    output.AppendLine("commands: tap [name|path|\"text\"], hold <name> [s], type <field> <text>, swipe left|right|up|down, drag <name> <dx> <dy>|<onto>, pinch in|out, back, wait <s>, qr <png>, deeplink <url>, background, server stop|start, screen, quit");
                    break;
            }
            return output.Append(Events()).ToString();
        }

        /// <summary>Saves the PlayerPrefs as the device does on leaving and stops the server.</summary>
        public void Stop()
        {
            PlayerPrefs.Save();
            server?.Dispose();
            server = null;
        }

        /// <summary>The state the screen-state machine is in, or null before the Main scene.</summary>
        public string State => scenes?.CurrentState();

        /// <summary>Whether an active object with that name or path is shown.</summary>
        public bool Shows(string nameOrPath) => Find(nameOrPath) != null;

        /// <summary>A finger moving over the middle of the screen: touches for the gesture readers, the pointer position with it.</summary>
        private string Swipe(string direction)
        {
            var centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
            Vector2 way;
            switch (direction)
            {
                case "left": way = new Vector2(-1f, 0f); break;
                case "right": way = new Vector2(1f, 0f); break;
                case "up": way = new Vector2(0f, 1f); break;
                case "down": way = new Vector2(0f, -1f); break;
                default: return "swipe left|right|up|down\n";
            }
            Vector2 from = centre - way * UnityEngine.Screen.width * 0.3f;
            Vector2 to = centre + way * UnityEngine.Screen.width * 0.3f;
            var phases = new[] { (TouchPhase.Began, from), (TouchPhase.Moved, to), (TouchPhase.Ended, to) };
            foreach (var (phase, position) in phases)
            {
                Host.SetTouches(new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = phase == TouchPhase.Moved ? to - from : Vector2.zero });
                Host.SetMouse(position, false);
                Host.Step();
            }
            Host.SetTouches();
            TouchKit.SimulatePan(from, to - from);
            Host.RunFor(0.2f);
            return "";
        }

        /// <summary>
        /// Two fingers above and below the middle of the screen closing to half their distance (in) or spreading by
        /// half of it (out): touches for the gesture readers, the same pinch for the recognisers.
        /// </summary>
        private string Pinch(string direction)
        {
            if (direction != "in" && direction != "out")
                return "pinch in|out\n";
            var centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
            var way = new Vector2(0f, 1f);
            float change = direction == "out" ? 0.5f : -0.5f;
            float from = UnityEngine.Screen.width * 0.3f;
            float to = from * (1f + change);
            var phases = new[] { (TouchPhase.Began, from), (TouchPhase.Moved, to), (TouchPhase.Ended, to) };
            foreach (var (phase, half) in phases)
            {
                Vector2 moved = phase == TouchPhase.Moved ? way * (to - from) : Vector2.zero;
                Host.SetTouches(new Touch { fingerId = 0, phase = phase, position = centre + way * half, deltaPosition = moved },
                    new Touch { fingerId = 1, phase = phase, position = centre - way * half, deltaPosition = -moved });
                Host.Step();
            }
            Host.SetTouches();
            TouchKit.SimulatePinch(centre, change);
            Host.RunFor(0.2f);
            return "";
        }

        /// <summary>
        /// A finger pressing the object and moving by dx, dy pixels, or onto another object, before it lifts: the
        /// pointer's drag and the gesture readers' pan.
        /// </summary>
        private string Drag(string argument)
        {
            string[] parts = argument.Split(' ');
            GameObject target = parts.Length == 2 || parts.Length == 3 ? Find(parts[0]) : null;
            GameObject onto = parts.Length == 2 ? Find(parts[1]) : null;
            if (target == null || (parts.Length == 2 && onto == null))
                return "drag <name> <dx> <dy> | drag <name> <onto name>\n";
            Vector2 start = Centre(target);
            Vector2 delta = onto != null ? Centre(onto) - start :
                new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
            Host.Drag(target, delta);
            TouchKit.SimulatePan(start, delta);
            Host.RunFor(0.2f);
            return "";
        }

        private static Vector2 Centre(GameObject go)
        {
            var corners = new Vector3[4];
            ((RectTransform)go.transform).GetWorldCorners(corners);
            return (corners[0] + corners[2]) / 2f;
        }

        /// <summary>
        /// The last active object, in drawing order, whose name or path ends with nameOrPath; "name#n/child" takes the
        /// child of the n-th of several objects with that name (PathElement(Clone)#1/button).
        /// </summary>
        private GameObject Find(string nameOrPath)
        {
            Match nth = Regex.Match(nameOrPath, @"^(.+)#(\d+)(?:/(.+))?$");
            if (nth.Success)
            {
                var all = new List<Transform>();
                foreach (Transform root in Roots())
                    Walk(root, t => { if (t.name == nth.Groups[1].Value) all.Add(t); return true; });
                int n = int.Parse(nth.Groups[2].Value);
                Transform one = n >= 1 && n <= all.Count ? all[n - 1] : null;
                return (nth.Groups[3].Success ? one?.Find(nth.Groups[3].Value) : one)?.gameObject;
            }
            GameObject found = null, within = null;
            foreach (Transform root in Roots())
            {
                Walk(root, t =>
                {
                    var label = t.GetComponent<TMP_Text>();
                    if (t.name == nameOrPath || PathOf(t).EndsWith("/" + nameOrPath, StringComparison.Ordinal) ||
                        (label != null && label.enabled && "\"" + Shown(label.text) + "\"" == nameOrPath))
                        found = t.gameObject;
                    else if (label != null && label.enabled && nameOrPath.Length > 2 && nameOrPath.StartsWith("\"") && Shown(label.text).Contains(nameOrPath.Trim('"')))
                        within = t.gameObject;
                    return true;
                });
            }
            return found ?? within;
        }

        /// <summary>
        /// Puts the pointer on the quoted words when they are part of a longer text, as a finger lands on a link in it.
        /// </summary>
        private static void PointAt(GameObject target, string argument)
        {
            var label = target.GetComponent<TMP_Text>();
            string words = argument.Trim('"');
            if (label == null || !argument.StartsWith("\"") || Shown(label.text) == words)
                return;
            TMP_CharacterInfo[] characters = label.textInfo.characterInfo;
            int at = new string(characters.Select(c => c.character).ToArray()).IndexOf(words, StringComparison.Ordinal);
            if (at >= 0)
            {
                TMP_CharacterInfo middle = characters[at + words.Length / 2];
                Host.SetMouse(label.transform.TransformPoint((middle.bottomLeft + middle.topRight) / 2f), false);
            }
        }

        private static string PathOf(Transform t) => t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>The root canvases shown, in drawing order.</summary>
        private static IEnumerable<Transform> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType<Canvas>()
                .Where(c => c.isRootCanvas && c.gameObject.activeInHierarchy && c.enabled)
                .OrderBy(c => c.sortingOrder).ThenBy(c => c.GetInstanceID())
                .Select(c => c.transform).ToList();
        }

        /// <summary>Visits the active objects under t in hierarchy order; visit answers whether to go into the children.</summary>
        private static void Walk(Transform t, Func<Transform, bool> visit)
        {
            if (!t.gameObject.activeSelf)
                return;
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f)
                return;
            if (!visit(t))
                return;
            for (int i = 0; i < t.childCount; i++)
                Walk(t.GetChild(i), visit);
        }

        /// <summary>The state, then the texts, buttons and images shown, indented by their nesting.</summary>
        private string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("state: " + (State ?? "-"));
            foreach (TextMeshPro label in ListLabels())
                text.AppendLine(Item(label.gameObject));
            var depth = new Dictionary<Transform, int>();
            foreach (Transform root in Roots())
            {
                Walk(root, t =>
                {
                    int level = t.parent != null && depth.TryGetValue(t.parent, out int d) ? d : 0;
                    string item = Item(t.gameObject);
                    if (item != null)
                    {
                        text.Append(' ', level * 2).AppendLine(item);
                        level++;
                    }
                    depth[t] = level;
                    return true;
                });
            }
            return text.ToString();
        }

        /// <summary>
        /// The labels the element list's camera draws in the world beside its parts while the list is open (under the
        /// canvases), left to right and top down.
        /// </summary>
        private static IEnumerable<TextMeshPro> ListLabels()
        {
            Camera camera = UnityEngine.Object.FindObjectOfType<LEGO.DBIX.ElementListRenderingCamera>()?.LocalCamera;
            if (camera == null)
                return Enumerable.Empty<TextMeshPro>();
            return UnityEngine.Object.FindObjectsOfType<TextMeshPro>()
                .Select(label => (label, at: camera.WorldToViewportPoint(label.transform.position)))
                .Where(l => !string.IsNullOrWhiteSpace(l.label.text) && l.at.z > 0f && l.at.x >= 0f && l.at.x <= 1f && l.at.y >= 0f && l.at.y <= 1f)
                .OrderBy(l => l.at.x).ThenByDescending(l => l.at.y).Select(l => l.label).ToList();
        }

        /// <summary>A text as the user reads it: bold marked with *, other tags left out.</summary>
        private static string Shown(string text) => Regex.Replace(Regex.Replace(text, "</?b>", "*"), "<[^>]*>", "").Trim();

        /// <summary>A finger held still on the object for the given seconds (default 1), as a long press.</summary>
        private string Hold(string argument)
        {
            int space = argument.LastIndexOf(' ');
            float seconds = 1f;
            if (space > 0 && float.TryParse(argument.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float given))
            {
                seconds = given;
                argument = argument.Substring(0, space);
            }
            GameObject target = Find(argument);
            if (target == null)
                return "no active object " + argument + "\n";
            Vector2 position = Centre(target);
            Host.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = position });
            Host.PointerDown(target);
            Host.Step();
            Host.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Stationary, position = position });
            Host.RunFor(seconds);
            Host.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = position });
            Host.PointerUp(target);
            Host.Step();
            Host.SetTouches();
            Host.RunFor(0.2f);
            return "";
        }

        private static string Item(GameObject go)
        {
            var switchButton = go.GetComponent<LEGO.CollectAndBuild.SwitchButton>();
            if (switchButton != null)
                return "[" + go.name + "] " + (switchButton.active ? "on" : "off");
            var toggleButton = go.GetComponent<LEGO.DBIX.UI.ToggleButton>();
            if (toggleButton != null)
                return "[" + go.name + "] " + (toggleButton.IsOn() ? "on" : "off");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
                return "[" + go.name + "] " + (toggle.isOn ? "on" : "off");
            var slider = go.GetComponent<Slider>();
            if (slider != null && slider.wholeNumbers)
                return "[" + go.name + "] " + (slider.value - slider.minValue + 1) + " of " + (slider.maxValue - slider.minValue + 1);
            if (slider != null)
                return "<" + go.name + " " + Mathf.RoundToInt(slider.normalizedValue * 100f) + "%>";
            var button = go.GetComponent<Button>();
            if (button != null)
                return "[" + go.name + "]" + (go.GetComponent<LEGO.CollectAndBuild.ThemeButton>() is LEGO.CollectAndBuild.ThemeButton theme ? " " + theme.themeName : "") +
                       (button.enabled && button.IsInteractable() ? "" : " (inactive)");
            var label = go.GetComponent<TMP_Text>();
            if (label != null && label.enabled && !string.IsNullOrWhiteSpace(label.text))
                return "\"" + Shown(label.text) + "\"";
            var field = go.GetComponent<TMP_InputField>();
            if (field != null)
                return "{" + go.name + ": " + field.text + "}" + (field.isFocused ? " (focused)" : "");
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null && image.type == Image.Type.Filled)
                return "<" + go.name + " " + Mathf.RoundToInt(image.fillAmount * 100f) + "%>";
            if (image != null && image.enabled && image.sprite != null)
                return "<" + go.name + " " + Mathf.RoundToInt(image.rectTransform.rect.width) + "x" + Mathf.RoundToInt(image.rectTransform.rect.height) + ">";
            var video = go.GetComponent<RenderHeads.Media.AVProVideo.DisplayUGUI>();
            if (video != null && video.enabled && video.mainTexture != null)
                return "<" + go.name + " " + video.mainTexture.width + "x" + video.mainTexture.height + ">";
            var picture = go.GetComponent<RawImage>();
            if (picture != null && picture.enabled && picture.texture != null)
                return "<" + go.name + " " + picture.texture.width + "x" + picture.texture.height + ">";
            return null;
        }

        /// <summary>URLs opened, sounds played, vibrations, the app's quit request and errors since the last command.</summary>
        private string Events()
        {
            var text = new StringBuilder();
            for (; urlsSeen < Host.OpenedUrls.Count; urlsSeen++)
                text.AppendLine("opened URL: " + Host.OpenedUrls[urlsSeen]);
            for (; soundsSeen < Host.PlayedSounds.Count; soundsSeen++)
                text.AppendLine("sound: " + Host.PlayedSounds[soundsSeen]);
            for (; vibrationsSeen < Host.Vibrations; vibrationsSeen++)
                text.AppendLine("vibrated");
            for (; errorsSeen < Host.Exceptions.Count; errorsSeen++)
                text.AppendLine("error: " + Host.Exceptions[errorsSeen].GetType().Name + ": " + Host.Exceptions[errorsSeen].Message);
            if (Host.QuitRequested && !Quit)
            {
                Quit = true;
                text.AppendLine("the app quit");
            }
            return text.ToString();
        }
    }
}
