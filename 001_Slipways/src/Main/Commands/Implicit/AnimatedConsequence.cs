/*
 * Queues a scripted consequence animation. The constructor binds the script object's methods to a
 * ScriptAccess, and Apply adds a ConsequenceAnimation for that object to the world. Neither Apply
 * nor Revert reports any changed nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Slipways.General;
using Slipways.Main.Commands.Views;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
	public class AnimatedConsequence : Command
	{
		object _pyLogic;
    	ScriptAccess _logic;

		public AnimatedConsequence(Meve.Worlds.World world, object pyObject) : base(world)
		{
			_pyLogic = pyObject;
			_logic = G.Scripting.SetupMethodAccess<ScriptAccess>(new ScriptAccess(), pyObject);
		}

		public override bool IsImplicit => true;
		public override bool IsReversible => true;

        public override IEnumerable<INode> Apply() {
			World.Add<ConsequenceAnimation>(new ConsequenceAnimation(_pyLogic));
			return [];
		}

		public override IEnumerable<INode> Revert() {
			return [];
		}

        /// <summary>
        /// Script hooks bound from the Python-side object: progressAnimation is required, while
        /// finishAnimation and initAnimation are marked optional.
        /// </summary>
        public class ScriptAccess : ScriptedConsequence.ScriptAccess
		{
			public Func<float, bool> progressAnimation;
			[OptionalRule] public Func<IList> finishAnimation;
			[OptionalRule] public Func<bool> initAnimation;
        }
	}
}
