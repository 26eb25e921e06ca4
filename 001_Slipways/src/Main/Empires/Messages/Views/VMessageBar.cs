using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Lists;
using UnityEngine;

namespace Slipways.Main.Empires.Messages.Views
{
	[UsesPrefab("UI/VMessageBar")]
	public class VMessageBar : View<MessageBar>
	{
		public RectTransform messageHost;
		public float messageSpacing = 5;

		private Dictionary<Message, ViewInfo> _messageViews = new();

		public override Transform DetermineHost() =>
			Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

		protected override void OnMount()
		{
			Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
			UpdateView();
		}

		private void UpdateView()
		{
			// Keeps one view per message: new messages get views, and removed ones are dropped by
			// SyncCache.
			_messageViews.SyncCache<ViewInfo, Message>(
				Target.Messages,
				msg =>
				{
					VMessage view = Services.Get<ViewSystem>()
						.SpawnView<VMessage>(msg, container: messageHost);
					return new ViewInfo
					{
						lastPosition = null,
						view = view,
					};
				}
			);

			float offset = 0;
			foreach (Message message in Target.Messages)
			{
				// Entries stack downward from 0, each placed by its height plus messageSpacing.
				ViewInfo info = _messageViews[message];

				// A null lastPosition marks a new entry, which is placed directly and animated in.
				// Existing entries only move when their slot changes.
				if (info.lastPosition != offset)
				{
					if (info.lastPosition == null)
					{
						info.view.mainTransform.anchoredPosition = new Vector2(0, offset);
						info.view.AnimateIn();
					}
					else
					{
						info.view.AnimateMove(offset);
					}

					info.lastPosition = offset;
				}

				offset -= info.view.DesiredHeight;
				offset -= messageSpacing;
			}
		}

		private class ViewInfo
		{
			public float? lastPosition;
			public VMessage view;
		}
	}
}
