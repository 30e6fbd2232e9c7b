/*
 * Tracks the combined world-space bounds of a path's scene bricks and derives measurements from
 * them. The constructor takes the brick list from the PathInfo and caches one axis-aligned box
 * that encloses every brick, hidden or not. GetBounds returns a padded copy of that cached box and
 * can rebuild it first. The other methods walk the same list but skip hidden bricks, recalculating
 * each brick's bounds before reading them. From those they find the visible box, a volume-weighted
 * or plain mean center, and the lowest mesh vertex below a given height.
 */
using System.Collections.Generic;
using LEGO.ModelSDK.Model;
using UnityEngine;
using System.Linq;

namespace LEGO.DBIX
{
  public class BoundsTracker
  {
    private Bounds _bounds;
    private List<SceneBrick> _allBricks;

    public BoundsTracker(PathInfo pathInfo)
    {
      // Holds the same list instance as PathInfo, so changes made to that list are seen when
      // bounds are recalculated.
      _allBricks = pathInfo.SceneBricksList;
      ProcessBounds();
    }

    private void ProcessBounds()
    {
      // Seeding from the first brick keeps the origin out of the box; an empty list leaves a
      // zero-size box at the origin.
      if (_allBricks.Count > 0)
        _bounds = _allBricks[0].GetBrickBounds();
      else
        _bounds = new Bounds();

      for (int i = 1; i < _allBricks.Count; i++)
        _bounds.Encapsulate(_allBricks[i].GetBrickBounds());
    }
        
    public Bounds GetBounds(float boundsOverExtent = 0, bool recalculate = false)
    {
      if (recalculate)
        ProcessBounds();
      Bounds bounds = _bounds;
      // Bounds is a struct, so the cached box is untouched; Expand grows the size by the amount,
      // e.g. 2 moves each face out by 1.
      bounds.Expand(boundsOverExtent);
      return bounds;
    }

    public Bounds ComputeVisibleBricksBounds()
    {
      Bounds bounds = new Bounds();
      // The first visible brick seeds the box so the origin is not included; with no visible
      // bricks the result is a zero-size box at the origin.
      bool isFirst = true;
      if (_allBricks.Count > 0)
      {
        for (int i = 0; i < _allBricks.Count; i++)
        {
          if (!_allBricks[i].IsHidden)
          {
            _allBricks[i].CalculateBounds();
            if (isFirst)
            {
              bounds = _allBricks[i].GetBrickBounds();
              isFirst = false;
            }
            else
              bounds.Encapsulate(_allBricks[i].GetBrickBounds());
          }
        }
      }
      return bounds;
    }

    public float RefineShadowPlaneHeight(float height)
    {
      // Only visible bricks whose bounds dip below the height can lower it; height is updated
      // inside the loop, so later checks compare against the lowered value.
      List<SceneBrick> visibleBricks = _allBricks.Where(x => x.IsHidden == false && x.GetBrickBounds().min.y < height)
        .ToList();
      
      foreach (SceneBrick brick in visibleBricks)
      {
        foreach (Renderer r in brick.Renderers)
        {
          if (r.bounds.min.y < height)
          {
            MeshFilter meshFilter = r.GetComponent<MeshFilter>();
            Transform renderTransform = r.transform;
            Vector3[] vertices = meshFilter.sharedMesh.vertices;
            for (int j = 0; j < vertices.Length; j++)
            { 
              Vector3 vertexGlobalPosition = renderTransform.TransformPoint(vertices[j]);
              height = Mathf.Min(vertexGlobalPosition.y, height);
            }
          }
        }
      }
      return height;
    }

    public Vector3 ComputeCenterOfMass()
    {
      Vector3 centerOfMass = Vector3.zero;
      float totalVolume = 0f;
      if (_allBricks.Count > 0)
      {
        for (int i = 0; i < _allBricks.Count; i++)
        {
          if (!_allBricks[i].IsHidden)
          {
            _allBricks[i].CalculateBounds();
            Bounds bounds = _allBricks[i].GetBrickBounds();
            // Box volume is the weight, e.g. a 2x1x1 box centered at x=0 and a 1x1x1 box at x=3
            // give x = (0*2 + 3*1) / 3 = 1.
            float volume = bounds.size.x * bounds.size.y * bounds.size.z;
            centerOfMass += bounds.center * volume;
            totalVolume += volume;
          }
        }
      }
      return centerOfMass / totalVolume;
    }
    /// <summary>
    /// The plain mean of the visible bricks' bounds centers. With no visible bricks it divides by
    /// zero.
    /// </summary>
    public Vector3 ComputeAverageCenter()
    {
      Vector3 average = Vector3.zero;
      int nbrSpheres = 0;
      if (_allBricks.Count > 0)
      {
        for (int i = 0; i < _allBricks.Count; i++)
        {
          if (!_allBricks[i].IsHidden)
          {
            _allBricks[i].CalculateBounds();
            Bounds bounds = _allBricks[i].GetBrickBounds();
            average += bounds.center;
            nbrSpheres++;
          }
        }
      }
      return average / nbrSpheres;
    }

    /// <summary>
    /// The caller's bounds are a copy, so only the returned value includes the point and padding.
    /// </summary>
    public Bounds GetExtendedBoundsWithPoint(Bounds bounds, Vector3 point, float boundsOverExtent = 0)
    {
      bounds.Encapsulate(point);
      bounds.Expand(boundsOverExtent);
      return bounds;
    }
  }
}
