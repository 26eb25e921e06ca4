using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Control
{
		/// <summary>
		/// This class attaches the closeup camera to the main camera and keeps its field of view in sync.
		/// </summary>
		[ViewImplementsModel(typeof(CloseupCameraController))]
		public class VCloseupCameraController : View<CloseupCameraController> 
		{
				public Camera closeupCamera;

				private Camera _mainCamera;
				
				public override Transform DetermineHost() 
				{
						// Caches the main camera here because Update reads it every frame; the
						// closeup camera is parented under its transform.
						_mainCamera = Services.Get<CameraService>().Camera;
						return _mainCamera.transform;
				}
				
				protected override void OnInitialize()
				{
						// Starts disabled; the camera blender enables it when it becomes part of a
						// blend.
						closeupCamera.enabled = false;
				}
		
				private void Update() 
				{
						// Copied every frame so a changing main FOV never leaves the closeup view
						// mismatched.
						closeupCamera.fieldOfView = _mainCamera.fieldOfView;
				}
		}
}
