using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class RendererExtensions
    {
        /// <summary>
        /// Stores in the second UV channel (x) how sharply the surface bends at each vertex: the
        /// radius of the circle through two neighbouring vertices whose normals differ, smallest
        /// over the vertex's edges and at most maxRadius, so flat areas get maxRadius. The shared
        /// mesh is changed once; a mesh that already has a second UV channel is left as it is.
        /// </summary>
        public static void ProcessMesh(this Renderer renderer, float maxRadius)
        {
            var meshFilter = renderer.GetComponent<MeshFilter>();
            var mesh = meshFilter != null ? meshFilter.sharedMesh : null;
            if (mesh == null || (mesh.uv2 != null && mesh.uv2.Length == mesh.vertexCount))
            {
                return;
            }

            var vertices = mesh.vertices;
            var normals = mesh.normals;
            var triangles = mesh.triangles;
            var radii = new Vector2[vertices.Length];
            for (var i = 0; i < radii.Length; i++)
            {
                radii[i] = new Vector2(maxRadius, 0f);
            }

            if (normals != null && normals.Length == vertices.Length)
            {
                for (var t = 0; t + 2 < triangles.Length; t += 3)
                {
                    for (var e = 0; e < 3; e++)
                    {
                        var a = triangles[t + e];
                        var b = triangles[t + (e + 1) % 3];
                        var angle = Vector3.Angle(normals[a], normals[b]) * Mathf.Deg2Rad;
                        if (angle <= 0f)
                        {
                            continue;
                        }
                        var radius = Vector3.Distance(vertices[a], vertices[b]) / (2f * Mathf.Sin(angle * 0.5f));
                        radii[a].x = Mathf.Min(radii[a].x, radius);
                        radii[b].x = Mathf.Min(radii[b].x, radius);
                    }
                }
            }

            mesh.uv2 = radii;
        }
    }
}
