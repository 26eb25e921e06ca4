/*
 * Declares the catalogue of effect types, each built from a keyword, typed parameters, an apply
 * lambda and an explain lambda that returns description text. The apply lambdas fetch single
 * registries from the activation's world, such as ConstantRegistry, UnlockRegistry,
 * GlobalConditions, QualityRegistry or TechSystem, and change them. Most of them then register an
 * undo step with activation.RevertMeWith so that removing the effect restores the earlier state.
 * Several types share a keyword ("increase", "reduce", "unlock", "description") and differ only in
 * their parameter lists. All and EarlyEffects at the end expose the finished types as read-only
 * lists.
 */
using Meve.Extensions;
using Meve.Worlds.Models;
using static Slipways.General.G;
using Slipways.General;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Unlocks;
using System;
using System.Collections.Generic;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using System.Linq;
using Slipways.General.Localizations;
using Slipways.Main.Rules.Attributes;
using Meve.Worlds;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Technologies
{
	public static class EffectTypes
	{


		/// <summary>
		/// Adds a bonus to ConstantRegistry under the given context and keeps the handle that
		/// ApplyBonus returns. The reverter passes that same handle to RemoveBonus, so undoing
		/// works on this specific bonus object rather than on the context as a whole.
		/// </summary>
		public static void ApplyBonus(string context, BonusType type, float amount, IEffectActivation activation)
		{
			var constants = activation.World.Only<ConstantRegistry>();

			var bonus = constants.ApplyBonus(context, type, amount);

			activation.RevertMeWith(() => constants.RemoveBonus(context, bonus));
		}


		#region Percentage Increase
		/// <summary>
		/// "what" names the property to change and "percent" gives the size. For example, what=X
		/// with percent=15 applies a Percentage bonus of 15 to X.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> PercentageIncrease =
			DeclarativeEffectType<IEffectActivation>
			.Build("increase")
			.WithString("what")
			.WithPercentage("percent")
			.AppliedBy((activation, parameters) => {

				var context = (string)parameters["what"];
				// The boxed percent value is unboxed as int before it is widened to float, so the
				// stored parameter must really be an int or the unboxing throws
				// InvalidCastException.
				float amount = (int)parameters["percent"];

				ApplyBonus(context, BonusType.Percentage, amount, activation);

			})
			.ExplainedBy(parameters =>
			{
				return L("effect.percentage_increase", "Increases *[[prop:{1}]]* by *{2}%*", parameters["what"], parameters["percent"]);
			})
			.Create();

		#endregion

		#region Number Increase
		/// <summary>
		/// Uses the same "increase" keyword as PercentageIncrease, but takes a float "number" and
		/// applies a Flat bonus instead of a percentage.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> NumberIncrease =
			DeclarativeEffectType<IEffectActivation>
			.Build("increase")
			.WithString("what")
			.WithFloat("number")
			.AppliedBy((activation, parameters) => {

				var context = (string)parameters["what"];
				float amount = (float)parameters["number"];


				ApplyBonus(context, BonusType.Flat, amount, activation);
			})
			.ExplainedBy(parameters =>
			{
				return L(
					"effect.number_increase",
					"Increases *[[prop:{1}]]* by *[[unit:{2}:{1}]]*",
					parameters["what"], parameters["number"]);
			})
			.Create();

		#endregion

		#region Percentage Reduction
		/// <summary>
		/// Reductions reuse the same bonus kinds with a negated amount. For example, percent=20
		/// becomes a Percentage bonus of -20, and the reverter removes that negative bonus.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> PercentageReduction =
			DeclarativeEffectType<IEffectActivation>
			.Build("reduce")
			.WithString("what")
			.WithPercentage("percent")
			.AppliedBy((activation, parameters) => {

				var context = (string)parameters["what"];
				float amount = (int)parameters["percent"];

				ApplyBonus(context, BonusType.Percentage, -amount, activation);

			})
			.ExplainedBy(parameters =>
			{
				return L("effect.percentage_reduction", "Reduces *[[prop:{1}]]* by *{2}%*", parameters["what"], parameters["percent"]);
			})
			.Create();

		#endregion

		#region Number Reduction
		/// <summary>
		/// This is the flat counterpart of PercentageReduction. For example, number=2.5 is applied
		/// as a Flat bonus of -2.5.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> NumberReduction =
			DeclarativeEffectType<IEffectActivation>
			.Build("reduce")
			.WithString("what")
			.WithFloat("number")
			.AppliedBy((activation, parameters) => {

				var context = (string)parameters["what"];
				float amount = (float)parameters["number"];


				ApplyBonus(context, BonusType.Flat, -amount, activation);
			})
			.ExplainedBy(parameters =>
			{
				return L(
					"effect.number_reduction",
					"Reduces *[[prop:{1}]]* by *[[unit:{2}:{1}]]*",
					parameters["what"], parameters["number"]);
			})
			.Create();

		#endregion


		#region Global Unlock
		/// <summary>
		/// Unlocks the named item for the whole world with source Runtime. The reverter calls
		/// RemoveGlobalUnlock with the same name and the same source.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> UnlockGlobal =
			DeclarativeEffectType<IEffectActivation>
			.Build("unlock")
			.WithString("what")
			.AppliedBy((activation, parameters) => {

				var unlockName = (string)parameters["what"];

				var unlocks = activation.World.Only<UnlockRegistry>();

				unlocks.UnlockGlobally(unlockName, UnlockRegistry.UnlockSource.Runtime);

				activation.RevertMeWith(() => unlocks.RemoveGlobalUnlock(unlockName, UnlockRegistry.UnlockSource.Runtime));
			})
			.ExplainedBy(p =>
			{
				return L("effect.unlock", "Unlocks [[unlock:{1}]]", p["what"]);
			})
			.Create();

		#endregion

		#region Unlocking Projects
		public static readonly DeclarativeEffectType<IEffectActivation> EnableProject =
			DeclarativeEffectType<IEffectActivation>
			.Build("project")
			.WithString("project")
			.AppliedBy((activation, parameters) => {

				// An unknown project name is turned from KeyNotFoundException into an
				// InvalidOperationException whose message quotes the bad name.
				ProjectKind project;

				try
				{
					project = ProjectKind.All[(string)parameters["project"]];
				}
				catch (KeyNotFoundException)
				{
					throw new InvalidOperationException($"No such project: '{parameters["project"]}'.");
				}

				// The project is unlocked through its TypedID, not through the name the parameter
				// holds.
				var unlockName = project.TypedID;

				var unlocks = activation.World.Only<UnlockRegistry>();

				unlocks.UnlockGlobally(unlockName, UnlockRegistry.UnlockSource.Runtime);

				activation.RevertMeWith(() => unlocks.RemoveGlobalUnlock(unlockName, UnlockRegistry.UnlockSource.Runtime));
			})
			.ExplainedBy(p =>
			{
				// This lookup has no try block, so an unknown project throws KeyNotFoundException
				// while the description is being built. A custom tech description takes
				// precedence; otherwise the wording depends on whether RequiredLevel is above
				// zero.
				var project = ProjectKind.All[(string)p["project"]];

				var customDesk = project.LCustomTechDescription;

				if (customDesk != null) return customDesk;

				if(project.RequiredLevel > 0)
					return L("effect.project_on_level", "Enables [[ref:{1}]] on planets that are [[ref:level.{2}]] or better.", project.TypedID, project.RequiredLevel);
				
				return L("effect.project_on_all", "Enables [[ref:{1}]].", project.TypedID);
			})
			.Create();

		#endregion

		#region Activating Conditions
		public static readonly DeclarativeEffectType<IEffectActivation> ActivateCondition =
			DeclarativeEffectType<IEffectActivation>
			.Build("cond")
			.WithString("expression")
			.AppliedBy((activation, parameters) => {

				var expression = (string) parameters["expression"];

				// Activation is skipped while the world is restoring, but the reverter below is
				// registered in both cases.
				if(!activation.World.IsRestoring)
					activation.World.Only<GlobalConditions>().Activate(expression);

				// We need to make sure that we deactivate the condition if this effect was removed.
				activation.RevertMeWith(() => activation.World.Only<GlobalConditions>().Get(expression).Deactivate());
			})
			.ExplainedBy(p =>
			{
				var cond = (string) p["expression"];

				return $"[[ref:cond.{cond}]]";
			})
			.Create();

		#endregion

		#region Activating Early Conditions
		public static readonly DeclarativeEffectType<IEffectActivation> ActivateConditionEarly =
			DeclarativeEffectType<IEffectActivation>
			.Build("cond_early")
			.WithString("expression")
			.AppliedBy((activation, parameters) => {

				var expression = (string)parameters["expression"];

				// Unlike ActivateCondition, no reverter is registered during restore. Removing
				// this effect after a restore therefore leaves the condition as it is.
				if (!activation.World.IsRestoring)
				{
					// The cond as added through the effect will be in late state, we need to revert to
					// earlier state, so we use activate again, and we need to receive the object to do so.
					var cond = activation.World.Only<GlobalConditions>().Activate(expression);

					// We need to make sure that we deactivate the condition if this effect was removed.
					activation.RevertMeWith(() => cond.Deactivate());
				}
			})
			.ExplainedBy(p =>
			{
				var cond = (string)p["expression"];

				return $"[[ref:cond.{cond}]]";
			})
			.Create();

		#endregion

		#region Unlocking
		public static readonly DeclarativeEffectType<IEffectActivation> UnlockLocal =
			DeclarativeEffectType<IEffectActivation>
			.Build("unlock")
			.WithString("what")
			.WithRefSet("where")
			.AppliedBy((activation, parameters) => {

				var unlockName = (string)parameters["what"];

				// The references are copied with ToList so that the reverter walks the same
				// contexts that were unlocked. For example, a "where" holding three references
				// produces three local unlocks, and the revert produces three removals.
				var contexts = ((RefSet)parameters["where"]).References().ToList();

				var unlocks = activation.World.Only<UnlockRegistry>();

				foreach (var context in contexts)
					unlocks.UnlockLocally(unlockName, context, UnlockRegistry.UnlockSource.Runtime);

				activation.RevertMeWith(() =>
				{
					foreach (var context in contexts)
						unlocks.RemoveLocalUnlock(unlockName, context, UnlockRegistry.UnlockSource.Runtime);
				});
			})
			.ExplainedBy(p =>
			{
				var refs = (RefSet)p["where"];

				return L("effect.unlock_on", "Unlocks [[unlock:{1}]] {2}", p["what"], refs.LUsedAsContext);
				
			})
			.Create();

		/// <summary>
		/// The apply step is the same as UnlockLocal, but the explanation returns null, so this
		/// effect produces no description text.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> UnlockLocalHidden =
		DeclarativeEffectType<IEffectActivation>
		.Build("unlock_hidden")
		.WithString("what")
		.WithRefSet("where")
		.AppliedBy((activation, parameters) => {

			var unlockName = (string)parameters["what"];

			var contexts = ((RefSet)parameters["where"]).References().ToList();

			var unlocks = activation.World.Only<UnlockRegistry>();

			foreach (var context in contexts)
				unlocks.UnlockLocally(unlockName, context, UnlockRegistry.UnlockSource.Runtime);

			activation.RevertMeWith(() =>
			{
				foreach (var context in contexts)
					unlocks.RemoveLocalUnlock(unlockName, context, UnlockRegistry.UnlockSource.Runtime);
			});
		})
		.ExplainedBy(p =>
		{
			return null;

		})
		.Create();
		#endregion

		#region Qualities
		public static readonly DeclarativeEffectType<IEffectActivation> EnableQuality =
			DeclarativeEffectType<IEffectActivation>
			.Build("quality")
			.WithString("expression")
			.AppliedBy((activation, parameters) => {

				var qualities = activation.World.Only<QualityRegistry>();

				// The cast throws if the registry returns a quality that is not an INodeQuality.
				// Source is set before EstablishGlobally, so the quality carries the effect that
				// enabled it.
				var quality = (INodeQuality)qualities.Get((string)parameters["expression"]);
				quality.Source = activation.EffectSource;
				qualities.EstablishGlobally(quality);

				// After the quality is established, only the nodes it applies to are refreshed.
				// The reverter refreshes every node instead.
				activation.World.All<Node>()
				.Where(n => quality.AppliesTo(n))
				.ForEach(n => n.RefreshState());

				activation.RevertMeWith(() =>
				{
					qualities.Unestablish(quality);

					activation.World.All<Node>()
					.ForEach(n => n.RefreshState());
				});
			})
			.ExplainedBy(p =>
			{
				// The explain lambda receives only the parameters and no activation, so it reads
				// the description from G.Qualities rather than from the world's registry.
				return (string) G.Qualities.Get((string) p["expression"]).LDescription;
			})
			.Create();


		public static readonly DeclarativeEffectType<IEffectActivation> NegateQuality =
			DeclarativeEffectType<IEffectActivation>
			.Build("negate")
			.WithString("quality")
			.AppliedBy((activation, parameters) => {

				var qualities = activation.World.Only<QualityRegistry>();

				var qualityExpression = (string)parameters["quality"];

				// The negation flag is set to true here and back to false by the reverter, with a
				// refresh of every node after each change.
				qualities.Negate(qualityExpression, true);

				activation.World.All<Node>()
					.ForEach(n => n.RefreshState());

				activation.RevertMeWith(() =>
				{
					qualities.Negate(qualityExpression, false);

					activation.World.All<Node>()
						.ForEach(n => n.RefreshState());
				});
			})
			.ExplainedBy(p =>
			{
				return L("effect.negate_quality", "Negates the [[ref:quality.{1}]] effect", p["quality"]);
			})
			.Create();

		/// <summary>
		/// Its apply step does nothing. It only adds hidden markup naming the reference to the
		/// description.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> Explain =
			DeclarativeEffectType<IEffectActivation>
			.Build("explain")
			.WithString("reference")
			.AppliedBy((_, __) => { })
			.ExplainedBy(p =>
			{
				var reference = p["reference"].ToString();

				return $"[[hidden:{reference}]]";
			})
			.Create();

		public static readonly DeclarativeEffectType<IEffectActivation> Supersede =
			DeclarativeEffectType<IEffectActivation>
			.Build("supersede")
			.WithString("tech")
			.AppliedBy((activation, p) => {
				var techSystem = activation.World.Only<TechSystem>();

				// An unknown tech name throws KeyNotFoundException. This activation is then
				// appended to the target activation's SuppressedBy list, and the cast requires the
				// activation to be a TechActivation.
				var activationToBeRemoved = techSystem.ActivationFor(TechKind.All[p["tech"].ToString()]);

				activationToBeRemoved.RelatedList<TechActivation>(TechActivation.Relations.SuppressedBy).Add((TechActivation)activation); // Add this activation to the list of suppressions
			})
			.ExplainedBy(p => {
				var technology = TechKind.All[p["tech"].ToString()];

				return L("effect.supersede", "Replaces the effects of *{1}*", technology.LName);
			})
			.Create();


		public static readonly DeclarativeEffectType<IEffectActivation> Immediate =
			DeclarativeEffectType<IEffectActivation>
			.Build("immediate")
			.WithString("expression")
			.AppliedBy((activation, parameters) => {

				// While restoring, the script is not run and no reverter is registered.
				if (activation.World.IsRestoring) return;

				var expression = (string)parameters["expression"];

				// An immediate script can register its reverter during its apply call
				// ...so we need to ensure the reverter is set before calling the apply method.
				var immediate = G.Scripting.SetupMethodAccess(new ImmediateScript(), G.Scripting.RunCommand(expression));

				var originalResult = immediate.apply();

				// revert is optional, so scripts without one leave nothing to undo.
				if(immediate.revert != null)
					activation.RevertMeWith(() => immediate.revert(originalResult));

				activation.World.All<Node>()
				.ForEach(n => n.RefreshState());
			})
			.ExplainedBy(p =>
			{
				var expression = (string)p["expression"];

				// The script is compiled again only to read its description. If description is
				// absent, the null-conditional call returns null, and so does the explanation.
				return (string)G.Scripting.SetupMethodAccess(new ImmediateScript(), G.Scripting.RunCommand(expression)).description?.Invoke();
			})
			.Create();

		/// <summary>
		/// Target object for a scripted immediate effect. apply is required, while revert and
		/// description are marked OptionalRule and may stay null.
		/// </summary>
		private class ImmediateScript
		{
			public Func<object> apply;

			[OptionalRule]
			public Action<object> revert;

			[OptionalRule]
			public Func<LocalizedString> description;
		}

		#endregion

		#region Descriptions
		/// <summary>
		/// The three description types all use the "description" keyword, do nothing when applied,
		/// and differ only in taking zero, one or two string arguments. Each passes its string id
		/// to LS with a null fallback text.
		/// </summary>
		public static readonly DeclarativeEffectType<IEffectActivation> Description0 =
		DeclarativeEffectType<IEffectActivation>
			.Build("description")
			.WithString("string_id")
			.AppliedBy((activation, parameters) => { })
			.ExplainedBy(p =>
			{
				return (string)LS((string)p["string_id"], null);
			})
			.Create();

		public static readonly DeclarativeEffectType<IEffectActivation> Description1 =
			DeclarativeEffectType<IEffectActivation>
			.Build("description")
			.WithString("string_id")
			.WithString("arg1")
			.AppliedBy((activation, parameters) => { })
			.ExplainedBy(p =>
			{
				return (string)LS((string)p["string_id"], null, p["arg1"]);
			})
			.Create();

		public static readonly DeclarativeEffectType<IEffectActivation> Description2 =
			DeclarativeEffectType<IEffectActivation>
			.Build("description")
			.WithString("string_id")
			.WithString("arg1")
			.WithString("arg2")
			.AppliedBy((activation, parameters) => { })
			.ExplainedBy(p =>
			{
				return (string)LS((string)p["string_id"], null, p["arg1"], p["arg2"]);
			})
			.Create();

		#endregion


		/// <summary>
		/// Static fields are initialized in the order they appear in the source, so this list must
		/// stay below the fields it references, or its entries would be null. It holds all 18 types
		/// declared here, and a new type has to be added to it by hand.
		/// </summary>
		public static readonly IReadOnlyList<DeclarativeEffectType<IEffectActivation>> All =
			new[]
			{
				PercentageIncrease,
				NumberIncrease,
				PercentageReduction,
				NumberReduction,

				UnlockGlobal,
				UnlockLocal,
				UnlockLocalHidden,
				EnableQuality,
				NegateQuality,
				EnableProject,

				ActivateCondition,
				ActivateConditionEarly,

				Immediate,
				Explain,
				Supersede,

				Description0,
				Description1,
				Description2,
			};

		/// <summary>
		/// Holds five entries: the four bonus types and ActivateConditionEarly. It is a subset of
		/// All and excludes ActivateCondition.
		/// </summary>
		public static readonly IReadOnlyList<DeclarativeEffectType<IEffectActivation>> EarlyEffects =
			new[]
			{
				PercentageIncrease,
				NumberIncrease,
				PercentageReduction,
				NumberReduction,

				ActivateConditionEarly
			};
	}
}
