/*
 * Loads small.lxfml with BuildingInstructionFactory and checks the data it derives: step order
 * with sub-builds, chronological indices, brick attributes, bags and loose bricks, and view
 * cameras that are either inherited or computed. A second test checks that a newer file version
 * throws VersionException. A third reads the same file with ModelFactory, which gives only the
 * plain model.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using LEGO.DBILib;
using Xunit;

public class DBILibTests
{
    /// <summary>
    /// Paths resolve from the assembly's base directory, not the working directory, so the test
    /// runner's folder does not matter.
    /// </summary>
    private static Stream Open(string name) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "lxfml", name));

    /// <summary>
    /// Positions come out of matrix arithmetic, so they are compared within 1e-4; the message shows
    /// both vectors.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{expected} != {actual}");

    [Fact]
    public void LoadsBuildingInstructionWithDerivedData()
    {
        BuildingInstruction bi;
        using (var stream = Open("small.lxfml"))
            bi = BuildingInstructionFactory.Create(stream, out var version);

        // Sub-build steps come before the step that holds them.
        Assert.Equal(new[] { "1", "2.1", "2", "3" }, bi.ChronologicalSteps.Select(s => s.Name));
        // ChronologicalIndex is each step's position in that list, 0 to 3.
        Assert.Equal(Enumerable.Range(0, 4), bi.ChronologicalSteps.Select(s => s.ChronologicalIndex));
        var step1 = bi.ChronologicalSteps[0];
        // Root step "2" (index 1) holds exactly one sub-build, and that sub-build's own
        // chronological list is just "2.1".
        var sub = bi.RootSubBuild.Steps[1].SubBuilds.Single();
        Assert.Equal(new[] { "2.1" }, sub.ChronologicalSteps.Select(s => s.Name));

        // Bricks, parts and bones with the attribute formats.
        var brick1 = bi.Bags[1].Elements.Bricks[1];
        Assert.Equal(3003, brick1.Design.Id);
        Assert.Equal("2", brick1.Design.Revision);
        // Surface 1 of the brick's first part is matte plastic in colour 26.
        Assert.Equal(SurfaceDescription.Shader.MattePlastic, brick1.Parts[0].Surfaces[1].ShaderId);
        Assert.Equal(26, brick1.Parts[0].Surfaces[1].ColorId);
        Assert.Equal("Front", brick1.Parts[0].Decorations.Single().SurfaceName);
        // The first bone sits 0.96 above the origin on Y.
        Near(new Vector3(0, 0.96f, 0), brick1.Parts[0].Bones[0].Transformation.Position.Value);

        // Bags from the "Bags" group system; step bricks in no bag are loose.
        Assert.Equal(new uint[] { 1, 2 }, bi.Bags.Keys.OrderBy(k => k));
        Assert.Equal("b3", bi.Bags[2].Elements.Bricks.Single().PersistentId);
        // b2 belongs to a step but to no bag, so it is loose; b3 is the only brick in bag 2.
        Assert.Equal("b2", bi.LooseElements.Bricks.Single().PersistentId);

        // Views inherit the sub-build camera and orientation.
        Assert.Equal(80, step1.View.Camera.HorizontalFieldOfView);
        Near(new Vector3(0, 0, 100), step1.View.Camera.Transformation.Position.Value);
        // The model rotation turns the X axis onto -Z, a quarter turn about Y.
        Near(new Vector3(0, 0, -1), Vector3.Transform(Vector3.UnitX, step1.View.ModelTransformation.Rotation.Value));

        var subStep = sub.Steps.Single();
        Assert.True(subStep.View.Camera.Orthographic);
        Assert.Equal(1.5f, subStep.View.Camera.ScaleFactor);
        // The origin bone is the view's origin.
        Assert.Same(bi.Bags[2].Elements.Bricks[0].Parts[0].Bones[0], subStep.View.OrientationReference.ReferenceBone);
        Near(new Vector3(-2, 0, 0), subStep.View.ModelTransformation.Position.Value);

        // The view's own focus point, distance and scale factor place the custom camera.
        var step3 = bi.ChronologicalSteps[3].View.Camera;
        Assert.Equal(40, step3.Distance);
        Assert.Equal(2f, step3.ScaleFactor);
        Near(new Vector3(1, 2, 43), step3.Transformation.Position.Value);

        // Chronological step 2 is step "2", which has one real-size view with an orthographic
        // camera at z 30.
        var realSize = bi.ChronologicalSteps[2].RealSizeViews.Single().View.Camera;
        Assert.True(realSize.Orthographic);
        Near(new Vector3(0, 0, 30), realSize.Transformation.Position.Value);

        var arrow = step1.View.Explosions.Single().ExplodedParts.Single().Arrows.Single();
        Assert.Equal(Arrow.TipStyle.Pointed, arrow.Head.Tip);
        Assert.Equal(Arrow.TipStyle.Flat, arrow.Tail.Tip);
        Assert.Equal(3, arrow.ColorId);
    }

    [Fact]
    public void RefusesUnsupportedVersion()
    {
        // newer.lxfml carries a version that the factory refuses, so Create throws and returns
        // nothing.
        using (var stream = Open("newer.lxfml"))
            Assert.Throws<VersionException>(() => BuildingInstructionFactory.Create(stream, out var version));
    }

    [Fact]
    public void LoadsModel()
    {
        Model model;
        using (var stream = Open("small.lxfml"))
            model = ModelFactory.Create(stream);

        // ModelFactory reads the same file without deriving steps: a name, one meta, four bricks
        // and one group system.
        Assert.Equal("Small", model.Name);
        Assert.Equal("Application", model.Metas.Single().Name);
        Assert.Equal(4, model.Bricks.Count);
        Assert.Equal("Bags", model.BrickGroupsSystems.Single().Name);
    }
}
