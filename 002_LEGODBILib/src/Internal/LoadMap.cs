/*
 * Keeps a lookup from integer reference ids to the objects built while loading, with one table per
 * kind of object. An Add method creates a new empty object, stores it under its id and hands it
 * back to the caller to fill in. The matching Get method resolves a reference to that object
 * later. An id of -1 stands for "no reference". The Add methods reject it, and the Get methods
 * turn it into null. An id must be added before it is looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LEGO.DBILib.Internal
{
internal class LoadMap
{
    /// <summary>
    /// Each kind has its own dictionary, so id 3 can name both a camera and a brick without
    /// clashing.
    /// </summary>
    private Dictionary<int, CameraInfo> cameras { get; } = new Dictionary<int, CameraInfo>();
    private Dictionary<int, Brick> bricks { get; } = new Dictionary<int, Brick>();
    private Dictionary<int, Part> parts { get; } = new Dictionary<int, Part>();
    private Dictionary<int, Bone> bones { get; } = new Dictionary<int, Bone>();
    private Dictionary<int, SubBuild> subBuilds { get; } = new Dictionary<int, SubBuild>();
    private Dictionary<int, Explode> explodes { get; } = new Dictionary<int, Explode>();
    private Dictionary<int, Step> steps { get; } = new Dictionary<int, Step>();

    /// <summary>
    /// Unlike the tables above, this list is public, is not keyed by id, and is filled by callers
    /// directly.
    /// </summary>
    public List<BrickGroupSystem> brickGroupSystems { get; } = new List<BrickGroupSystem>();

    public CameraInfo AddCamera(int refId)
    {
        // -1 is rejected because the Get methods map it to null, so an object stored under it
        // could never be retrieved.
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new CameraInfo();
        // Dictionary.Add throws ArgumentException on a duplicate id, so each id can be registered
        // only once per kind.
        cameras.Add(refId, rc);
        return rc;
    }

    public Brick AddBrick(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new Brick();
        bricks.Add(refId, rc);
        return rc;
    }

    public Part AddPart(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new Part();
        parts.Add(refId, rc);
        return rc;
    }

    public Bone AddBone(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new Bone();
        bones.Add(refId, rc);
        return rc;
    }

    public SubBuild AddSubBuild(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new SubBuild();
        subBuilds.Add(refId, rc);
        return rc;
    }

    public Step AddStep(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new Step();
        steps.Add(refId, rc);
        return rc;
    }

    public Explode AddExplode(int refId)
    {
        if (refId == -1)
        {
            throw new FormatException("Invalid refId: " + refId);
        }

        var rc = new Explode();
        explodes.Add(refId, rc);
        return rc;
    }

    public CameraInfo GetCamera(int refId)
    {
        // A -1 reference resolves to null, so callers can pass through absent references without a
        // special case.
        if (refId == -1)
        {
            return null;
        }

        // The indexer throws KeyNotFoundException for an id that was never added, so a reference
        // resolved before its target is registered fails here.
        return cameras[refId];
    }

    public Brick GetBrick(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return bricks[refId];
    }

    public Part GetPart(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return parts[refId];
    }

    public Bone GetBone(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return bones[refId];
    }

    public SubBuild GetSubBuild(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return subBuilds[refId];
    }

    public Explode GetExplode(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return explodes[refId];
    }

    public Step GetStep(int refId)
    {
        if (refId == -1)
        {
            return null;
        }

        return steps[refId];
    }


    public List<Brick> GetBricks()
    {
        // Returns a copy of the current values, so bricks added later do not appear in it.
        // Dictionary does not promise that the order matches the order of the AddBrick calls.
        return bricks.Values.ToList();
    }
}
}
