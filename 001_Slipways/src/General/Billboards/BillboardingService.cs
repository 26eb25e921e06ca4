/*
 * Turns every registered transform to match the camera's rotation each frame. Transforms are
 * grouped by owning view so they are all dropped together when that view is discarded.
 */
using Meve.Collections;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.General.Billboards
{
    public class BillboardingService : MonoBehaviourService
    {
        public Camera camera;

        MultiMap<View, Transform> _billboards = new MultiMap<View, Transform>();

        // Has to be in LateUpdate in order to match the Camera final location.
        public void LateUpdate()
        {
            UpdateBillboards();
        }
        
        public void Register(Transform transform, View owner)
        {
            var newOwner = !_billboards.ContainsKey(owner);
            _billboards.Add(owner, transform);
            // The discard listener is attached only with the owner's first transform, so an owner
            // with many billboards gets a single subscription.
            if (newOwner)
            {
                owner.ListenTo(View.Events.AfterViewDiscarded, RemoveAllForOwner, this);
            }
        }

        public void RemoveAllForOwner(View owner)
        {
            _billboards.RemoveAll(owner);
        }
        
        public void UpdateBillboards()
        {
            var rotation = camera.transform.rotation;
            foreach (var billboard in _billboards.InnerValues)
            {
                // Copying the camera rotation exactly keeps each billboard parallel to the view
                // plane instead of pointing it at the camera position.
                billboard.rotation = rotation;
            }
        }
    }
}
