/*
 * Opens the game's dialogs. Each method builds a model from its arguments, often a dictionary
 * handed over from scripts, and adds it to the World, where the model spawns its own view.
 * Briefings are skipped in preview mode.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Elements;
using Slipways.Main.Dialogs.Views;
using Slipways.Main.Tutorials;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views.Briefings;

namespace Slipways.Main.Dialogs
{
    public class GameDialogs : Element<IGameGovernor>
    {
        public void MultiChoice(IDictionary<object, object> dialogInfo)
        {
            var dialog = DialogDefinition.From(dialogInfo);
            // Overrides any ViewType the definition carries, so ModalDialog spawns a
            // VMultiChoiceDialog for it.
            dialog.ViewType = typeof(VMultiChoiceDialog);
            World.Add(new ModalDialog(dialog));
        }

        public void GenericWindow(IDictionary<object, object> briefingElements)
        {
            var dialog = GenericDialog.GenericDialogDefinition.From(briefingElements);
            World.Add(new GenericDialog(dialog));
        }

        public void BriefingWindow(IList contents, bool duringGameLoad = false)
        {
            if (World.Only<IGameGovernor>().GameConfig.PreviewMode)
            {
                return;
            }

            World.Add(new UIMBriefingWindow(contents, duringGameLoad));
        }

        public UIMTutorialBox TutorialSequenceBox()
        {
            return World.Add(new UIMTutorialBox());
        }

        public bool IsATutorialOpen()
        {
            // Any is compared with null, so this is true while at least one tutorial box is in the
            // World.
            return World.Any<UIMTutorialBox>() is not null;
        }
    }
}
