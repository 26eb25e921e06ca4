/*
 * Replaces views placed in the scene with world models that remember where those views stood.
 * SpawnFrom finds each active TView, has the caller's spawner build a model, copies the view's
 * position and rotation into that model's initial pose, destroys the placed object and adds the
 * model to the world. SetupView later writes the stored pose onto whatever view gets attached.
 */
using System;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.General.Models {
    [Transient]
    public class ViewBackingModel : Model {
        public Vector3 InitialPosition { get; protected set; }

        public Quaternion InitialRotation { get; protected set; }

        public Transform Transform => MainView?.transform;
        /// <summary>
        /// With no main view attached, Position reads as the origin and Rotation as identity rather
        /// than throwing.
        /// </summary>
        public Vector3 Position => Transform?.position ?? Vector3.zero;
        public Quaternion Rotation => Transform?.rotation ?? Quaternion.identity;

        protected ViewBackingModel(Vector3? position = null, Quaternion? rotation = null) {
            InitialPosition = position ?? Vector3.zero;
            InitialRotation = rotation ?? Quaternion.identity;
        }

        public virtual void SetupView(View view) {
            var t = view.transform;
            t.position = InitialPosition;
            t.rotation = InitialRotation;
        }

        public static void SpawnFrom<TView>(
            World world, Func<View, ViewBackingModel> spawner
        ) where TView : View {
            var views = UnityEngine.Object.FindObjectsOfType<TView>();
            foreach (var view in views) {
                var vbm = spawner(view);
                // The pose is read from the transform before Destroy and stored before the model
                // is added to the world.
                vbm.InitialPosition = view.transform.position;
                vbm.InitialRotation = view.transform.rotation;
                UnityEngine.Object.Destroy(view.gameObject);
                world.Add(vbm);
            }
        }
    }

    public class ViewBackingModel<TView> : ViewBackingModel
        where TView : View {
        /// <summary>
        /// The cast throws InvalidCastException if the main view is another view type; no view
        /// gives null.
        /// </summary>
        public TView View => (TView) MainView;

        protected ViewBackingModel(Vector3? position = null, Quaternion? rotation = null) : base(position, rotation) {
        }
    }
}
