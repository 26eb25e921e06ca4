/*
 * Shows a hyperlane in the planet closeup. On mount it hands itself to its model, prepares the
 * gate ray and hides it, turns the ray about its own axis toward the camera, and lays the lane
 * mesh along the ray's direction.
 */
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.Rendering.Meshes;
using UnityEngine;


namespace Slipways.Closeups.Scenes.PlanetCloseup.Models
{
    public class VCloseupHyperlane
        : View<CloseupHyperlane>
    {
        public DVGateRay ray;
        public Transform laneTransform;
        public MeshFilter laneMeshFilter;

        protected override void OnMount()
        {
            Target.SetupView(this);
            ray.Setup();
            ray.gameObject.SetActive(false);
            Realign();
            SetupLaneGraphics();
        }

        private void Realign()
        {
            Camera c = Services.Get<CameraService>().Camera;
            Vector3 lane = ray.transform.forward;
            Vector3 viewDir = -c.transform.forward;
            // Keeps the ray's forward along the lane while pointing its up toward the camera.
            ray.transform.rotation = Quaternions.SafeLook(lane, viewDir);
        }

        private void SetupLaneGraphics()
        {
            laneMeshFilter.sharedMesh = World.Only<CommonMeshes>().CloseupLane;

            Vector3 laneDirection = ray.transform.forward;
            Vector3 upDirection = Vector3.back;

            laneTransform.rotation = Quaternions.SafeLook(laneDirection, upDirection);

            // The lane is stretched to 5 along its length and widened to 1.2, then lifted 0.1
            // along the parent's up.
            laneTransform.localScale = new Vector3(1.2f, 1f, 5f);
            laneTransform.localPosition += Vector3.up * 0.1f;
        }

        private void Update()
        {
            Debug.DrawLine(transform.position, transform.position + transform.up, Color.yellow);
        }
    }
}
