/*
 * Shows a nanofab's sun and rotating parts only while at least one of its products is real; a null
 * product list counts as inactive. UpdateView only sets the _active flag. Update eases _speed
 * toward 1 or 0, scales the sun host by it, and spins each rotator at its rotSpeed times _speed.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Maths;
using Slipways.Main.Things.Structures;
using System;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureNanofab : View<Structure>
	{
		[Serializable]
		public class Rotator
		{
			public Transform transform;
			public float rotSpeed;
		}
		
		public Transform sunHost;
		public Material sunMaterial;
		public Rotator[] rotators;

		private bool _active;
		private float _speed;
		
		protected override void OnMount()
		{
			HVSun sunView = HVSun.Spawn(ViewSystem, sunHost, new HVSun.Settings
			{
				Scale = 0.34f,
				MainMaterial = sunMaterial
			});
			ListenTo(Events.BeforeViewDiscarded, () =>
			{
				sunView.Discard();
			}, this);
			// The sun starts hidden and grows in through Update as _speed rises.
			sunHost.localScale = Vector3.zero;
			UpdateView();
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		}

		private void UpdateView()
		{
			_active = Target.Products?.Any(p => p.IsReal) ?? false;
		}

		private void Update()
		{
			float lastSpeed = _speed;
			_speed = Lerps.DtLerpAndSnap(_speed, _active ? 1 : 0, _active ? 0.95f : 0.8f, 0.01f);
			if (_speed != lastSpeed) sunHost.localScale = Vector3.one * _speed;
			// At exactly zero speed the rotators are left still.
			if (_speed == 0) return;
			foreach (Rotator rotator in rotators)
			{
				rotator.transform.Rotate(Vector3.forward, Time.deltaTime * rotator.rotSpeed * _speed, Space.Self);
			}
		}
	}
}
