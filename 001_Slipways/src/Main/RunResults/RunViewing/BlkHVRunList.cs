/*
 * Headless view that shows run records from a RunDataSource as a paged list. ReadFrom resets the
 * view, adds the source to the world if needed, subscribes to its RunLoaded and LoadComplete
 * events and requests a first batch of ten. Update asks for ten more whenever the enclosing
 * scroller nears the bottom. Meanwhile _loadingNow keeps those requests from overlapping.
 */
using System.Collections.Generic;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using JetBrains.Annotations;
using Slipways.General.UI.BlockLists;
using UnityEngine;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.LayoutExtensions;

namespace Slipways.Main.RunResults.RunViewing
{
	[UsesPrefab("Stats/BlkHVRunList")]
	public class BlkHVRunList : HeadlessView, IFindableComponent
	{
		public RectTransform runHost;

		private List<HVRunView> _runViews = new List<HVRunView>();
		private bool _moreDataWaiting = true;
		private bool _loadingNow;
		private ScrollRectWheelOnly _scrollRect;

		[UsedImplicitly]
		public object ReferenceId => "runList";

		public RunDataSource DataSource { get; private set; }

		public void ReadFrom(RunDataSource source)
		{
			Clear();

			// A null source leaves the list empty, with nothing loaded until a real source
			// arrives.
			if (source == null) return;

			if (!source.IsInitialized)
			{
				World.Add(source);
			}

			DataSource = source;
			DataSource.ListenTo<RunRecord>(RunDataSource.Events.RunLoaded, AddRun, this);
			DataSource.ListenTo<bool>(RunDataSource.Events.LoadComplete, WhenLoadComplete, this);
			LoadSomeMore();
		}

		protected override Pollable OnDiscard()
		{
			Clear();
			return null;
		}

		public void Clear()
		{
			// The view owns its source, so replacing or clearing it discards the old one.
			DataSource?.Discard();
			DataSource = null;

			_runViews.ForEach(v => v.Discard(false));
			_runViews.Clear();

			runHost.DestroyAllChildren();
			// Reset so that a new source is polled again; LoadComplete later sets the real value.
			_moreDataWaiting = true;
		}

		private void Update()
		{
			if (_scrollRect == null)
			{
				_scrollRect = transform.GetComponentInParent<BlkScroller>().scrollRect;
			}

			// A vertical normalized position near 0 means scrolled to the bottom, so below 0.05
			// the next page is requested.
			if (_scrollRect.normalizedPosition.y < 0.05f && _moreDataWaiting && !_loadingNow)
			{
				LoadSomeMore();
			}
		}

		private void LoadSomeMore()
		{
			if (_moreDataWaiting)
			{
				_loadingNow = true;
				DataSource.RequestMore(howManyToLoad: 10);
			}
		}

		private void AddRun(RunRecord run)
		{
			// A run file that cannot be read loads as null and is left out.
			if (run == null) return;
			var runView = HVRunView.Spawn(ViewSystem, runHost, new HVRunView.Settings
			{
				Run = run,
			});

			_runViews.Add(runView);
		}

		private void WhenLoadComplete(bool moreDataWaiting)
		{
			_moreDataWaiting = moreDataWaiting;
			Trigger<IEventSource>(HVFullscreenTabbedWindow.Events.GamepadRefreshNeeded, this);

			// Clearing _loadingNow only after a 0.16 s delay keeps Update from requesting another
			// page in the frames right after a batch arrives.
			Delayed.After(0.16f, () =>
			{
				_loadingNow = false;
			});
		}
	}
}
