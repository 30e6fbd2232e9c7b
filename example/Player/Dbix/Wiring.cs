/*
 * Add creates or reuses a component, writes the caller's field values first, then adds the
 * companion components listed in Beside, and only then calls Fill. Fill walks the class and its
 * base classes from the project assemblies and asks Make for a value for each serialized field
 * that is still empty. Make picks the value by field type: empty arrays or lists, a cached shared
 * asset, a new child object for a component or GameObject reference, or a nested fill of a plain
 * serializable class. Child objects recurse through AddBeside and Fill with a growing depth that
 * stops at MaxDepth. The Assets cache is static and shared by every Wiring instance until
 * ResetAssets runs, while Get and Set are stateless reflection helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player.Dbix
{
    /// <summary>
    /// Fills the serialized fields of the player's components as its saved scenes and prefabs hold them:
    /// each reference to an object becomes a child object named after the field, each asset (ScriptableObject)
    /// is one shared instance per type, and lists, events and plain serializable classes are empty rather than null.
    /// Values set before a component is filled are kept.
    /// </summary>
    internal class Wiring
    {
        /// <summary>
        /// Caps how deep Make nests new child objects. Add fills at depth 0, and each made child is
        /// filled one level deeper, so Make returns null once depth reaches 4. That allows four
        /// levels of made objects below the added component and ends chains of classes that refer
        /// to each other.
        /// </summary>
        private const int MaxDepth = 4;
        /// <summary>
        /// DeclaredOnly makes each type in a base-class walk report only its own fields, so every
        /// field is seen exactly once, by the class that declares it.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Assets shared by every scene and prefab, by type (and by field name for the link assets).</summary>
        private static readonly Dictionary<string, ScriptableObject> Assets = new Dictionary<string, ScriptableObject>();

        /// <summary>Asset types of which each field names its own instance.</summary>
        private static readonly Type[] AssetsByName = { typeof(LEGO.DBIX.GameObjectLink), typeof(LEGO.DBIX.UI.CanvasGroupSO) };

        /// <summary>
        /// Only types from assemblies with these simple names are filled, searched for companions,
        /// or matched against enclosing objects; see IsProject.
        /// </summary>
        private static readonly string[] ProjectAssemblies =
        {
            "LEGO.ModelSDK", "LEGO.DBIX", "LEGO.DBIX.UI", "LEGO.AVPROBRIDGE", "LEGO.CollectAndBuild"
        };

        /// <summary>
        /// The components the code takes from an object besides the one a field names ("Class" for the object of the
        /// class itself, "Class.field" for the object a field refers to), as the saved prefabs carry them.
        /// </summary>
        private static readonly Dictionary<string, Type[]> Beside = new Dictionary<string, Type[]>
        {
            ["AlignmentLayoutElement.brickImage"] = new[] { typeof(LEGO.DBIX.AlignmentElements.AlignmentBrickImage) },
            ["AlignmentLayoutElement.brickLengthBubble"] = new[] { typeof(CanvasGroup) },
            ["AlignmentLayoutElement.checkmarkPanel"] = new[] { typeof(CanvasGroup) },
            ["AlignmentLayoutElement.rulerBrickBlueprint"] = new[] { typeof(RectTransform), typeof(CanvasGroup) },
            ["AlignmentLayoutElement.rulerBrickGreenSizeMetric"] = new[] { typeof(CanvasGroup) },
            ["AlignmentLayoutElement.rulerGreenSizeMetric"] = new[] { typeof(CanvasGroup) },
            ["AlignmentLayoutElement.scalePanel"] = new[] { typeof(CanvasGroup) },
            ["AlignmentLayoutElement.sizePanel"] = new[] { typeof(RectTransform), typeof(CanvasGroup) },
            ["AlignmentLayoutElement.unitSelector"] = new[] { typeof(CanvasGroup), typeof(Image), typeof(Button), typeof(LEGO.DBIX.AlignmentElements.AlignmentUnitSelector) },
            ["BaseElement"] = new[] { typeof(Animator), typeof(BoxCollider2D) },
            ["BaseElement.button"] = new[] { typeof(Image) },
            ["BaseVideoPlayer.videoPlayer"] = new[] { typeof(RawImage), typeof(AspectRatioFitter), typeof(ImageWithRoundedCorners) },
            ["BaseVideoPlayer.videoProgressBar"] = new[] { typeof(Slider) },
            ["BaseVideoPlayer.fullscreenButton"] = new[] { typeof(Image) },
            ["BaseVideoPlayer.loadingContainer"] = new[] { typeof(Image) },
            ["BaseVideoPlayer.muteButton"] = new[] { typeof(Image) },
            ["BrickImage"] = new[] { typeof(Animator) },
            ["BrickImage.backgroundImage"] = new[] { typeof(Image) },
            ["BrickImage.checkmarkContainer"] = new[] { typeof(CanvasGroup) },
            ["BrickImage.countContainer"] = new[] { typeof(CanvasGroup) },
            ["ChooseCustomize"] = new[] { typeof(CanvasGroup) },
            ["ChoosePathUI.scrollViewController"] = new[] { typeof(ScrollRect) },
            ["ChoosePathUI.scrollViewContentsDeleteProgress"] = new[] { typeof(ScrollViewContentsModular) },
            ["ChoosePathUI.snowPanel"] = new[] { typeof(RawImage) },
            ["DBIXImageController"] = new[] { typeof(BoxCollider2D), typeof(Image) },
            ["DbixRenderingCamera"] = new[] { typeof(CameraBackground) },
            ["DisableButton"] = new[] { typeof(Button), typeof(CanvasGroup) },
            ["ElementListController"] = new[] { typeof(ElementListScroller) },
            ["EopButtonSizeController"] = new[] { typeof(RectTransform) },
            ["EopCamera"] = new[] { typeof(Camera), typeof(EopManager), typeof(EopRenderingCamera) },
            ["EopCamera.uiCanvas"] = new[] { typeof(EopCanvasScaler) },
            ["EopCanvasScaler"] = new[] { typeof(Canvas) },
            ["EopCollapseController"] = new[] { typeof(Button), typeof(CanvasGroup), typeof(EopButtonSizeController) },
            ["EopManager"] = new[] { typeof(EopCamera), typeof(EopCreator), typeof(EopRenderingCamera), typeof(EopUILayerManager) },
            ["EopManager.eopButton"] = new[] { typeof(Image) },
            ["EopRenderingCamera"] = new[] { typeof(EopManager) },
            ["EopStickerNumber.numberBackground"] = new[] { typeof(TMPro.TextMeshProUGUI) },
            ["EopUILayerManager"] = new[] { typeof(EopUIElementFactory) },
            ["FranchisableImageColor"] = new[] { typeof(Image) },
            ["FocusConfigManager"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC) },
            ["FocusManager.mainViewFocusAreaCircleUIContainer"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC), typeof(AutoContentScroller) },
            ["FocusManager.widgetViewFocusAreaCircleUIContainer"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC), typeof(AutoContentScroller) },
            ["FXController"] = new[] { typeof(Camera) },
            ["LineDesignerContentCreator"] = new[] { typeof(LEGO.DBIX.EditMode.ColliderController) },
            ["LinesManager"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC) },
            ["ModularElement"] = new[] { typeof(CheckMarkDragController) },
            ["PathElement"] = new[] { typeof(CheckMarkDragController) },
            ["PathElement.checkMarkButton"] = new[] { typeof(Image) },
            ["PathElement.completedModularShadow"] = new[] { typeof(Image) },
            ["PayAttentionContentCreator"] = new[] { typeof(LEGO.DBIX.EditMode.ColliderController) },
            ["PointsManager"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC) },
            ["PlayerUIController.bookmarkImage"] = new[] { typeof(Animator) },
            ["PlayerUIController.stepsSlider"] = new[] { typeof(ClickSlider) },
            ["PlayerUIController.prevStepButton"] = new[] { typeof(DisableButton) },
            ["Popup"] = new[] { typeof(CanvasGroup) },
            ["Popup.confirmLocalize"] = new[] { typeof(TMPro.TextMeshProUGUI) },
            ["Popup.title"] = new[] { typeof(TMPro.TextMeshProUGUI) },
            ["Popup.description"] = new[] { typeof(TMPro.TextMeshProUGUI) },
            ["RenderingCamera"] = new[] { typeof(Camera) },
            ["ScrollViewContentsAnimator"] = new[] { typeof(HorizontalLayoutGroup) },
            ["ScrollViewContentsDeleteProgress"] = new[] { typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), typeof(ScrollViewContentsModular) },
            ["ScrollViewController"] = new[] { typeof(ScrollRect) },
            ["ScrollViewController.scrollViewContentsAnimator"] = new[] { typeof(ScrollViewContentsModular) },
            ["SnapshotCamera"] = new[] { typeof(Camera) },
            ["StepCamera"] = new[] { typeof(Camera), typeof(DbixRenderingCamera) },
            ["StepPanelUI"] = new[] { typeof(CanvasGroup) },
            ["StepPanelUI.animator"] = new[] { typeof(UIAnimationController), typeof(EopLockUnlockEventsHelper) },
            ["StepPanelUI.resetPositionButton"] = new[] { typeof(CanvasGroup) },
            ["StepPanelUI.infoPanel"] = new[] { typeof(InformationPanel) },
            ["ToggleButton"] = new[] { typeof(Animator) },
            ["TrashcanController"] = new[] { typeof(BoxCollider2D), typeof(Image) },
            ["VisibilityManager.mainViewBrickVisibilityButtonContainer"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC), typeof(AutoContentScroller) },
            ["VisibilityManager.widgetBrickVisibilityButtonContainer"] = new[] { typeof(LEGO.DBIX.EditMode.ToggleGroupC), typeof(AutoContentScroller) },
        };

        /// <summary>
        /// Only drops the cache's references. The next Asset call for a type or link name creates
        /// and fills a fresh instance, and objects already holding the old asset keep it.
        /// </summary>
        public static void ResetAssets()
        {
            Assets.Clear();
        }

        /// <summary>The shared asset of a type, created and filled on first use.</summary>
        public static T Asset<T>(string name = null) where T : ScriptableObject
        {
            return (T)Asset(typeof(T), name);
        }

        private static ScriptableObject Asset(Type type, string name)
        {
            // The key is the type's full name. For the two AssetsByName types it is followed by
            // "/" and the field name, so two link fields named "a" and "b" get separate assets,
            // while any other type shares one asset whatever the name.
            string key = type.FullName + (AssetsByName.Contains(type) ? "/" + name : "");
            if (!Assets.TryGetValue(key, out ScriptableObject asset))
            {
                asset = ScriptableObject.CreateInstance(type);
                // For shared types, the name of the first field that asks becomes the asset's
                // name, and later callers get that same object under that name.
                asset.name = name ?? type.Name;
                // The asset is cached before it is filled. If its own fields lead back to the same
                // type, Asset then returns this instance instead of recursing without end.
                Assets[key] = asset;
                // The owner is null, so Make returns null for component and GameObject fields of
                // an asset. Only lists, events, other assets and plain classes are filled in.
                new Wiring().Fill(asset, null, 0);
            }
            return asset;
        }

        /// <summary>A new object under the parent carrying a component of type T, its fields set and then filled.</summary>
        public T Add<T>(string name, Transform parent, params (string field, object value)[] values) where T : Component
        {
            // The new object needs a RectTransform when it goes under a UI parent or when T's
            // namespace starts with the UI prefix. Unity replaces the plain Transform when
            // RectTransform is listed at construction.
            bool rect = parent is RectTransform || typeof(T).Namespace?.StartsWith("LEGO.DBIX.UI", StringComparison.Ordinal) == true;
            var go = new GameObject(name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (parent != null)
            {
                // worldPositionStays is false, so the object keeps its default local position,
                // rotation and scale under the parent.
                go.transform.SetParent(parent, false);
            }
            return Add<T>(go, values);
        }

        /// <summary>Adds a component of type T to the object, sets the given fields and fills the others.</summary>
        public T Add<T>(GameObject go, params (string field, object value)[] values) where T : Component
        {
            // An existing component of type T is reused rather than duplicated.
            var component = go.GetComponent<T>() ?? go.AddComponent<T>();
            // Fields are set before Fill runs, because Fill skips any field that already holds a
            // value. This order is what keeps the caller's values.
            Set(component, values);
            // Companions are added before Fill, so a field typed like a companion finds it on this
            // object through Make's search of the owner chain instead of getting a new child.
            AddBeside(go, typeof(T), null, 0);
            Fill(component, go.transform, 0);
            return component;
        }

        /// <summary>Reads a serialized field by name.</summary>
        public static T Get<T>(object target, string field)
        {
            // The stored value is cast to T, which throws if the field holds an incompatible
            // value.
            return (T)FieldOf(target, field).GetValue(target);
        }

        /// <summary>Sets serialized fields by name (private ones included) on an object or its base classes.</summary>
        public static void Set(object target, params (string field, object value)[] values)
        {
            foreach (var (field, value) in values)
            {
                FieldOf(target, field).SetValue(target, value);
            }
        }

        /// <summary>The field of that name on the object's class or its base classes.</summary>
        private static FieldInfo FieldOf(object target, string field)
        {
            // The walk climbs base classes by hand because the Fields flags include DeclaredOnly,
            // so a single GetField call would miss inherited private fields.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Fields);
                if (info != null)
                {
                    return info;
                }
            }
            // An unknown field name throws rather than being ignored, so a misspelt name in Set or
            // Get fails at once.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        private void Fill(object target, Transform owner, int depth)
        {
            // The walk stops at the first base class outside the project assemblies, so fields of
            // engine classes such as MonoBehaviour are never touched.
            for (Type type = target.GetType(); type != null && IsProject(type); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields).Where(IsSerialized))
                {
                    object value = field.GetValue(target);
                    // Unity objects are compared with Unity's overloaded != operator, so a
                    // destroyed object counts as empty and is replaced. Any other non-null value
                    // is kept.
                    if (value is UnityEngine.Object obj ? obj != null : value != null)
                    {
                        continue;
                    }
                    value = Make(field.FieldType, field.Name, owner, depth);
                    if (value is GameObject || value is Component)
                    {
                        GameObject made = value as GameObject ?? ((Component)value).gameObject;
                        // Only an object just made for this field hangs directly under the owner
                        // with the field's name. A component found higher up, or an asset, gets no
                        // field-specific companions.
                        if (made.transform.parent == owner && made.name == field.Name)
                        {
                            // The declaring type is passed, so a "Class.field" entry in Beside
                            // matches the class that declares the field and its base classes.
                            AddBeside(made, type, field.Name, depth);
                        }
                    }
                    // When Make returns null (strings, value types, abstract types, depth limit),
                    // the field is left as it was.
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>Adds (and fills) the components the code takes from an object made for a class or for a field of it.</summary>
        private void AddBeside(GameObject go, Type type, string field, int depth)
        {
            // Entries are looked up by simple type name for the class and each project base class.
            // A subclass of BaseElement therefore also gets Animator and BoxCollider2D.
            for (; type != null && IsProject(type); type = type.BaseType)
            {
                if (Beside.TryGetValue(field == null ? type.Name : type.Name + "." + field, out Type[] needed))
                {
                    // Where is evaluated lazily, item by item, so a component added by the
                    // recursion below is skipped later in the same loop. For EopCamera, adding
                    // EopManager already adds EopRenderingCamera, so that type is not added a
                    // second time.
                    foreach (Type component in needed.Where(c => go.GetComponent(c) == null))
                    {
                        Component added = go.AddComponent(component);
                        // The added component's own companions are added too. The presence check
                        // ends the recursion, since each type is added at most once per object.
                        AddBeside(go, component, null, depth);
                        Fill(added, go.transform, depth + 1);
                    }
                }
            }
        }

        private object Make(Type type, string name, Transform owner, int depth)
        {
            if (type.IsArray)
            {
                // A zero-length array of the element type, so an array field is empty rather than
                // null.
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                // Only generic list types such as List<T> are created this way, through their
                // parameterless constructor.
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Renderer))
            {
                // A plain Renderer field gets a MeshRenderer.
                type = typeof(MeshRenderer);
            }
            // Abstract, interface and open generic types cannot be instantiated, so their fields
            // stay null.
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition)
            {
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // The field name is passed so link assets are keyed per field. For every other
                // asset type it only names a newly created asset.
                return Asset(type, name);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type) || type == typeof(AnimationCurve))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                // A tiny 2×2 texture named after the field, built for Texture2D and Texture fields
                // alike.
                return new Texture2D(2, 2) { name = name };
            }
            if (type == typeof(AudioClip))
            {
                return new AudioClip { name = name };
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            if (type == typeof(Sprite))
            {
                return DbixScenes.Blank(name);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                // GetConstructor finds only a public parameterless constructor. Without one the
                // field stays null.
                return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // Assets and plain classes filled without an owner, and objects already at
                // MaxDepth, get no new objects.
                if (owner == null || depth >= MaxDepth)
                {
                    return null;
                }
                // For project types, the owner and each of its ancestors are searched first, and a
                // component already on one of them is returned. A child that refers back to its
                // manager then gets that manager, and classes that refer to each other do not nest
                // without end.
                for (Transform above = owner; above != null && IsProject(type); above = above.parent)
                {
                    Component enclosing = above.gameObject.GetComponent(type);
                    if (enclosing != null)
                    {
                        return enclosing;
                    }
                }
                // The new child is a UI object when its owner is one, or when the field asks for a
                // RectTransform or any UI Graphic.
                bool rect = owner is RectTransform || type == typeof(RectTransform) || typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type);
                var go = new GameObject(name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                go.transform.SetParent(owner, false);
                if (type == typeof(GameObject))
                {
                    return go;
                }
                // Transform and RectTransform cannot be added as components, so the new object's
                // own transform is returned.
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    return go.transform;
                }
                Component made = go.GetComponent(type) ?? go.AddComponent(type);
                if (made is Renderer renderer)
                {
                    // A renderer is given a material with the Standard shader.
                    renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
                }
                // Class-level companions are added here. The field-level ones are added by Fill
                // once this value comes back.
                AddBeside(go, type, null, depth);
                // The new component is filled one level deeper, with its own object as owner, so
                // its references hang under it.
                Fill(made, go.transform, depth + 1);
                return made;
            }
            if (!type.IsValueType && type.IsSerializable && IsProject(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // A plain class is filled with the same owner, so object references inside it
                // become children of the enclosing component's object. The depth still grows.
                object plain = Activator.CreateInstance(type);
                Fill(plain, owner, depth + 1);
                return plain;
            }
            // Strings, enums, structs and types from other assemblies fall through to here and are
            // not created.
            return null;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            // Readonly, [NonSerialized] and [HideInInspector] fields are left out. Of the rest,
            // only public fields or fields marked [SerializeField] are filled.
            if (field.IsInitOnly || field.IsNotSerialized || field.IsDefined(typeof(HideInInspector), true))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        private static bool IsProject(Type type)
        {
            // The match is exact on the assembly's simple name, with no prefix or version check.
            return ProjectAssemblies.Contains(type.Assembly.GetName().Name);
        }
    }
}
