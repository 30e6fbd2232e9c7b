/*
 * Turns an LXFML 5.x XML tree into either a Model or a BuildingInstruction, returning the object
 * with the version it read. Each public entry point checks the version first, since most read
 * methods branch on the minor version stored in a shared field. Bricks, parts, bones, cameras,
 * steps, sub-builds and explodes are registered by refID in a shared LoadMap as they are read, so
 * later elements can find them by reference. Links that may point forward in the document are
 * queued as actions and run once all reading is done. The shared state is then reset so the
 * instance can load another file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace LEGO.DBILib.Internal.Loader
{
    /// <summary>
    /// Keeps per-load state in fields, so one instance must not run two loads at once.
    /// </summary>
    internal class Lxfml5Loader : ILoader
    {
        /// <summary>
        /// Maps each refID read so far to its object; lookups made while reading only see elements
        /// that were added earlier in the walk.
        /// </summary>
        private LoadMap loaded = new LoadMap();
        /// <summary>
        /// Deferred reference resolution, run in order by the Create methods after every element
        /// has been registered in loaded.
        /// </summary>
        private List<Action> postLoadActions = new List<Action>();

        /// <summary>
        /// Drops all registered objects and queued actions, so the next load starts empty; the
        /// version field is not reset and is overwritten by the next RequireVersion.
        /// </summary>
        private void Cleanup()
        {
            loaded = new LoadMap();
            postLoadActions = new List<Action>();
        }

        /// <summary>
        /// Set by RequireVersion and read by nearly every reader, so a Create method must have
        /// called RequireVersion before any of them, including the internal ReadArrowDesign and
        /// ReadIdentifier.
        /// </summary>
        private LxfmlVersion version;

        /// <summary>
        /// Accepts major version 5 with a minor version from 4 to 14 inclusive: 5.4 and 5.14 pass,
        /// while 5.3, 5.15 and 6.0 throw VersionException.
        /// </summary>
        private void RequireVersion(XmlNode lxfmlNode)
        {
            version = new LxfmlVersion(lxfmlNode);

            if (version.Major != 5 || version.Minor < 4 || version.Minor > 14)
                throw new VersionException(version.Major, version.Minor);
        }

        /// <summary>
        /// Builds a Model from the root LXFML node; bricks must be read before group systems
        /// because groups look bricks up by refID.
        /// </summary>
        public (Model, LxfmlVersion) CreateModel(XmlNode lxfmlNode)
        {
            RequireVersion(lxfmlNode);

            // Registers bricks, parts and bones in loaded, so that group systems and deferred
            // actions can resolve their references.
            ReadBricks(lxfmlNode);
            ReadGroupSystems(lxfmlNode);

            Model model = new Model
            {
                Name = GenericParser.ReadString(lxfmlNode, "name"),
                Metas = ReadMetas(lxfmlNode),
                Bricks = loaded.GetBricks(),
                BrickGroupsSystems = loaded.brickGroupSystems
            };

            // Runs queued links only after the model is built, so every refID in the document is
            // registered by the time they resolve.
            foreach (var action in postLoadActions)
                action();

            // Resets the shared maps so objects from this load cannot leak into the next one.
            Cleanup();

            return (model, version);
        }

        /// <summary>
        /// Builds a BuildingInstruction; cameras and bricks are registered first because BI
        /// cameras, explodes, steps and views resolve them by refID while reading.
        /// </summary>
        public (BuildingInstruction, LxfmlVersion) CreateBuildingInstruction(XmlNode lxfmlNode)
        {
            RequireVersion(lxfmlNode);

            // Cameras go first, since ReadBICamera looks them up by cameraRef on sub-builds and
            // views.
            ReadCameras(lxfmlNode);
            ReadBricks(lxfmlNode);
            ReadGroupSystems(lxfmlNode);

            // Throws if the BuildingInstruction element is absent, unlike the optional sections
            // read above.
            XmlNode biRootNode = lxfmlNode.SelectRequiredNode("BuildingInstruction");
            BuildingInstruction bi = new BuildingInstruction
            {
                Name = GenericParser.ReadString(lxfmlNode, "name"),
                Metas = ReadMetas(lxfmlNode),
                Behaviors = ReadBehaviors(biRootNode)
            };
            // Before 5.6 there is a single main build whose settings sit on the
            // BuildingInstruction element itself, so its fields are filled one by one and its
            // Steps child holds the steps; behaviors, uuid and start image views are not read on
            // this path.
            if (version.Minor < 6)
            {
                // Read a main build (no support for sub builds)
                bi.RootSubBuild.Name = GenericParser.ReadString(biRootNode, "name");
                bi.RootSubBuild.ArrowDesign = ReadArrowDesign(biRootNode, "explosionArrowColor", "explosionArrowStyle");
                bi.RootSubBuild.BICamera = ReadBICamera(biRootNode, BICamera.Type.Standard);
                bi.RootSubBuild.VisibleElementsCameraFitting = GenericParser.ReadBox(biRootNode, "visibleFitting");
                bi.RootSubBuild.OrientationReference = ReadBIOrientationReference(biRootNode, false);
                bi.RootSubBuild.Orientation = GenericParser.ReadBIOrientation(biRootNode, false);
                bi.RootSubBuild.Steps = ReadSteps(biRootNode.SelectSingleNode("Steps"), bi.RootSubBuild);
            }
            else
            {
                // From 5.6 on, the Steps element is treated as the root sub-build node, with no
                // parent step, and read like any nested sub-build.
                ReadSubuild(bi.RootSubBuild, biRootNode.SelectSingleNode("Steps"), null);
            }

            // Read after all steps are registered; their step and brick references are resolved
            // later in postLoadActions anyway.
            bi.VisibilityRanges = ReadBIVisibilityRanges(biRootNode);

            bi.BrickGroupsSystems = loaded.brickGroupSystems;

            foreach (var action in postLoadActions)
                action();

            Cleanup();

            return (bi, version);
        }

        /// <summary>
        /// Style is read for every version, but the color attribute only exists after 5.4, so at
        /// 5.4 ColorId keeps its default.
        /// </summary>
        internal Arrow.VisualDesign ReadArrowDesign(XmlNode node, string colorAttributeName, string styleAttributeName)
        {
            var o = new Arrow.VisualDesign();
            o.Style = GenericParser.ReadOptionalInt(node, styleAttributeName);

            // Depends on the version field, so this must be called during a load, after
            // RequireVersion.
            if (version.Minor > 4)
            {
                o.ColorId = GenericParser.ReadOptionalInt(node, colorAttributeName);
            }
            return o;
        }

        /// <summary>
        /// Returns null when the node is missing or has no id attribute, and otherwise parses it
        /// like ReadIdentifier.
        /// </summary>
        internal Identifier? ReadOptionalIdentifier(XmlNode node, string idAttributeName, string revisionAttributeName = null)
        {
            if (node == null || node.Attributes[idAttributeName] == null)
                return null;

            return ReadIdentifier(node, idAttributeName, revisionAttributeName);
        }

        /// <summary>
        /// After 5.4 the id and revision are packed in one attribute as "id;revision", while 5.4
        /// keeps them in two separate attributes.
        /// </summary>
        internal Identifier ReadIdentifier(XmlNode node, string idAttributeName, string revisionAttributeName = null)
        {
            Identifier result = new Identifier();

            // When the packed attribute is missing, both fields keep their defaults rather than
            // throwing.
            if (version.Minor > 4)
            {
                string identifier = GenericParser.ReadString(node, idAttributeName);

                if (identifier != null)
                {
                    // For example "3001;2" gives Id 3001 and Revision "2"; "3001" or "3001;2;x"
                    // throws FormatException, and a non-numeric first part makes Convert.ToInt32
                    // throw.
                    var splits = identifier.Split(';');

                    if (splits.Length != 2)
                        throw new FormatException(string.Format("Invalid identifier {0}", identifier));

                    result.Id = Convert.ToInt32(splits[0]);
                    result.Revision = splits[1];
                }
            }
            else
            {
                // The revisionAttributeName argument is used only on this path, because packed
                // identifiers ignore it.
                result.Id = GenericParser.ReadInt(node, idAttributeName);
                result.Revision = GenericParser.ReadString(node, revisionAttributeName);
            }

            return result;
        }

        /// <summary>
        /// Registers each Camera under its refID; a missing Cameras element leaves none registered.
        /// </summary>
        private void ReadCameras(XmlNode parentNode)
        {
            if (parentNode == null) return;
            var camerasNode = parentNode.SelectSingleNode("Cameras");
            if (camerasNode == null) return;

            foreach (XmlNode cameraNode in camerasNode.SelectNodes("Camera"))
            {
                var c = loaded.AddCamera(GenericParser.ReadReference(cameraNode, "refID"));
                c.Name = GenericParser.ReadString(cameraNode, "name");
                c.Distance = GenericParser.ReadFloat(cameraNode, "distance");
                c.Transformation = GenericParser.ReadTransformation(cameraNode);
                c.Orthographic = GenericParser.ReadBoolean(cameraNode, "orthographic");
                c.OrthographicSize = GenericParser.ReadFloat(cameraNode, "orthographicSize");
                c.HorizontalFieldOfView = GenericParser.ReadFloat(cameraNode, "fieldOfView");
                // The scale factor attribute is read only from 5.13 on, as a float.
                if (version.Minor >= 13)
                    c.ScaleFactor = GenericParser.ReadOptionalFloat(cameraNode, "cameraScaleFactor");
            }
        }

        /// <summary>
        /// Registers every Brick by refID, along with its parts and bones via ReadParts, so later
        /// references to any of them can resolve.
        /// </summary>
        private void ReadBricks(XmlNode parentNode)
        {
            if (parentNode == null) return;
            var bricksNode = parentNode.SelectSingleNode("Bricks");
            if (bricksNode == null) return;

            foreach (XmlNode brickNode in bricksNode.SelectNodes("Brick"))
            {
                var b = loaded.AddBrick(GenericParser.ReadReference(brickNode, "refID"));
                // The design revision comes from the version attribute when the id is not packed.
                b.Design = ReadIdentifier(brickNode, "designID", "version");
                b.PersistentId = GenericParser.ReadString(brickNode, "uuid");
                // Unlike variants, the decoration brief uses ReadIdentifier, not
                // ReadOptionalIdentifier, so it is read even when absent and then keeps default
                // fields on packed versions.
                b.DecorationBrief = ReadIdentifier(brickNode, "decorationBriefId", "decorationBriefVersion");
                b.ItemNos = GenericParser.ReadString(brickNode, "itemNos");
                b.Behaviors = ReadBehaviors(brickNode);
                b.Parts = ReadParts(brickNode, b);
            }
        }

        /// <summary>
        /// Registers each Part and its bones in loaded, and links each part back to the owning
        /// brick.
        /// </summary>
        private List<Part> ReadParts(XmlNode parentNode, Brick parent)
        {
            if (parentNode == null) return new List<Part>();
            var parts = new List<Part>();
            foreach (XmlNode partNode in parentNode.SelectNodes("Part"))
            {
                var newPart = loaded.AddPart(GenericParser.ReadReference(partNode, "refID"));
                parts.Add(newPart);
                newPart.Parent = parent;
                newPart.Surfaces = GenericParser.ReadSurfaceDescriptions(partNode, "materials");
                newPart.PartType = GenericParser.ReadPartType(partNode, "partType");
                // Null when the part has no variantID attribute.
                newPart.Variant = ReadOptionalIdentifier(partNode, "variantID", "version");

                // When a variant is present, the design is read with an empty revision attribute
                // name, so the version attribute is left to the variant.
                if (newPart.Variant != null)
                    newPart.Design = ReadIdentifier(partNode, "designID", "");
                else
                    newPart.Design = ReadIdentifier(partNode, "designID", "version");

                // Non-sticker parts may carry any number of decorations; sticker parts are
                // validated and wrapped in a StickerDescription.
                if (newPart.PartType != Part.Type.Sticker)
                    newPart.Decorations = GenericParser.ReadDecorationDescriptions(partNode, "decoration");
                else
                {
                    var decorations = GenericParser.ReadDecorationDescriptions(partNode, "decoration");

                    // A sticker with zero or two decorations throws, naming the design and the
                    // count.
                    if (decorations.Count != 1)
                        throw new FormatException($"Sticker parts must contain exactly one decoration: {newPart.Design} has invalid decorations: {decorations.Count}");

                    var sticker = new StickerDescription();
                    sticker.StickerSheet = ReadIdentifier(partNode, "stickerSheetId", "stickerSheetVersion");
                    sticker.Decoration = decorations[0];

                    // When the sticker sheet id is zero, the sheet id is taken from the decoration
                    // image id instead: for example, an image id of "12_3" gives sheet Id 12,
                    // while "12" or "12_3_4" throws FormatException.
                    if (sticker.StickerSheet.Id == 0) //Id 0 = we need to find the id in the decorationId for sticker parts!
                    {
                        // Only the sheet Id is taken from the image id; the revision stays at its
                        // default.
                        var splits = sticker.Decoration.ImageId.Split('_');

                        if (splits.Length != 2)
                            throw new FormatException($"Sticker image id is not in the expected format <stickersheetid>_<stickernumber> {sticker.Decoration.ImageId}");

                        Identifier identifier = new Identifier();
                        identifier.Id = Convert.ToInt32(splits[0]);
                        sticker.StickerSheet = identifier;
                    }

                    // From 5.12 on, an optional Sticker child gives the anchor and the part the
                    // sticker is stuck to.
                    if (version.Minor >= 12)
                    {
                        XmlNode stickerNode = partNode.SelectSingleNode("Sticker");
                        if (stickerNode != null)
                        {
                            sticker.Anchor = GenericParser.ReadVector2(stickerNode, "anchor");
                            var stuckToPartId = GenericParser.ReadReference(stickerNode, "stuckToPartRef");
                            // Deferred because the target part may appear later in the document;
                            // the sticker is read from the part, updated, and assigned back so the
                            // part holds the updated value.
                            postLoadActions.Add(() =>
                            {
                                var s = newPart.Sticker;
                                s.PartStuckTo = loaded.GetPart(stuckToPartId);
                                newPart.Sticker = s;
                            });
                        }
                    }
                    newPart.Sticker = sticker;
                }

                // Bones are registered globally by refID, and their order in Part.Bones is what
                // PartDeformation bone indexes refer to.
                foreach (XmlNode boneNode in partNode.SelectNodes("Bone"))
                {
                    var newBone = loaded.AddBone(GenericParser.ReadReference(boneNode, "refID"));
                    newPart.Bones.Add(newBone);
                    newBone.Transformation = GenericParser.ReadTransformation(boneNode);
                    newBone.Behaviors = ReadBehaviors(boneNode);
                }
            }
            return parts;
        }

        /// <summary>
        /// Each child of the Behaviors element becomes one Behavior named by its node name, keeping
        /// that node's attribute collection; a missing element gives an empty list.
        /// </summary>
        private List<Behavior> ReadBehaviors(XmlNode parentNode)
        {
            if (parentNode == null) return new List<Behavior>();
            var behaviorsNode = parentNode.SelectSingleNode("Behaviors");
            if (behaviorsNode == null) return new List<Behavior>();

            var behaviors = new List<Behavior>();

            // ChildNodes returns every child node, not only elements of a particular name.
            foreach (XmlNode behaviorNode in behaviorsNode.ChildNodes)
            {
                var newBehavior = new Behavior();
                newBehavior.Name = behaviorNode.Name;
                newBehavior.Attributes = behaviorNode.Attributes;
                behaviors.Add(newBehavior);
            }

            return behaviors;
        }

        /// <summary>
        /// Reads the children of the Meta element the same way as behaviors, one Meta per child
        /// node; a null or missing node gives an empty list.
        /// </summary>
        private List<Meta> ReadMetas(XmlNode parentNode)
        {
            var metaList = new List<Meta>();

            if (parentNode == null) return metaList;

            var metasNode = parentNode.SelectSingleNode("Meta");

            if (metasNode == null) return metaList;

            foreach (XmlNode metaNode in metasNode.ChildNodes)
            {
                var newMeta = new Meta();
                newMeta.Name = metaNode.Name;
                newMeta.Attributes = metaNode.Attributes;
                metaList.Add(newMeta);
            }

            return metaList;
        }

        /// <summary>
        /// Each BrickGroupSystem under GroupSystems is appended to loaded.brickGroupSystems, the
        /// list both Create methods hand to their result.
        /// </summary>
        private void ReadGroupSystems(XmlNode parentNode)
        {
            if (parentNode == null) return;

            var groupSystemsNode = parentNode.SelectSingleNode("GroupSystems");

            if (groupSystemsNode == null) return;

            foreach (XmlNode brickGroupSystemNode in groupSystemsNode.SelectNodes("BrickGroupSystem"))
            {
                ReadBrickGroupSystem(brickGroupSystemNode);
            }
        }

        /// <summary>
        /// Groups resolve their bricks at once rather than deferring, which relies on ReadBricks
        /// having run before this.
        /// </summary>
        private void ReadBrickGroupSystem(XmlNode brickGroupSystemNode)
        {
            if (brickGroupSystemNode == null) return;

            var brickGroupSystem = new BrickGroupSystem();

            brickGroupSystem.Name = GenericParser.ReadString(brickGroupSystemNode, "name");

            foreach (XmlNode brickGroupNode in brickGroupSystemNode.SelectNodes("Group"))
            {
                var newBrickGroup = new BrickGroup
                {
                    Name = GenericParser.ReadString(brickGroupNode, "name"),
                    Behaviors = ReadBehaviors(brickGroupNode)
                };

                // Each brick ref in the group's list adds one brick, so a ref listed twice adds
                // the same brick twice.
                foreach (int brickRef in GenericParser.ReadIntList(brickGroupNode, "brickRefs"))
                {
                    newBrickGroup.Bricks.Add(loaded.GetBrick(brickRef));
                }

                brickGroupSystem.Groups.Add(newBrickGroup);
            }

            loaded.brickGroupSystems.Add(brickGroupSystem);
        }

        /// <summary>
        /// Each In child names a brick added in the step, resolved at once from the already-read
        /// bricks.
        /// </summary>
        private List<InBrick> ReadInBricks(XmlNode parentNode)
        {
            if (parentNode == null) return new List<InBrick>();
            var inBricks = new List<InBrick>();
            foreach (XmlNode inNode in parentNode.SelectNodes("In"))
            {
                int brickRef = GenericParser.ReadReference(inNode, "brickRef");
                inBricks.Add(new InBrick
                {
                    Brick = loaded.GetBrick(brickRef),
                    Name = GenericParser.ReadString(inNode, "name"),
                    Behaviors = ReadBehaviors(inNode)
                });
            }
            return inBricks;
        }

        /// <summary>
        /// Returns only the explodes whose Parent equals the requested parent; pass null for the
        /// top level.
        /// </summary>
        private List<Explode> ReadExplosions(XmlNode parentNode, Explode parent)
        {
            if (parentNode == null) return new List<Explode>();
            var explodes = new List<Explode>();
            foreach (XmlNode explodeNode in parentNode.SelectNodes("Explode"))
            {
                // ReadExplode keeps a non-null parent and otherwise takes the parent from the
                // parentRef attribute.
                Explode explode = ReadExplode(explodeNode, parent);

                // Before 5.6 all explodes sit flat under one node, so ones whose parentRef names
                // another explode are left out of this list.
                if (explode.Parent == parent) //Must be a child of the parent we where asked to read for
                    explodes.Add(explode);

                //Find the sub-explodes depending on layout version
                if (version.Minor < 6)
                {
                    // Before 5.6 the child is instead appended to its parent's Explosions, which
                    // gives the same tree as nesting.
                    if (explode.Parent != null)
                        explode.Parent.Explosions.Add(explode);
                }
                else
                {
                    // From 5.6 on, child explodes are nested elements, read recursively with this
                    // explode as their parent.
                    explode.Explosions = ReadExplosions(explodeNode, explode);
                }
            }

            return explodes;
        }

        /// <summary>
        /// Registers the explode by refID, then reads its parts and attaches variants, deformations
        /// and arrows to those parts.
        /// </summary>
        private Explode ReadExplode(XmlNode explodeNode, Explode parent)
        {
            var newExplode = loaded.AddExplode(GenericParser.ReadReference(explodeNode, "refID"));
            newExplode.RigTransformation = GenericParser.ReadTransformation(explodeNode, "");
            newExplode.ExplodedTransformation = GenericParser.ReadTransformation(explodeNode, "explosion");
            newExplode.Name = GenericParser.ReadString(explodeNode, "name");

            newExplode.Parent = parent;

            // parentRef is resolved immediately, not deferred, so it can only find explodes
            // registered earlier in the walk.
            if (newExplode.Parent == null)
                newExplode.Parent = loaded.GetExplode(GenericParser.ReadReference(explodeNode, "parentRef"));

            // Each ref in partRefs creates one ExplodedPart; the later sections find their targets
            // in this list.
            XmlNode partsNode = explodeNode.SelectSingleNode("Parts");

            if (partsNode != null)
            {
                foreach (int refId in GenericParser.ReadIntList(partsNode, "partRefs"))
                {
                    ExplodedPart exploded = new ExplodedPart
                    {
                        Parent = newExplode,
                        Part = loaded.GetPart(refId)
                    };

                    newExplode.ExplodedParts.Add(exploded);
                }
            }

            // The variant's part must be listed in this explode's partRefs, otherwise First throws
            // InvalidOperationException.
            foreach (XmlNode partVariantNode in explodeNode.SelectNodes("PartVariant"))
            {
                Part part = loaded.GetPart(GenericParser.ReadInt(partVariantNode, "partRef"));
                Identifier? variant = ReadOptionalIdentifier(partVariantNode, "variantID", "");
                // When a part is listed twice, only its first entry receives the variant.
                var exPart = newExplode.ExplodedParts.First(p => p.Part == part);
                exPart.Variant = variant;
            }

            // Only PartDeformation elements of type Flex are read; any other type is skipped.
            foreach (XmlNode partDeformationNode in explodeNode.SelectNodes("PartDeformation"))
            {
                if (GenericParser.ReadPartType(partDeformationNode, "type") == Part.Type.Flex)
                {
                    var skeletalDeformation = new SkeletalDeformation();

                    skeletalDeformation.Part = loaded.GetPart(GenericParser.ReadReference(partDeformationNode, "partRef"));

                    var bones = new Dictionary<Bone, Transformation>();

                    // Each bone index points into the part's Bones in the order ReadParts added
                    // them, and a repeated index makes Dictionary.Add throw.
                    foreach (XmlNode boneNode in partDeformationNode.SelectNodes("Bone"))
                    {
                        bones.Add(skeletalDeformation.Part.Bones[GenericParser.ReadInt(boneNode, "index")], GenericParser.ReadTransformation(boneNode));
                    }

                    skeletalDeformation.DeformedBones = bones;

                    var exPart = newExplode.ExplodedParts.First(p => p.Part == skeletalDeformation.Part);

                    exPart.PartDeformation = skeletalDeformation;
                }
            }

            // The arrow is attached to the first exploded part whose bones include the referenced
            // bone; if none does, First throws.
            foreach (XmlNode arrowNode in explodeNode.SelectNodes("Arrow"))
            {
                Bone boneRef = loaded.GetBone(GenericParser.ReadReference(arrowNode, "boneRef"));

                // This compares bone objects, so the boneRef must name a bone registered by
                // ReadParts.
                var exPart = newExplode.ExplodedParts.First(p => p.Part.Bones.Contains(boneRef));
                Arrow arrow = new Arrow();

                exPart.Arrows.Add(arrow);

                arrow.Bone = boneRef;
                arrow.Position = new Position3D(GenericParser.ReadVector3(arrowNode, "position"));
                arrow.LocalDesign = ReadArrowDesign(arrowNode, "color", "style");

                Arrow.Point head = new Arrow.Point
                {
                    Offset = GenericParser.ReadFloat(arrowNode, "headOffset"),
                    Tangent = new Position3D(GenericParser.ReadVector3(arrowNode, "headTangent")),
                    Tip = GenericParser.ReadBoolean(arrowNode, "headTip") ? Arrow.TipStyle.Pointed : Arrow.TipStyle.Flat
                };
                Arrow.Point tail = new Arrow.Point
                {
                    Offset = GenericParser.ReadFloat(arrowNode, "tailOffset"),
                    Tangent = new Position3D(GenericParser.ReadVector3(arrowNode, "tailTangent")),
                    Tip = GenericParser.ReadBoolean(arrowNode, "tailTip") ? Arrow.TipStyle.Pointed : Arrow.TipStyle.Flat
                };

                // reverseDirection swaps the two points, so the values read from the head
                // attributes end up on Tail and the other way round.
                if (GenericParser.ReadBoolean(arrowNode, "reverseDirection"))
                {
                    arrow.Head = tail;
                    arrow.Tail = head;
                }
                else
                {
                    arrow.Head = head;
                    arrow.Tail = tail;
                }
            }
            return newExplode;
        }

        /// <summary>
        /// Before 5.13 extra views were stored as View and RealSize elements; both kinds are read
        /// as ExtraView.
        /// </summary>
        private List<ExtraView> ReadExtraViews(XmlNode parentNode, Step parent)
        {
            if (parentNode == null) return new List<ExtraView>();
            var extraViews = new List<ExtraView>();

            // Both old element names are read into one list, so View elements come before RealSize
            // elements whatever their document order.
            if (version.Minor < 13)
            {
                foreach (XmlNode viewNode in parentNode.SelectNodes("View"))
                {
                    ExtraView extraView = ReadExtraView(viewNode, parent);
                    if (extraView.Parent == parent)
                        extraViews.Add(extraView);
                }
                foreach (XmlNode realSizeNode in parentNode.SelectNodes("RealSize"))
                {
                    ExtraView extraView = ReadExtraView(realSizeNode, parent);
                    if (extraView.Parent == parent)
                        extraViews.Add(extraView);
                }
            }
            else
            {
                // From 5.13 on, a single ExtraView element name is used.
                foreach (XmlNode viewNode in parentNode.SelectNodes("ExtraView"))
                {
                    ExtraView extraView = ReadExtraView(viewNode, parent);
                    if (extraView.Parent == parent)
                        extraViews.Add(extraView);
                }
            }

            return extraViews;
        }

        /// <summary>
        /// Reads the extra view's shared View data through ReadView, with the extra view as the
        /// view's parent object.
        /// </summary>
        private ExtraView ReadExtraView(XmlNode extraViewNode, Step parent)
        {
            var extraView = new ExtraView();
            extraView.Parent = parent;
            extraView.Name = GenericParser.ReadString(extraViewNode, "name");
            extraView.Behaviors = ReadBehaviors(extraViewNode);
            extraView.View = ReadView(extraViewNode, parent, extraView);
            return extraView;
        }

        /// <summary>
        /// The step gives the view its position in the instructions, while parent is the object
        /// that owns the view: a step, an extra view, a real-size view, an end-on-high view or a
        /// start image view.
        /// </summary>
        private View ReadView(XmlNode viewNode, Step step, object parent)
        {
            var newView = new View(step, parent);
            // Top-level explodes are read with a null parent, so the parentRef or nesting rules in
            // ReadExplosions build the tree.
            newView.Explosions = ReadExplosions(viewNode, null);

            newView.PersistentId = GenericParser.ReadString(viewNode, "uuid");
            newView.BICamera = ReadBICamera(viewNode, BICamera.Type.Inherited);
            newView.InBricksCameraFitting = GenericParser.ReadBox(viewNode, "inBricksFitting");
            newView.VisibleElementsCameraFitting = GenericParser.ReadBox(viewNode, "visibleFitting");
            newView.SubBuildElementsCameraFitting = GenericParser.ReadBox(viewNode, "subBuildFitting");
            newView.CameraRangeFitting = GenericParser.ReadBox(viewNode, "rangeFitting");

            newView.LocalOrientationReference = ReadBIOrientationReference(viewNode, true);
            newView.LocalOrientation = GenericParser.ReadBIOrientation(viewNode, true);

            // Added, removed and ghosted brick lists exist only from 5.14 on; before that these
            // properties are not set here.
            if (version.Minor >= 14)
            {
                newView.AddedBricks = ReadAddedViewBricks(viewNode);
                newView.RemovedBricks = ReadRemovedViewBricks(viewNode);
                newView.GhostedBricks = ReadGhostedViewBricks(viewNode);
            }
            return newView;
        }

        /// <summary>
        /// Steps are registered by refID before their children are read; sub-builds inside a step
        /// recurse back into this method through ReadSubuild.
        /// </summary>
        private List<Step> ReadSteps(XmlNode parentNode, SubBuild parent)
        {
            if (parentNode == null) return new List<Step>();
            var steps = new List<Step>();
            foreach (XmlNode stepNode in parentNode.SelectNodes("Step"))
            {
                var step = loaded.AddStep(GenericParser.ReadReference(stepNode, "refID"));
                steps.Add(step);
                step.Name = GenericParser.ReadString(stepNode, "name");
                step.Parent = parent;
                step.InBricks = ReadInBricks(stepNode);
                step.SubBuilds = ReadSubBuilds(stepNode, step);
                step.MultiBuilds = ReadMultiBuilds(stepNode, step);
                step.ExtraViews = ReadExtraViews(stepNode, step);
                step.RealSizeViews = ReadRealSizeViews(stepNode, step);
                step.EndOnHighViews = ReadEndOnHighViews(stepNode, step);
                step.Behaviors = ReadBehaviors(stepNode);
                // LocalIndex is the 0-based position within this parent's list, so the third Step
                // element gets 2.
                step.LocalIndex = steps.Count - 1;

                step.ArrowDesign = ReadArrowDesign(stepNode, "explosionArrowColor", "explosionArrowStyle");

                // The step's main view is read last, with the step acting as both its step and its
                // owner.
                step.View = ReadView(stepNode, step, step);
            }
            return steps;
        }

        /// <summary>
        /// Reads each MultiBuild element of the step and resolves its bricks at once, while linking
        /// its master sub-build is deferred.
        /// </summary>
        private List<MultiBuild> ReadMultiBuilds(XmlNode parentNode, Step parent)
        {
            List<MultiBuild> multiBuilds = new List<MultiBuild>();

            foreach (XmlNode multiBuildNode in parentNode.SelectNodes("MultiBuild"))
            {
                MultiBuild multiBuild = new MultiBuild
                {
                    Name = GenericParser.ReadString(multiBuildNode, "name"),
                    Parent = parent
                };

                foreach (XmlNode actualRefNode in multiBuildNode.SelectNodes("MultiBuildBrick"))
                {
                    var brickRef = GenericParser.ReadReference(actualRefNode, "actualBrickRef");
                    Brick brick = loaded.GetBrick(brickRef);
                    // A brick ref that does not resolve to a brick throws FormatException.
                    if (brick == null)
                        throw new FormatException(string.Format("Invalid multibuild - no actual brick specified"));
                    multiBuild.Bricks.Add(brick);
                }

                multiBuilds.Add(multiBuild);

                // The code treats -1 as an absent master reference and throws.
                int masterSubBuildRef = GenericParser.ReadReference(multiBuildNode, "masterSubBuildRef");

                if (masterSubBuildRef == -1)
                    throw new FormatException(string.Format("Invalid multibuild - no master specified"));

                // Deferred because the master sub-build may be registered later in the document;
                // it links both ways, master to multi-build and multi-build to master.
                postLoadActions.Add(() =>
                {
                    var master = loaded.GetSubBuild(masterSubBuildRef);
                    master.MultiBuilds.Add(multiBuild);
                    multiBuild.Master = master;
                });
            }

            return multiBuilds;
        }

        /// <summary>
        /// Registers each SubBuild by refID before reading its contents, so the contents can refer
        /// to it.
        /// </summary>
        private List<SubBuild> ReadSubBuilds(XmlNode parentNode, Step parent)
        {
            if (parentNode == null) return new List<SubBuild>();
            var subBuilds = new List<SubBuild>();
            foreach (XmlNode subBuildNode in parentNode.SelectNodes("SubBuild"))
            {
                var subBuild = loaded.AddSubBuild(GenericParser.ReadReference(subBuildNode, "refID"));
                ReadSubuild(subBuild, subBuildNode, parent);
                subBuilds.Add(subBuild);
            }
            return subBuilds;
        }

        /// <summary>
        /// Fills a sub-build from its node; parent is null for the root sub-build and is the owning
        /// step for nested ones.
        /// </summary>
        private void ReadSubuild(SubBuild target, XmlNode sourceNode, Step parent)
        {
            target.Parent = parent;
            target.Name = GenericParser.ReadString(sourceNode, "name");

            target.ArrowDesign = ReadArrowDesign(sourceNode, "explosionArrowColor", "explosionArrowStyle");
            target.BICamera = ReadBICamera(sourceNode, BICamera.Type.Standard);
            target.VisibleElementsCameraFitting = GenericParser.ReadBox(sourceNode, "visibleFitting");
            target.OrientationReference = ReadBIOrientationReference(sourceNode, false);
            target.Orientation = GenericParser.ReadBIOrientation(sourceNode, false);
            target.Behaviors = ReadBehaviors(sourceNode);
            // Steps must be read before start image views, because ReadStartImageView attaches its
            // view to the sub-build's last step.
            target.Steps = ReadSteps(sourceNode, target);
            target.PersistentId = GenericParser.ReadString(sourceNode, "uuid");

            // Sub-builds without steps get no start image views, because ReadStartImageView
            // returns null for them.
            target.StartImageViews = ReadStartImageViews(sourceNode, target);
        }

        /// <summary>
        /// Reads camera settings from attributes on a sub-build or view node, with the custom
        /// camera looked up by cameraRef.
        /// </summary>
        private BICamera ReadBICamera(XmlNode node, BICamera.Type defaultCameraType)
        {
            BICamera c = new BICamera();
            c.CustomCamera = loaded.GetCamera(GenericParser.ReadReference(node, "cameraRef"));
            // When cameraType is absent, the caller's default is used: Standard for sub-builds and
            // Inherited for views.
            c.CameraType = GenericParser.ReadBICameraType(node, "cameraType") ?? defaultCameraType;
            c.FocusPoint = GenericParser.ReadVector3(node, "cameraFocusPoint");
            c.CameraDistance = GenericParser.ReadFloat(node, "cameraDistance");

            // From 5.13 on the scale factor is a float; in 5.11 and 5.12 it is an integer
            // percentage, and before 5.11 it is not read.
            if (version.Minor >= 13)
            {
                c.ScaleFactor = GenericParser.ReadOptionalFloat(node, "cameraScaleFactor");
            }
            else if (version.Minor >= 11)
            {
                // An integer of 150 becomes 1.5; when the attribute is missing, the nullable
                // division gives null.
                c.ScaleFactor = ((float?)GenericParser.ReadOptionalInt(node, "cameraScaleFactor") ?? null) / 100.0f;
            }

            return c;
        }

        /// <summary>
        /// Resolves the originRef attribute into a bone reference; isStep is passed to the
        /// constructor, which sets the defaults.
        /// </summary>
        private BIOrientationReference ReadBIOrientationReference(XmlNode node, bool isStep)
        {
            BIOrientationReference o = new BIOrientationReference(isStep);
            string originRef = GenericParser.ReadString(node, "originRef");
            // A missing or empty originRef keeps the defaults from the constructor.
            if (String.IsNullOrEmpty(originRef))
            {
                return o;
            }
            // This comparison is case-sensitive, so only "none" clears the bone and turns off
            // inheritance; "None" falls through to Int32.Parse and throws.
            if (String.Compare(originRef, "none", false) == 0)
            {
                o.ReferenceBone = null;
                o.Inherit = false;
                return o;
            }
            // Any other value must be a bone refID; Int32.Parse throws on non-numeric text.
            o.ReferenceBone = loaded.GetBone(Int32.Parse(originRef));
            o.Inherit = false;
            return o;
        }

        /// <summary>
        /// Visibility ranges exist only from 5.13 on; older files and a missing element both give
        /// an empty list.
        /// </summary>
        private List<VisibilityRange> ReadBIVisibilityRanges(XmlNode parentNode)
        {
            List<VisibilityRange> visibilityRanges = new List<VisibilityRange>();

            // The version is checked before parentNode is used.
            if (version.Minor < 13)
                return visibilityRanges;

            var visibilityRangesNode = parentNode.SelectSingleNode("VisibilityRanges");

            if (visibilityRangesNode == null)
                return visibilityRanges;

            foreach (XmlNode visibilityRangeNode in visibilityRangesNode.SelectNodes("VisibilityRange"))
            {
                VisibilityRange visibilityRange = new VisibilityRange();
                visibilityRange.Name = GenericParser.ReadString(visibilityRangeNode, "name");
                // The state text is parsed into the VisibilityState enum.
                visibilityRange.State = GenericParser.ParseEnum<VisibilityRange.VisibilityState>(GenericParser.ReadString(visibilityRangeNode, "visibilityState"));

                // The action keeps the XML node and reads its step and brick references only when
                // the post-load actions run.
                postLoadActions.Add(() =>
                {
                    visibilityRange.StartStep = loaded.GetStep(GenericParser.ReadReference(visibilityRangeNode, "startStepRef"));
                    visibilityRange.EndStep = loaded.GetStep(GenericParser.ReadReference(visibilityRangeNode, "endStepRef"));

                    foreach (int brickRef in GenericParser.ReadIntList(visibilityRangeNode, "brickRefs"))
                    {
                        visibilityRange.Bricks.Add(loaded.GetBrick(brickRef));
                    }
                });

                visibilityRanges.Add(visibilityRange);
            }

            return visibilityRanges;
        }

        /// <summary>
        /// Reads each RealSizeView element of the step into a real-size view that owns its own
        /// View.
        /// </summary>
        private List<RealSizeView> ReadRealSizeViews(XmlNode parentNode, Step parent)
        {
            var realSizeViews = new List<RealSizeView>();

            if (parentNode == null) return realSizeViews;

            foreach (XmlNode realSizeViewNode in parentNode.SelectNodes("RealSizeView"))
            {
                RealSizeView realSizeView = ReadRealSizeView(realSizeViewNode, parent);
                if (realSizeView.Parent == parent)
                    realSizeViews.Add(realSizeView);
            }

            return realSizeViews;
        }

        /// <summary>
        /// Real-size views are always shown as orthographic front views, overriding whatever camera
        /// type was read.
        /// </summary>
        private RealSizeView ReadRealSizeView(XmlNode realSizeViewNode, Step parent)
        {
            var realSizeView = new RealSizeView();
            realSizeView.Parent = parent;
            realSizeView.Name = GenericParser.ReadString(realSizeViewNode, "name");
            realSizeView.Behaviors = ReadBehaviors(realSizeViewNode);
            realSizeView.View = ReadView(realSizeViewNode, parent, realSizeView);
            // Set after ReadView, so this replaces both the cameraType attribute and the Inherited
            // default.
            realSizeView.View.BICamera.CameraType = BICamera.Type.OrthographicFront;
            return realSizeView;
        }

        /// <summary>
        /// Collects the start image views of a sub-build, dropping the null results returned for
        /// sub-builds without steps.
        /// </summary>
        private List<StartImageView> ReadStartImageViews(XmlNode parentNode, SubBuild parent)
        {
            List<StartImageView> imageViews = new List<StartImageView>();

            if (parentNode == null) return imageViews;

            foreach (XmlNode imageViewNode in parentNode.SelectNodes("StartImageView"))
            {
                StartImageView imageView = ReadStartImageView(imageViewNode, parent);
                if (imageView != null && imageView.Parent == parent)
                    imageViews.Add(imageView);
            }

            return imageViews;
        }

        /// <summary>
        /// Start image views attach to the last step of the sub-build, so Steps must already be
        /// filled.
        /// </summary>
        private StartImageView ReadStartImageView(XmlNode realSizeViewNode, SubBuild parent)
        {
            // An empty Steps list gives null, and the caller then skips the view.
            Step lastStep = parent.Steps.LastOrDefault();
            if (lastStep == null)
                return null;

            StartImageView imageView = new StartImageView();
            imageView.Parent = parent;
            imageView.Name = GenericParser.ReadString(realSizeViewNode, "name");
            imageView.Behaviors = ReadBehaviors(realSizeViewNode);
            // The view's step is the last step, while the start image view itself is the owner.
            imageView.View = ReadView(realSizeViewNode, lastStep, imageView);
            return imageView;
        }

        /// <summary>
        /// Reads each EndOnHighView element the same way as real-size views, but leaves the camera
        /// type as read.
        /// </summary>
        private List<EndOnHighView> ReadEndOnHighViews(XmlNode parentNode, Step parent)
        {
            if (parentNode == null) return new List<EndOnHighView>();
            var realSizeViews = new List<EndOnHighView>();

            foreach (XmlNode endOnHighViewNode in parentNode.SelectNodes("EndOnHighView"))
            {
                EndOnHighView realSizeView = ReadEndOnHighView(endOnHighViewNode, parent);
                if (realSizeView.Parent == parent)
                    realSizeViews.Add(realSizeView);
            }

            return realSizeViews;
        }

        /// <summary>
        /// The View keeps the camera settings read from the node, with no forced camera type.
        /// </summary>
        private EndOnHighView ReadEndOnHighView(XmlNode endOnHighViewNode, Step parent)
        {
            var realSizeView = new EndOnHighView();
            realSizeView.Parent = parent;
            realSizeView.Name = GenericParser.ReadString(endOnHighViewNode, "name");
            realSizeView.Behaviors = ReadBehaviors(endOnHighViewNode);
            realSizeView.View = ReadView(endOnHighViewNode, parent, realSizeView);
            return realSizeView;
        }

        /// <summary>
        /// One AddedViewBrick per brick ref across all Added elements of the view.
        /// </summary>
        private List<AddedViewBrick> ReadAddedViewBricks(XmlNode parentNode)
        {
            return ReadViewBricks(parentNode, "Added", (XmlNode node, Brick brick)=>
            {
                var addedViewBrick = new AddedViewBrick();
                addedViewBrick.Brick = brick;
                return addedViewBrick;
            });
        }

        private List<RemovedViewBrick> ReadRemovedViewBricks(XmlNode parentNode)
        {
            return ReadViewBricks(parentNode, "Removed", (XmlNode node, Brick brick) =>
            {
                var removedViewBrick = new RemovedViewBrick();
                removedViewBrick.Brick = brick;
                return removedViewBrick;
            });
        }

        private List<GhostedViewBrick> ReadGhostedViewBricks(XmlNode parentNode)
        {
            return ReadViewBricks(parentNode, "Ghosted", (XmlNode node, Brick brick) =>
            {
                var ghostedViewBrick = new GhostedViewBrick();
                ghostedViewBrick.Brick = brick;
                ghostedViewBrick.Opacity = GenericParser.ReadFloat(node, "opacity");
                return ghostedViewBrick;
            });
        }

        /// <summary>
        /// Creates one item per brick ref for every element with the given name, passing the
        /// element so the factory can read extra attributes such as opacity.
        /// </summary>
        private List<T> ReadViewBricks<T>(XmlNode parentNode, string nodeName, Func<XmlNode, Brick, T> readFunc)
        {
            List<T> viewBricks = new List<T>();

            if (parentNode == null) return viewBricks;

            foreach (XmlNode viewBrickNode in parentNode.SelectNodes(nodeName))
            {
                // An element listing two refs yields two items built from the same element, so a
                // Ghosted element's opacity applies to each of its bricks.
                foreach (int brickRef in GenericParser.ReadIntList(viewBrickNode, "brickRefs"))
                {
                    var viewBrick = readFunc(viewBrickNode, loaded.GetBrick(brickRef));

                    viewBricks.Add(viewBrick);
                }
            }

            return viewBricks;
        }
    }
}
