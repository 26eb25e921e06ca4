/*
 * One-time dialog that shows text read from a data file, optional extra blocks and an OK button.
 * Pressing OK records acceptance as an empty file named by Settings.ID in persistent data. If that
 * file already exists, Setup finishes at once and shows nothing. In both cases Finish discards the
 * view and runs Callback 0.2 s later. With ButtonTimeout set, the button starts disabled and is
 * enabled after that delay.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Platforms;
using Slipways.General.Timing;
using Slipways.General.UI.BlockLists;
using System;
using System.Collections.Generic;
using System.IO;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI;

namespace Slipways.General.Betatesting
{
	[UsesPrefab("UI/HVSplashScreen")]
	public class HVSplashScreen : HeadlessView
	{
		public class Settings
		{
			/// <summary>
			/// Used as a file name under the persistent data path, so it must be valid as one.
			/// </summary>
			public string ID { get; set; } = default!;
			public string ButtonText { get; set; } = default!;
			public int? ButtonTimeout { get; set; } = default!;
			public string MessageFile { get; set; } = default!;
			public ICollection<IUIBlock>? ExtraBlocks { get; set; }
			public Action Callback { get; set; } = default!;
		}

		public CanvasGroup group = default!;
		public RectTransform mainTransform = default!;
		public RectTransform contents = default!;

		string AcceptFilename
			=> Path.Combine(PlatformDependent.PersistentDataPath, _settings.ID);

		Settings _settings = default!;
		string _messageText = default!;
		HVBlockList _list = default!;

		public override Transform DetermineHost()
			=> Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

		public static HVSplashScreen Spawn(ViewSystem views, Settings settings)
		{
			var v = views.SpawnHeadless<HVSplashScreen>();
			v.Setup(settings);
			return v;
		}

		public void Setup(Settings settings)
		{
			_settings = settings;

			// An earlier acceptance skips the dialog, but the callback still runs.
			if (File.Exists(AcceptFilename))
			{
				Finish();
				return;
			}

			var path = Path.Combine(PlatformDependent.DataPath, settings.MessageFile);
			// The message path is relative to the platform data path; ReadAllText throws if the
			// file is missing.
			_messageText = File.ReadAllText(path);

			_list = HVBlockList.Spawn(this, contents, GenerateBlocks());

			_list.ListenToActivations(React, this);

			AnimateIn();
		}

		IEnumerable<IUIBlock> GenerateBlocks()
		{
			yield return new BText(_messageText, prefabOverride: "BlkTextSplashScreen");

			if (_settings.ExtraBlocks != null)
			{
				foreach (var eb in _settings.ExtraBlocks)
					yield return eb;
			}

			yield return Block.Space(60);

			var buttonPanel = BButtonPanel
				.Make()
				.Button(
					"ok",
					200,
					_settings.ButtonText,
					enabled: _settings.ButtonTimeout == null
				);

			yield return buttonPanel;

			// This runs inside the iterator, so the timer starts when the block list enumerates
			// past the button panel, not when Spawn is called.
			if (_settings.ButtonTimeout != null)
			{
				Delayed.After(_settings.ButtonTimeout.Value, EnableButton);
			}

			yield break;
		}

		protected override Pollable? OnDiscard()
			=> AnimateOut().WaitFor();

		void EnableButton()
		{
			var btn = _list.FindBlock<BlkHVBaseButton>("ok")!;
			btn.SetEnabled(true);
		}

		void React(object action)
		{
			// Any activation other than "ok" is ignored.
			if (action is string id && id == "ok")
			{
				Finish();
			}
		}

		void Finish()
		{
			Discard();

			// Guarded because Finish also runs when acceptance was already recorded.
			if (!File.Exists(AcceptFilename))
				File.WriteAllText(AcceptFilename, "");

			// Runs the callback after 0.2 s, the same length as the fade-out.
			Delayed.After(0.2f, () => {
				_settings.Callback();
			});
		}

		void AnimateIn()
		{
			group.alpha = 0;
			group.DoAlpha(1, 0.25f);
		}

		Tween AnimateOut()
		{
			return group.DoAlpha(0, 0.2f);
		}
	}
}
