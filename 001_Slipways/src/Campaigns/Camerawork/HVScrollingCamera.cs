/*
 * Each frame, copies the parent camera's world-space right, up and forward directions into the
 * current skybox material as _CamRight, _CamUp and _CamFwd. Setup must run before the first
 * Update, since Update reads the camera transform that Setup stores.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Campaigns.Camerawork
{
    [UsesPrefab("Campaign/HVScrollingCamera")]
    public class HVScrollingCamera: HeadlessView
    {
        Transform _cameraT;
        
        public void Setup(Camera camera)
        {
            transform.SetParent(camera.transform, false);
            _cameraT = camera.transform;
        }

        void Update()
        {
            var skybox = RenderSettings.skybox;
            skybox.SetVector("_CamRight", _cameraT.TransformDirection(Vector3.right));
            skybox.SetVector("_CamUp", _cameraT.TransformDirection(Vector3.up));
            skybox.SetVector("_CamFwd", _cameraT.TransformDirection(Vector3.forward));
        }
    }
}
