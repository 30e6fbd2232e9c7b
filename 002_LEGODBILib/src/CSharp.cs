/*
 * Holds the object model for a building instruction read from an LXFML XML stream. Bricks are made
 * of parts with bones and surfaces, and are gathered into bags, loose elements and group systems.
 * A tree of sub-builds holds steps, and each step carries views, explosions and arrows. Two static
 * factories load the whole XML document, require an LXFML root, hand that root to a loader from
 * Internal.Loader.LoaderFactory, and return either a bare Model or a BuildingInstruction that then
 * gets a finishing pass. Most setters are internal, so outside code reads objects that the loader
 * fills in. Load failures are reported through Log, which writes only to a delegate the caller
 * sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

/// <summary>
/// A marker with no members. Here it tags Bone, Brick and Part, and it has an effect only where
/// other code checks for it by reflection.
/// </summary>
public class NeverCloneAttribute : Attribute { }

namespace LEGO.DBILib
{
    public class AddedViewBrick
    {
        public Brick Brick { get; internal set; }
    }

    /// <summary>
    /// An arrow with a position and a head and tail. It may be attached to a Bone, and its look
    /// comes from LocalDesign.
    /// </summary>
    public class Arrow
    {
        public struct Point
        {
            public float Offset { get; internal set; }
            public Position3D Tangent { get; internal set; }
            public TipStyle Tip { get; internal set; }
        }

        public Bone Bone { get; internal set; }
        public Position3D Position { get; internal set; }
        public Point Head { get; internal set; }
        public Point Tail { get; internal set; }
        /// <summary>
        /// When LocalDesign has no ColorId, this falls back to 1, and Style does the same below. A
        /// null field therefore never reaches callers as null.
        /// </summary>
        public int ColorId => LocalDesign.ColorId ?? 1;
        public int Style => LocalDesign.Style ?? 1;

        /// <summary>
        /// This is created up front so ColorId and Style can dereference it without a null check,
        /// as long as nothing assigns null to it.
        /// </summary>
        internal VisualDesign LocalDesign { get; set; } = new VisualDesign();

        public enum TipStyle
        {
            Flat,
            Pointed,
            /// <summary>
            /// Standard shares Pointed's underlying value, so the two compare equal and a stored
            /// value can't tell which name was used.
            /// </summary>
            Standard = Pointed
        }

        internal class VisualDesign
        {
            public int? ColorId { get; internal set; }
            public int? Style { get; internal set; }

            /// <summary>
            /// Fills only the fields that are still null, so values already set win. For example,
            /// own (ColorId 5, Style null) with defaults (3, 2) gives (5, 2). defaults is read only
            /// when a field is null, so a null defaults throws only in that case. If the defaults
            /// are also null, the field stays null and Arrow's fallback of 1 applies.
            /// </summary>
            public void ApplyDefaults(VisualDesign defaults)
            {
                if (ColorId == null)
                    ColorId = defaults.ColorId;
                if (Style == null)
                    Style = defaults.Style;
            }

            public override string ToString() => $"VisualDesign, ColorId:{ColorId}, Style:{Style}";
        }
    }

    public class BIOrientation
    {
        /// <summary>
        /// All three vectors start at zero, so an orientation nobody sets is an identity pivot,
        /// rotation and translation.
        /// </summary>
        public Vector3 Pivot { get; set; } = Vector3.Zero;
        public Vector3 Rotation { get; set; } = Vector3.Zero;
        public Vector3 Translation { get; set; } = Vector3.Zero;
    }

    public class BIOrientationReference
    {
        public Bone ReferenceBone { get; internal set; }
        /// <summary>
        /// SubBuild builds its reference with this false, while View builds
        /// LocalOrientationReference with it true.
        /// </summary>
        internal bool Inherit { get; set; }

        /// <summary>
        /// The constructor is internal, so only this assembly can create references or choose the
        /// Inherit flag.
        /// </summary>
        internal BIOrientationReference(bool inherit)
        {
            Inherit = inherit;
        }
    }

    public class Bag
    {
        public uint Number { get; internal set; }
        public Elements Elements { get; internal set; } = new Elements();
    }

    public class Behavior
    {
        public string Name { get; internal set; }
        public System.Xml.XmlAttributeCollection Attributes { get; internal set; }
    }

    [NeverClone]
    public class Bone
    {
        public Transformation Transformation { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public struct Box
    {
        public Position3D Min { get; internal set; }
        public Position3D Max { get; internal set; }

        /// <summary>
        /// Takes six scalars in min-then-max order and wraps each corner in a Position3D. Nothing
        /// checks that min is at most max on any axis.
        /// </summary>
        public Box(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            Min = new Position3D { Value = new Vector3(minX, minY, minZ) };
            Max = new Position3D { Value = new Vector3(maxX, maxY, maxZ) };
        }

        /// <summary>
        /// Does the same as the scalar constructor with ready-made vectors. Both corners are stored
        /// as given.
        /// </summary>
        public Box(Vector3 min, Vector3 max)
        {
            Min = new Position3D { Value = min };
            Max = new Position3D { Value = max };
        }
    }

    [NeverClone]
    public class Brick
    {
        public Identifier Design { get; internal set; }
        public Identifier DecorationBrief { get; internal set; }
        public List<Part> Parts { get; internal set; } = new List<Part>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public string PersistentId { get; internal set; }
        public string ItemNos { get; internal set; }
    }

    public class BrickGroup
    {
        public string Name { get; internal set; }
        public List<Brick> Bricks { get; internal set; } = new List<Brick>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class BrickGroupSystem
    {
        public string Name { get; internal set; }
        public List<BrickGroup> Groups { get; internal set; } = new List<BrickGroup>();
    }

    public class CameraInfo
    {
        public string Name { get; internal set; }
        public float HorizontalFieldOfView { get; internal set; }
        public float Distance { get; internal set; }
        public Transformation Transformation { get; internal set; }

        public bool Orthographic { get; internal set; }
        public float OrthographicSize { get; internal set; }
        /// <summary>
        /// This is nullable, so "not given" stays distinct from a factor of 0.
        /// </summary>
        public float? ScaleFactor { get; internal set; }

        /// <summary>
        /// Converts a horizontal field of view in degrees to a vertical one with vFOV =
        /// 2·atan(tan(hFOV/2)/aspect). For example, hFOV 90 and aspect 2 give tan 45° = 1, then 1/2
        /// = 0.5, atan gives 26.565°, and doubling gives about 53.13°. With aspect 1 the input
        /// comes back unchanged.
        /// </summary>
        public static float GetVerticalFieldOfView(float horizontalFieldOfView, float aspectRatio)
        {
            // Angles of 0 or less, or of 180 or more, return 0 instead of an angle, because
            // tan(h/2) is infinite at 180 and meaningless past it.
            if (horizontalFieldOfView <= 0 || horizontalFieldOfView >= 180)
                return 0;

            double hFOVRadians = horizontalFieldOfView * Math.PI / 180;

            // The math runs in double and is narrowed to float at the end. An aspect of 0 makes
            // the quotient +infinity in double, atan yields π/2, and the result is 180.
            return Convert.ToSingle(2d * Math.Atan(Math.Tan(hFOVRadians / 2) / aspectRatio) * 180 / Math.PI);
        }
    }

    public struct DecorationDescription
    {
        public string ImageId { get; internal set; }
        public string SurfaceName { get; internal set; }
        public string Name { get; internal set; }
        public string Revision { get; internal set; }
    }

    public class Elements
    {
        /// <summary>
        /// The list has only a getter, so callers add to and remove from this instance instead of
        /// replacing it.
        /// </summary>
        public List<Brick> Bricks { get; } = new List<Brick>();
    }

    public class EndOnHighView
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public View View { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class Explode
    {
        public string Name { get; internal set; }
        /// <summary>
        /// Parent and Explosions link each explode to the explode that encloses it and to those
        /// nested in it, so the explosions form a tree that can be walked both ways.
        /// </summary>
        public Explode Parent { get; internal set; }
        public List<Explode> Explosions { get; internal set; } = new List<Explode>();
        public Transformation RigTransformation { get; internal set; }
        public Transformation ExplodedTransformation { get; internal set; }
        public List<ExplodedPart> ExplodedParts { get; internal set; } = new List<ExplodedPart>();
    }

    public class ExplodedPart
    {
        public Explode Parent { get; internal set; }
        public Part Part { get; internal set; }
        /// <summary>
        /// Uses this exploded part's own Variant when it is set. Otherwise it defers to Part.Shape,
        /// which applies the part's own variant-or-design rule. Part must be non-null whenever
        /// Variant is null.
        /// </summary>
        public Identifier Shape => Variant ?? Part.Shape;
        public IPartDeformation PartDeformation { get; internal set; }
        /// <summary>
        /// Unlike most members, this setter is public, so callers can override the shape of a
        /// single exploded part.
        /// </summary>
        public Identifier? Variant { get; set; }
        public List<Arrow> Arrows { get; internal set; } = new List<Arrow>();
    }

    public class ExtraView
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public View View { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class GhostedViewBrick
    {
        public Brick Brick { get; internal set; }
        public float Opacity { get; internal set; }
    }

    public struct Identifier
    {
        public int Id { get; internal set; }
        public string Revision { get; internal set; }

        public Identifier(int id, string revision)
        {
            Id = id;
            Revision = revision;
        }

        public override string ToString() => $"Identifier, Id:{Id}, Revision:{Revision}";
    }

    public class InBrick
    {
        public string Name { get; internal set; }
        public Brick Brick { get; internal set; }
        /// <summary>
        /// This setter is public, unlike the Behaviors lists on the other types, so outside code
        /// can replace the list itself.
        /// </summary>
        public List<Behavior> Behaviors { get; set; } = new List<Behavior>();
    }

    public class Meta
    {
        public string Name { get; internal set; }
        public System.Xml.XmlAttributeCollection Attributes { get; internal set; }
    }

    public class MultiBuild
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public SubBuild Master { get; internal set; }
        public List<Brick> Bricks { get; internal set; } = new List<Brick>();
    }

    [NeverClone]
    public class Part
    {
        /// <summary>
        /// This back reference mirrors Brick.Parts. The two must stay in step when parts are moved
        /// between bricks.
        /// </summary>
        public Brick Parent { get; internal set; }
        public Type PartType { get; internal set; }
        /// <summary>
        /// The variant wins when present, so a part with Variant (7,"2") and Design (5,"1") reports
        /// shape 7 revision "2". Without a variant it reports its Design.
        /// </summary>
        public Identifier Shape => Variant ?? Design;
        public List<Bone> Bones { get; internal set; } = new List<Bone>();
        public List<SurfaceDescription> Surfaces { get; internal set; } = new List<SurfaceDescription>();
        public StickerDescription Sticker { get; internal set; }
        public List<DecorationDescription> Decorations { get; internal set; } = new List<DecorationDescription>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public Identifier? Variant { get; internal set; }
        public Identifier Design { get; internal set; }

        public enum Type
        {
            Rigid,
            Flex,
            Sticker
        }
    }

    public class SkeletalDeformation : IPartDeformation
    {
        public Part Part { get; internal set; }
        /// <summary>
        /// Maps each deformed bone to its new transformation. The keys are Bone instances, and Bone
        /// doesn't override equality, so lookups match by reference.
        /// </summary>
        public IReadOnlyDictionary<Bone, Transformation> DeformedBones { get; internal set; }
    }

    public class RealSizeView
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public View View { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class RemovedViewBrick
    {
        public Brick Brick { get; internal set; }
    }

    public class StartImageView
    {
        public SubBuild Parent { get; internal set; }
        public string Name { get; internal set; }
        public View View { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
    }

    public class Step
    {
        public SubBuild Parent { get; internal set; }
        public string Name { get; internal set; }

        /// <summary>
        /// Each of these obsolete properties forwards to View, in both getter and setter. They
        /// throw NullReferenceException while View is still null, and Step's initializers leave
        /// View null.
        /// </summary>
        [Obsolete("This value has been moved into View.")]
        public CameraInfo Camera { get => View.Camera; internal set => View.Camera = value; }

        [Obsolete("This value has been moved into View.")]
        public Box CameraRangeFitting { get => View.CameraRangeFitting; internal set => View.CameraRangeFitting = value; }

        [Obsolete("This value has been moved into View.")]
        public Transformation ModelTransformation { get => View.ModelTransformation; internal set => View.ModelTransformation = value; }

        [Obsolete("This value has been moved into View.")]
        public BIOrientation Orientation { get => View.Orientation; internal set => View.Orientation = value; }

        [Obsolete("This value has been moved into View.")]
        public BIOrientationReference OrientationReference { get => View.OrientationReference; internal set => View.OrientationReference = value; }

        [Obsolete("This value has been moved into View.")]
        public Box InBricksCameraFitting { get => View.InBricksCameraFitting; internal set => View.InBricksCameraFitting = value; }

        [Obsolete("This value has been moved into View.")]
        public Box VisibleElementsCameraFitting { get => View.VisibleElementsCameraFitting; internal set => View.VisibleElementsCameraFitting = value; }

        [Obsolete("This value has been moved into View.")]
        public Box SubBuildElementsCameraFitting { get => View.SubBuildElementsCameraFitting; internal set => View.SubBuildElementsCameraFitting = value; }

        [Obsolete("This value has been moved into View.")]
        public List<Explode> Explosions { get => View.Explosions; internal set => View.Explosions = value; }

        [Obsolete("This value has been moved into View.")]
        public string PersistentId { get => View.PersistentId; internal set => View.PersistentId = value; }
        public View View { get; internal set; }

        public List<InBrick> InBricks { get; internal set; } = new List<InBrick>();
        public List<ExtraView> ExtraViews { get; internal set; } = new List<ExtraView>();
        public List<RealSizeView> RealSizeViews { get; internal set; } = new List<RealSizeView>();
        public List<EndOnHighView> EndOnHighViews { get; internal set; } = new List<EndOnHighView>();
        public List<SubBuild> SubBuilds { get; internal set; } = new List<SubBuild>();
        public List<MultiBuild> MultiBuilds { get; internal set; } = new List<MultiBuild>();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        /// <summary>
        /// ChronologicalIndex is public and LocalIndex is internal, so a step carries two separate
        /// indexes.
        /// </summary>
        public int ChronologicalIndex { get; internal set; }

        /// <summary>
        /// Each flag does a linear, case-sensitive search of Behaviors by exact name on every read.
        /// Duplicate entries make no difference, and an empty list gives false.
        /// </summary>
        public bool DontShootInEye => Behaviors.Find(b => b.Name == "dontShootInTheEye") != null;
        public bool AlignmentValidation => Behaviors.Find(b => b.Name == "alignmentValidation") != null;
        public bool RightVsWrong => Behaviors.Find(b => b.Name == "rightVsWrong") != null;
        public bool Customization => Behaviors.Find(b => b.Name == "customization") != null;

        [Obsolete("This value has been moved into View.")]
        internal Internal.BICamera BICamera { get => View.BICamera; set => View.BICamera = value; }

        [Obsolete("This value has been moved into View.")]
        internal BIOrientation LocalOrientation { get => View.LocalOrientation; set => View.LocalOrientation = value; }

        [Obsolete("This value has been moved into View.")]
        internal BIOrientationReference LocalOrientationReference { get => View.LocalOrientationReference; set => View.LocalOrientationReference = value; }
        /// <summary>
        /// Each step starts with its own empty design, so its color and style stay null until
        /// something sets or fills them.
        /// </summary>
        internal Arrow.VisualDesign ArrowDesign { get; set; } = new Arrow.VisualDesign();
        internal int LocalIndex { get; set; }
    }

    public struct StickerDescription
    {
        public Identifier StickerSheet { get; internal set; }
        public DecorationDescription Decoration { get; internal set; }
        public Vector2 Anchor { get; internal set; }
        /// <summary>
        /// This struct holds a reference to a Part, so copies of the description share the same
        /// Part object.
        /// </summary>
        public Part PartStuckTo { get; internal set; }
    }

    public class SubBuild
    {
        public Step Parent { get; internal set; }
        public string Name { get; internal set; }
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public List<Step> Steps { get; internal set; } = new List<Step>();
        public List<Step> ChronologicalSteps { get; internal set; } = new List<Step>();

        public List<StartImageView> StartImageViews { get; internal set; } = new List<StartImageView>();
        /// <summary>
        /// This list is internal and has only a getter. Outside code can observe it only through
        /// Multiplier.
        /// </summary>
        internal List<MultiBuild> MultiBuilds { get; } = new List<MultiBuild>();
        /// <summary>
        /// Counts this sub-build plus one per multibuild entry. For example, two entries give a
        /// multiplier of 3, and an empty list gives 1.
        /// </summary>
        public int Multiplier => MultiBuilds.Count + 1;
        public string PersistentId { get; internal set; }
        internal Box VisibleElementsCameraFitting { get; set; }

        internal Internal.BICamera BICamera { get; set; }
        internal BIOrientation Orientation { get; set; }
        /// <summary>
        /// Starts with Inherit false, whereas View's LocalOrientationReference starts with Inherit
        /// true.
        /// </summary>
        internal BIOrientationReference OrientationReference { get; set; } = new BIOrientationReference(false);
        internal Arrow.VisualDesign ArrowDesign { get; set; } = new Arrow.VisualDesign();
    }

    public struct SurfaceDescription
    {
        public int ColorId { get; internal set; }
        public Shader ShaderId { get; internal set; }

        public enum Shader
        {
            ShinyPlastic,
            MattePlastic,
            ShinySteel,
            BrushedSteel,
            MatteSteel,
            Glitter,
            Opalescence,
            InkMetal,
            WarmMetal,
            Glass_Clear,
            Plastic_Multi,
            /// <summary>
            /// This alias has the same underlying value as ShinyPlastic, so a stored shader can't
            /// be told apart from it.
            /// </summary>
            Plastic_Opaque = ShinyPlastic
        }
    }

    public struct Position3D
    {
        public Position3D(float x, float y, float z) { Value = new Vector3(x, y, z); }
        public Position3D(Vector3 v) { Value = v; }
        public Vector3 Value { get; internal set; }
        /// <summary>
        /// Negates only X, mirroring across the YZ plane. For example, (1, 2, 3) becomes (-1, 2,
        /// 3).
        /// </summary>
        public Vector3 UnityValue => new Vector3(-Value.X, Value.Y, Value.Z);
    }

    public struct Rotation3D
    {
        public Rotation3D(float x, float y, float z, float w) { Value = new Quaternion(x, y, z, w); }
        public Rotation3D(Quaternion q) { Value = q; }
        public Quaternion Value { get; internal set; }
        /// <summary>
        /// Keeps X and W and negates Y and Z. This is the rotation that matches UnityValue's
        /// mirrored X axis, since a reflection flips the rotation sense about the axes it doesn't
        /// negate.
        /// </summary>
        public Quaternion UnityValue => new Quaternion(Value.X, -Value.Y, -Value.Z, Value.W);
    }

    public struct Transformation
    {
        public Position3D Position { get; internal set; }
        public Rotation3D Rotation { get; internal set; }

        public Transformation(Vector3 position, Quaternion rotation)
        {
            Position = new Position3D { Value = position };
            Rotation = new Rotation3D { Value = rotation };
        }

        /// <summary>
        /// Takes the translation row of the matrix and derives the rotation from its upper 3×3. The
        /// quaternion is only a unit rotation when that block carries no scale or shear.
        /// </summary>
        public Transformation(Matrix4x4 a)
        {
            Position = new Position3D { Value = a.Translation };
            Rotation = new Rotation3D { Value = Quaternion.CreateFromRotationMatrix(a) };
        }
    }

    public class View
    {
        public List<Explode> Explosions { get; internal set; } = new List<Explode>();
        /// <summary>
        /// This default comes from the initializer. The constructor leaves it untouched, so every
        /// new view inherits unless the loader replaces it.
        /// </summary>
        internal BIOrientationReference LocalOrientationReference { get; set; } = new BIOrientationReference(true);

        /// <summary>
        /// Sets only Step and Parent. Camera, the orientations and the brick lists stay at their
        /// defaults, and the reference-typed ones stay null until set.
        /// </summary>
        public View(Step step, object parent)
        {
            Step = step;
            Parent = parent;
        }

        public Step Step { get; internal set; }
        public object Parent { get; internal set; } // E.g. a particular step or an extra view
        public CameraInfo Camera { get; internal set; }
        public Transformation ModelTransformation { get; internal set; }
        public BIOrientation Orientation { get; internal set; }
        public BIOrientationReference OrientationReference { get; internal set; }
        public Box InBricksCameraFitting { get; internal set; }
        public Box VisibleElementsCameraFitting { get; internal set; }
        public Box SubBuildElementsCameraFitting { get; internal set; }
        public Box CameraRangeFitting { get; internal set; }
        public string PersistentId { get; internal set; }

        /// <summary>
        /// These three lists have no initializer, unlike most lists here, so they are null until
        /// assigned.
        /// </summary>
        public List<AddedViewBrick> AddedBricks { get; internal set; }
        public List<RemovedViewBrick> RemovedBricks { get; internal set; }
        public List<GhostedViewBrick> GhostedBricks { get; internal set; }

        internal Internal.BICamera BICamera { get; set; }
        internal BIOrientation LocalOrientation { get; set; }
    }

    public class VisibilityRange
    {
        public enum VisibilityState
        {
            Out,
            Hidden,
            /// <summary>
            /// Only two distinct values exist: Active is Out (0) and Visible is Hidden (1).
            /// </summary>
            Active = Out,
            Visible = Hidden
        }

        public string Name { get; internal set; }
        public List<Brick> Bricks { get; internal set; } = new List<Brick>();
        public VisibilityState State { get; internal set; }
        public Step StartStep { get; internal set; }
        public Step EndStep { get; internal set; }
    }

    public class BuildingInstruction
    {
        public string Name { get; internal set; }
        public List<Meta> Metas { get; internal set; }
        /// <summary>
        /// Bags are keyed by a uint. The dictionary has only a getter, so the loader fills this
        /// instance in place.
        /// </summary>
        public Dictionary<uint, Bag> Bags { get; } = new Dictionary<uint, Bag>();
        public Elements LooseElements { get; } = new Elements();
        public List<Behavior> Behaviors { get; internal set; } = new List<Behavior>();
        public List<BrickGroupSystem> BrickGroupsSystems { get; internal set; } = new List<BrickGroupSystem>();
        /// <summary>
        /// Starts as an empty sub-build, so the root is never null even before any step is loaded.
        /// </summary>
        public SubBuild RootSubBuild { get; internal set; } = new SubBuild();
        /// <summary>
        /// This list has only a getter, so chronological steps are appended to it rather than
        /// swapped out.
        /// </summary>
        public List<Step> ChronologicalSteps { get; } = new List<Step>();
        public List<VisibilityRange> VisibilityRanges { get; internal set; } = new List<VisibilityRange>();
    }

    /// <summary>
    /// The bricks of a model file without its building instruction.
    /// </summary>
    public class Model
    {
        public string Name { get; internal set; }
        public List<Meta> Metas { get; internal set; }
        public List<Brick> Bricks { get; internal set; }
        public List<BrickGroupSystem> BrickGroupsSystems { get; internal set; }
    }

    /// <summary>
    /// Thrown when the file's format version is one no loader reads.
    /// </summary>
    public class VersionException : Exception
    {
        /// <summary>
        /// Builds the message from both parts. For example, major 3 and minor 1 give "Unsupported
        /// LXFML version 3.1".
        /// </summary>
        public VersionException(int major, int minor) : base($"Unsupported LXFML version {major}.{minor}") { }
    }

    public static class ModelFactory
    {
        /// <summary>
        /// Reads the whole stream as one XML document whose root must be an LXFML element, and
        /// returns its bricks and groups.
        /// </summary>
        public static Model Create(Stream lxfml)
        {
            var doc = new System.Xml.XmlDocument();
            // Load consumes the whole stream as one document. Malformed XML throws here before any
            // loader is chosen.
            doc.Load(lxfml);

            var root = Internal.XmlExtensions.SelectRequiredNode(doc, "LXFML");
            // Reads only the model field of the loader's result. Unlike the building-instruction
            // path, nothing is caught or logged, so every exception reaches the caller unchanged.
            return Internal.Loader.LoaderFactory.Create(root).CreateModel(root).model;
        }
    }

    public static class BuildingInstructionFactory
    {
        [Flags]
        public enum Options
        {
            /// <summary>
            /// Options is a flags enum, so values combine with bitwise OR, and None (0) sets
            /// nothing.
            /// </summary>
            None = 0,

            /// <summary>
            /// MultiBuild masters don't exist in BI presentation, and by default, a second instance is made to
            /// represent the first child of the multibuild.  When this flag is set, the master is also created and
            /// returned as the first element in the Model's MultiBuilds array.
            /// </summary>
            DuplicateMultibuildMaster = 1
        }

        /// <summary>
        /// Parses the stream, picks a loader for the LXFML root, builds the instruction together
        /// with a version object, runs the finishing pass, and then reports the major and minor
        /// version through lxfmlVersion. The out value is assigned only on success. Any exception
        /// leaves the method, so callers never see an unassigned version.
        /// </summary>
        public static BuildingInstruction Create(Stream lxfml, out Tuple<int, int> lxfmlVersion, Options options = Options.None)
        {
            try
            {
                var doc = new System.Xml.XmlDocument();
                doc.Load(lxfml);

                var root = Internal.XmlExtensions.SelectRequiredNode(doc, "LXFML");
                var loader = Internal.Loader.LoaderFactory.Create(root);
                var output = loader.CreateBuildingInstruction(root);
                // The finishing pass is the one place that receives options, so flags such as
                // DuplicateMultibuildMaster act only here. It runs before the version is copied
                // out or the instruction is returned.
                Internal.DerivedDataGenerator.Finish(output.Item1, output.Item2, options);
                lxfmlVersion = new Tuple<int, int>(output.Item2.Major, output.Item2.Minor);
                return output.Item1;
            }
            catch (VersionException e)
            {
                Log.Fatal($"Failed to load building instruction: {e}");
                throw;
            }
            catch (FormatException e)
            {
                Log.Fatal($"Failed to load building instruction: {e}");
                throw;
            }
            catch (System.Exception e)
            {
                Log.Fatal($"Failed to load building instruction: {e}");
                throw new FormatException(e.Message, e);
            }
        }
    }

    public static class Log
    {
        /// <summary>
        /// The numeric order is Info 0, Debug 1, Warning 2, Fatal 3, so Debug ranks above Info if
        /// severities are compared.
        /// </summary>
        public enum Severity
        {
            Info,
            Debug,
            Warning,
            Fatal
        }

        public delegate void LoggingDelegate(Severity severity, string message);
        /// <summary>
        /// This is null by default, and messages are dropped until a caller assigns a handler.
        /// </summary>
        public static LoggingDelegate Delegate { get; set; }
        internal static void Info(string message) { LogMessage(Severity.Info, message); }
        internal static void Debug(string message) { LogMessage(Severity.Debug, message); }
        internal static void Warning(string message) { LogMessage(Severity.Warning, message); }
        internal static void Fatal(string message) { LogMessage(Severity.Fatal, message); }

        /// <summary>
        /// Every severity helper funnels through here. When no delegate is set, the message is
        /// discarded and no error is raised.
        /// </summary>
        private static void LogMessage(Severity severity, string message)
        {
            if (Delegate != null)
                Delegate(severity, message);
        }
    }
}
