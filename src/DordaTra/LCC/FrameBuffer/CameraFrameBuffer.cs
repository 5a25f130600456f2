/*
 * Manages a temporary render texture that mirrors the camera output. The frameBufferable setter
 * allocates or releases it, OnRenderImage fills it each frame, and OnDestroy returns it to Unity's
 * temporary pool.
 */
using UnityEngine;

namespace DordaTra.LCC.FrameBuffer
{
    /// <summary>
    /// Copies each rendered frame into cameraTexture while frameBufferable is true; OnRenderImage
    /// needs it on the same GameObject as a Camera.
    /// </summary>
    public class CameraFrameBuffer : MonoBehaviour
    {
        private bool _frameBufferable;

        public bool frameBufferable
        {
            get => _frameBufferable;
            set
            {
                // Setting the current value again returns early, so the texture is not reallocated
                // or released.
                if (_frameBufferable == value)
                    return;
                _frameBufferable = value;

                if (_frameBufferable && cameraTexture == null)
                {
                    // The size comes from Screen at the moment of enabling, and no depth buffer is
                    // requested because only colour is copied.
                    cameraTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0,
                        RenderTextureFormat.Default
                    );
                }
                else
                {
                    if (cameraTexture)
                        RenderTexture.ReleaseTemporary(cameraTexture);
                    cameraTexture = null;
                }
            }
        }

        public RenderTexture cameraTexture { get; private set; }

        private void OnDestroy()
        {
            if (cameraTexture)
                RenderTexture.ReleaseTemporary(cameraTexture);
        }


        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (frameBufferable)
                Graphics.Blit(src, cameraTexture);

            // This blit passes the image on unchanged; without it the camera's output would not
            // reach the screen.
            Graphics.Blit(src, dest);
        }
    }
}
