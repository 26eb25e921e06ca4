/*
 * Shows a one-time modal message dialog that the player must click through, then runs a callback.
 * Setup looks for an acceptance marker file named by the settings ID in persistent storage. If the
 * marker exists, Setup goes straight to Finish; otherwise it loads the message text from the data
 * folder and builds the dialog from GenerateBlocks. Clicking ok reaches Finish through React,
 * which closes the view, invokes the callback and writes the marker so later runs skip the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.Platforms;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using UnityEngine;

namespace Slipways.General.Betatesting
{
    [NoPrefab]
    public class HVClickthroughScreen : HeadlessView
    {
        public class Settings
        {
            public string ID { get; set; }
            public string HeaderText { get; set; }
            public string ButtonText { get; set; }
            /// <summary>
            /// When set, the ok button starts disabled and Delayed.After enables it after this
            /// delay; null makes it clickable at once.
            /// </summary>
            public int? ButtonTimeout { get; set; }
            public string MessageFile { get; set; }
            public Action Callback { get; set; }
        }
        Settings _settings;
        string _messageText;
        HVDialogWindow _dialog;
        
        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }
        
        public static HVClickthroughScreen Spawn(ViewSystem views, Settings settings)
        {
            var view = views.SpawnHeadless<HVClickthroughScreen>();
            view.Setup(settings);
            return view;
        }

        /// <summary>
        /// The marker is an empty file whose presence alone records acceptance; its contents are
        /// never read.
        /// </summary>
        string AcceptFilename => Path.Combine(PlatformDependent.PersistentDataPath, _settings.ID);
        
        public void Setup(Settings settings)
        {
            _settings = settings;
            if (File.Exists(AcceptFilename))
            {
                Finish();
                return;
            }
            
            var messagePath = Path.Combine(PlatformDependent.DataPath, settings.MessageFile);
            _messageText = File.ReadAllText(messagePath, Encoding.UTF8);
            // No dismissal events are allowed on the modal, so the ok button is the only way out
            // of the dialog.
            _dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 800,
                new HVDialogWindow.Settings
                {
                    modal = new HVModalBlocker.Settings
                    {
                        dismissalEvents = HVModalBlocker.EventTypes.None
                    }
                });
            _dialog.ListenToActions(React, this);
        }
        
        IEnumerable<IUIBlock> GenerateBlocks()
        {
            yield return Block.Window(_settings.HeaderText, BWindow.Big);

            yield return Block.Text(_messageText, margins: 16);

            var buttonBlocks = BButtonPanel.Make()
                .Button("ok", 200, _settings.ButtonText, enabled: !_settings.ButtonTimeout.HasValue)
                .WrapForWindowBottom();
                
            // GenerateBlocks is a lazy iterator, so this timer starts only when the dialog
            // enumerates the blocks, not when the method is called.
            if (_settings.ButtonTimeout != null)
            {
                Delayed.After(_settings.ButtonTimeout.Value, EnableButton);
            }
            
            foreach (var block in buttonBlocks)
            {
                yield return block;
            }
        }

        void EnableButton()
        {
            _dialog.BlockList.FindBlock<BlkHVBaseButton>("ok").SetEnabled(true);
        }

        void React(object action)
        {
            if (action is "ok")
            {
                Finish();
            }
        }

        void Finish()
        {
            Discard();
            // The callback runs before the marker is written, so if it throws the file is not
            // created and the screen appears again next run.
            _settings.Callback();
            if (!File.Exists(AcceptFilename))
            {
                File.WriteAllText(AcceptFilename, "");
            }
        }
    }
}
