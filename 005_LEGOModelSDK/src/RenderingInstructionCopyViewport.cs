/*
 * Copies an image to the destination with a copy-rect material, reading either a texture set
 * explicitly or, by default, the Output of a depth-peeling set or the Temp of a simple set.
 * UpdateCopyRect rewrites a four-vertex quad mesh to span the full -1..1 range, maps its UVs to a
 * clamped, optionally vertically flipped rect, and gives it bounds in front of a reference camera.
 * The mesh must be supplied through SetCopyMesh before that method runs.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{

    public class RenderingInstructionCopyViewport : RenderingInstructionDepthPeeling, IRenderingInstructionCopyViewport {
        private Shader _copyRectShader;
        private Material _copyRectMaterial;
        
        private bool _mustFlipImage;

        private Mesh _mesh;

        private RenderTexture _sourceTexture;
        
        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);
            
            var src = _sourceTexture;
            
            if (src == null)
            {
                // Any set that is not depth peeling is treated as a simple set; another type would
                // make the cast null.
                if (renderTextureSet is RenderTextureSetDepthPeeling)
                {
                    src = src == null ? (renderTextureSet as RenderTextureSetDepthPeeling).Output : src;
                }
                else
                {
                    src = src == null ? (renderTextureSet as RenderTextureSetSimple).Temp : src;
                }
            }
            

            Shader.SetGlobalTexture(Constants.SHADER_MAIN_TEX, src);
            
            Graphics.Blit(src, destination, _copyRectMaterial, 0);
            
        }

        private void UpdateCopyRect(Rect rect, Camera referenceCamera, bool flip)
        {
            
            
            var minX = Mathf.Clamp01(rect.xMin);
            var maxX = Mathf.Clamp01(rect.xMax);

            // Flipping swaps the vertical UV ends: rect y 0.5..1 with flip gives minY 1 and maxY
            // 0.5.
            var minY = Mathf.Clamp01(flip ? rect.yMax : rect.yMin );
            var maxY = Mathf.Clamp01(flip ? rect.yMin : rect.yMax );

            
            var meshTopY = -1f;
            var meshBottomY = 1f;
            
            var meshLeftX = -1f;
            var meshRightX = 1f;
            
            var triangles = _mesh.triangles;
            // The index buffer is taken off while vertices and UVs are rewritten, then put back
            // unchanged at the end.
            _mesh.triangles = null;

            var vertices = _mesh.vertices;
            
            // The quad spans -1..1 on both axes; only the UVs depend on the rect.
            vertices[0].Set(meshLeftX, meshTopY, 0);
            vertices[1].Set(meshRightX, meshTopY, 0);
            vertices[2].Set(meshRightX, meshBottomY, 0);
            vertices[3].Set(meshLeftX, meshBottomY, 0);
            _mesh.vertices = vertices;
            
            var uvs = _mesh.uv;
            
            // Corners in order: min/min, max/min, max/max, min/max, matching vertices 0 to 3.
            uvs[0].Set(minX, minY);
            uvs[1].Set(maxX, minY);
            uvs[2].Set(maxX, maxY);
            uvs[3].Set(minX, maxY);
            
            _mesh.uv = uvs;

            _mesh.triangles = triangles;

            var t = referenceCamera.transform;
            var origin = t.position; 
            
            
            
            // Two points 10 units ahead along opposite view diagonals of the reference camera, in
            // world space.
            var c = t.TransformPoint((Vector3.forward - Vector3.right - Vector3.up) * 10f);
            var g = t.TransformPoint((Vector3.forward + Vector3.right + Vector3.up) * 10f);

            // The bounds start at the camera with size 1 and grow to enclose both points, so they
            // cover a region in front of the camera wherever it looks.
            var newBounds = new Bounds(origin, Vector3.one) { };
            
            newBounds.Encapsulate( c );
            newBounds.Encapsulate( g );

            _mesh.bounds = newBounds;
        }


        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            _copyRectShader = RenderingManager.AssetCache.GetShader(Constants.SN_COPY_RECT);
            // A fresh material is created on each Initialize call and is owned by this
            // instruction.
            _copyRectMaterial = new Material(_copyRectShader);
        }

        public void SetFlipImage(bool on)
        {
            _mustFlipImage = on;
        }
        
        public void SetCopyMesh(Mesh mesh)
        {
            _mesh = mesh;
        }

        public void SetSourceTexture(RenderTexture texture)
        {
            _sourceTexture = texture;
        }
    }
}
