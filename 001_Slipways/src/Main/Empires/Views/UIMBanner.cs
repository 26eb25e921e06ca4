using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Messages;
using UnityEngine;

namespace Slipways.Main.Empires.Views;

[Transient]
public class UIMBanner : Model
{
	public Messaging.Banner Banner { get; }
	/// <summary>
	/// The time when this model was created.
	/// </summary>
	public float CreationTime { get; private set; }
	public bool AlreadyShown { get; private set; }

	public float QueueingDelay { get; private set; }

	/// <summary>
	/// Time actually visible: the queueing delay and the banner's own delay are subtracted from the
	/// age. For example, created at t=10 with 2s queued and a 0.5s delay, at t=14 it gives 1.5.
	/// </summary>
	public float ShownDuration => UnityEngine.Time.time - CreationTime - QueueingDelay - Banner.Delay;

	public UIMBanner(Messaging.Banner banner, float queueDelay)
	{
		Banner = banner;
		QueueingDelay = queueDelay;
	}

	protected override void OnCreate()
	{
		CreationTime = UnityEngine.Time.time;

		// The prefab is picked by style name, so every Banner.Style needs a matching "UI/VBanner"
		// prefab.
		string prefabName = "UI/VBanner" + Banner.Style;
		Services.Get<ViewSystem>().SpawnView<VBanner>(this, autoSpawn: true, prefabName: prefabName);

		// Every banner is discarded when messaging announces that banners were dismissed.
		World.Only<Messaging>().ListenTo<Model>(Messaging.Events.BannersDismissed, Dismiss, this);
	}

	public void ApplyDelay(float delay)
	{
		QueueingDelay += delay;
	}

	public void MarkShown()
	{
		AlreadyShown = true;
		TriggerChange();
	}

	private void Dismiss()
	{
		Discard();
	}
}
