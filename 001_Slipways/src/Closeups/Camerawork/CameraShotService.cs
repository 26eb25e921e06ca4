/*
 * Plays camera shots along fixed paths: PlayShot points the virtual camera's tracked dolly at a
 * chosen path and rewinds it, then Update advances the position by speed times frame time until it
 * reaches the path length. OnInitialize must run before PlayShot, since it fetches the dolly both
 * rely on.
 */
using Cinemachine;
using Meve.Worlds.Services;
using UnityEngine;

namespace Slipways.Closeups.Camerawork
{
	public class CameraShotService : MonoBehaviourService
	{
		public CinemachineVirtualCamera virtualCamera;
		public CinemachineSmoothPath[] trackPaths;

		private CinemachineTrackedDolly _dolly;

		public override void OnInitialize() {
			_dolly = virtualCamera.GetCinemachineComponent<CinemachineTrackedDolly>();
		}

		public void SetTrackedObject(Transform transform) {
			virtualCamera.LookAt = transform;
		}

		private bool _playing;
		private float _playSpeed;

		public void PlayShot(int index, float speed)
		{
			_dolly.m_Path = trackPaths[index];
			_dolly.m_PathPosition = 0;
			_playSpeed = speed;
			_playing = true;
		}

		private void Update()
		{
			if (_playing)
			{
				_dolly.m_PathPosition+=Time.deltaTime*_playSpeed;
				if (_dolly.m_PathPosition>=_dolly.m_Path.PathLength) {
					_playing = false;
				}
			}
		}
	}
}
