using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace LEGO.DBILib.Internal
{
/// <summary>
/// Fills the values that follow from the loaded file: the chronological step order, each view's
/// camera and orientation, and the bags.
/// </summary>
internal static class DerivedDataGenerator
{
    /// <summary>
    /// The brick group system whose groups are the bags. Each group name is its bag number.
    /// </summary>
    private const string BagsGroupSystemName = "Bags";

    public static void Finish(BuildingInstruction buildingInstruction, LxfmlVersion version, BuildingInstructionFactory.Options options)
    {
        buildingInstruction.ChronologicalSteps.AddRange(FinishSubBuild(buildingInstruction.RootSubBuild));

        for (int i = 0; i < buildingInstruction.ChronologicalSteps.Count; i++)
            buildingInstruction.ChronologicalSteps[i].ChronologicalIndex = i;

        FillBags(buildingInstruction);
    }

    /// <summary>
    /// A sub-build is built before the step that holds it, so its steps come before that step:
    /// for each step, the steps of its sub-builds (nested the same way), then the step itself.
    /// </summary>
    private static List<Step> FinishSubBuild(SubBuild subBuild)
    {
        subBuild.ChronologicalSteps = new List<Step>();

        foreach (var step in subBuild.Steps)
        {
            foreach (var child in step.SubBuilds)
                subBuild.ChronologicalSteps.AddRange(FinishSubBuild(child));

            subBuild.ChronologicalSteps.Add(step);

            FinishView(step.View);
            step.ExtraViews.ForEach(v => FinishView(v.View));
            step.RealSizeViews.ForEach(v => FinishView(v.View));
            step.EndOnHighViews.ForEach(v => FinishView(v.View));
        }

        subBuild.StartImageViews.ForEach(v => FinishView(v.View));

        return subBuild.ChronologicalSteps;
    }

    /// <summary>
    /// A view whose orientation reference inherits takes its sub-build's reference, and a view
    /// without an orientation of its own takes its sub-build's orientation.
    /// </summary>
    private static void FinishView(View view)
    {
        SubBuild subBuild = view.Step.Parent;

        view.OrientationReference = view.LocalOrientationReference.Inherit ? subBuild.OrientationReference : view.LocalOrientationReference;
        view.Orientation = view.LocalOrientation ?? subBuild.Orientation;
        view.ModelTransformation = new Transformation(GetModelMatrix(view.Orientation, view.OrientationReference.ReferenceBone));
        view.Camera = CreateCamera(view);
    }

    /// <summary>
    /// The model is turned by the orientation's Euler angles (degrees, applied Z, X, then Y) about
    /// its pivot and then moved by its translation. With a reference bone the model is first
    /// taken into that bone's frame, so the bone is the origin of the view.
    /// </summary>
    private static Matrix4x4 GetModelMatrix(BIOrientation orientation, Bone referenceBone)
    {
        Vector3 radians = orientation.Rotation * (float)(Math.PI / 180);
        Matrix4x4 matrix = Matrix4x4.CreateTranslation(-orientation.Pivot)
            * Matrix4x4.CreateFromYawPitchRoll(radians.Y, radians.X, radians.Z)
            * Matrix4x4.CreateTranslation(orientation.Pivot + orientation.Translation);

        if (referenceBone != null)
        {
            var bone = referenceBone.Transformation;
            Matrix4x4.Invert(Matrix4x4.CreateFromQuaternion(bone.Rotation.Value) * Matrix4x4.CreateTranslation(bone.Position.Value), out var toBone);
            matrix = toBone * matrix;
        }

        return matrix;
    }

    /// <summary>
    /// An inherited camera is looked up in the enclosing sub-builds, outwards; at the root it counts
    /// as Standard. The camera copies the custom camera (none gives an identity one); the view's
    /// scale factor wins over the camera's. A camera distance above 0 places the camera that far
    /// from the focus point along its view direction (-Z). OrthographicFront makes it orthographic
    /// and turns it to face the model's front.
    /// </summary>
    private static CameraInfo CreateCamera(View view)
    {
        BICamera biCamera = view.BICamera;
        SubBuild subBuild = view.Step.Parent;
        while (biCamera.CameraType == BICamera.Type.Inherited && subBuild != null)
        {
            biCamera = subBuild.BICamera;
            subBuild = subBuild.Parent?.Parent;
        }

        CameraInfo custom = biCamera.CustomCamera ?? new CameraInfo { Transformation = new Transformation(Vector3.Zero, Quaternion.Identity) };
        bool front = biCamera.CameraType == BICamera.Type.OrthographicFront;
        var camera = new CameraInfo
        {
            Name = custom.Name,
            HorizontalFieldOfView = custom.HorizontalFieldOfView,
            Distance = biCamera.CameraDistance > 0 ? biCamera.CameraDistance : custom.Distance,
            Transformation = custom.Transformation,
            Orthographic = custom.Orthographic || front,
            OrthographicSize = custom.OrthographicSize,
            ScaleFactor = biCamera.ScaleFactor ?? custom.ScaleFactor
        };

        if (biCamera.CameraDistance > 0 || front)
        {
            Quaternion rotation = front ? Quaternion.Identity : custom.Transformation.Rotation.Value;
            camera.Transformation = new Transformation(biCamera.FocusPoint + Vector3.Transform(Vector3.UnitZ, rotation) * camera.Distance, rotation);
        }

        return camera;
    }

    /// <summary>
    /// Each group of the "Bags" brick group system is a bag, numbered by its name. The bricks
    /// the steps bring in (In bricks and multi-build bricks, in chronological order) that no bag
    /// holds are the loose elements.
    /// </summary>
    private static void FillBags(BuildingInstruction buildingInstruction)
    {
        foreach (var group in buildingInstruction.BrickGroupsSystems.Where(s => s.Name == BagsGroupSystemName).SelectMany(s => s.Groups))
        {
            uint number = uint.Parse(group.Name);
            if (!buildingInstruction.Bags.TryGetValue(number, out var bag))
            {
                bag = new Bag { Number = number };
                buildingInstruction.Bags.Add(number, bag);
            }
            bag.Elements.Bricks.AddRange(group.Bricks);
        }

        var placed = new HashSet<Brick>(buildingInstruction.Bags.Values.SelectMany(b => b.Elements.Bricks));
        foreach (var step in buildingInstruction.ChronologicalSteps)
        {
            var bricks = step.InBricks.Select(b => b.Brick).Concat(step.MultiBuilds.SelectMany(m => m.Bricks));
            buildingInstruction.LooseElements.Bricks.AddRange(bricks.Where(placed.Add));
        }
    }
}
}
