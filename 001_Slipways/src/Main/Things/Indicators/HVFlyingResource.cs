/*
 * Animates a resource icon on the label canvas as it travels from a product's producer node along
 * a list of connections, one segment per connection. Setup turns the path into segments and starts
 * movement, staggered by how many flights are already alive. Update then advances progress along
 * the current segment, smooths the on-screen position and drops finished segments. The view
 * discards itself when no segment remains or the current connection has been discarded.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;
using Slipways.General.Canvases;
using Slipways.General.Maths;
using Slipways.General.Timing;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Indicators;

[UsesPrefab("Chrome/HVFlyingResource")]
public class HVFlyingResource : HeadlessView
{
	public class Settings
	{
		public Product source;
		public Need destination;
		public Resource resource;
		public IReadOnlyList<IConnection> path;
	}
	
	private class Segment
	{
		public INode from, to;
		public IConnection conn;
	}
	
	public RectTransform mainTransform;
	public TMP_Text iconText;
	
	public float speed = 10;
	public float curve = 0.02f;
	public float accelerationResistance = 0.99f;
	
	/// <summary>
	/// Count of live flights, raised in Setup and lowered in OnDiscard. Each new flight waits 0.033
	/// seconds per existing one, so a third simultaneous flight waits 0.066 seconds.
	/// </summary>
	private static int s_preExisting = 0;
	
	private Segment CurrentSegment => _remainingPath.FirstOrDefault();

	private Settings _settings;
	private Camera _camera;
	private RectTransform _canvasT;

	private List<Segment> _remainingPath;
	
	private Vector3 _lastWorldPos;

	private float _progressAlongConnection;
	private float _currentSpeed;
	private bool _moving;

	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Labels);

	public static HVFlyingResource Spawn(ViewSystem views, Settings settings)
	{
		var r = views.SpawnHeadless<HVFlyingResource>();
		r.Setup(settings);
		return r;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;
		_camera = Services.Get<CameraService>().Camera;
		_canvasT = Services.Get<CanvasService>().CanvasTransform;
		
		iconText.text = _settings.resource.SpriteText;
		iconText.alpha = 0;
		
		_remainingPath = CalculateSegments(_settings.source.Producer, _settings.path).ToList();
		_progressAlongConnection = 0;
		
		// Starts at 10% of top speed and accelerates toward it in Update.
		_currentSpeed = speed * 0.1f;
		
		if (s_preExisting == 0)
			StartMovement();
		else
			Delayed.After(s_preExisting * 0.033f, StartMovement);
		s_preExisting++;
	}

	protected override Meve.Async.Pollable OnDiscard()
	{
		s_preExisting--;
		return null;
	}

	private void StartMovement()
	{
		if (WasDestroyed || WasDiscarded)
			return;
		
		_moving = true;
		iconText.alpha = 1;
		// Placing the icon at the producer also seeds _lastWorldPos, which the smoothing in Update
		// starts from.
		PlaceAtWorldPos(_settings.source.Producer.Position);
	}

	private IEnumerable<Segment> CalculateSegments(INode sourceNode, IEnumerable<IConnection> path)
	{
		var current = sourceNode;
		var conns = path.ToList();
		// Each connection's far end becomes the next segment's start; the loop stops once
		// PopFirstOrDefault returns null.
		var conn = conns.PopFirstOrDefault();
		while (conn != null)
		{
			var nextNode = conn.OtherEnd(current);
			yield return new Segment
			{
				conn = conn,
				from = current,
				to = nextNode
			};
			current = nextNode;
			conn = conns.PopFirstOrDefault();
		}
	}

	private void Update()
	{
		var curSegment = CurrentSegment;
		// This check runs even before movement starts, so a path broken during the start delay
		// ends the flight.
		if (curSegment == null || curSegment.conn.WasDiscarded)
		{
			Discard();
			return;
		}
		
		if (!_moving)
			return;
		
		_currentSpeed = Lerps.DtLerp(_currentSpeed, speed, accelerationResistance);
		var segmentLength = (curSegment.to.Position - curSegment.from.Position).magnitude;
		// Sets the look-ahead span: up to half this fraction of a segment ahead is sampled,
		// averaged and eased into, which rounds off corners between segments.
		var deltaInProgress = _currentSpeed / speed;

		var p1 = PosAt(_progressAlongConnection);
		var p2 = PosAt(_progressAlongConnection + 0.25f * deltaInProgress);
		var p3 = PosAt(_progressAlongConnection + 0.50f * deltaInProgress);

		var newTarget = Lerps.DtLerp(_lastWorldPos, (p1 + p2 + p3) * 0.33333f, 0.8f);
		
		PlaceAtWorldPos(newTarget);
		
		var alpha = 1f;
		// On the last segment the icon stays opaque until progress reaches 0.6, then fades
		// linearly to 0 at 1; for example, 0.8 gives 0.5.
		if (_remainingPath.Count == 1)
			alpha = Mathf.InverseLerp(1f, 0.6f, _progressAlongConnection);
		iconText.alpha = alpha;
		
		// Dividing by segment length makes speed measured in world units per second, whatever the
		// segment length.
		_progressAlongConnection += Time.deltaTime * _currentSpeed / segmentLength;

		// Overflow past a segment end carries into the next segment; once the list is empty, the
		// next Update discards the view.
		while (_progressAlongConnection >= 1)
		{
			_progressAlongConnection--;
			
			if (_remainingPath.Count > 0)
				_remainingPath.PopFirst();
		}
	}

	private Vector3 PosAt(float progress)
	{
		var index = Mathf.FloorToInt(progress);
		// Samples beyond the last segment clamp to it, and Vector3.Lerp clamps the position to the
		// segment end.
		if (index > _remainingPath.Count - 1)
			index = _remainingPath.Count - 1;
		var inSegment = progress - index;
		
		var currentSegment = _remainingPath[index];
		var basePos = Vector3.Lerp(currentSegment.from.Position, currentSegment.to.Position, inSegment);
		// The offset is perpendicular in the XY plane and has the segment's length, so the arc
		// grows with distance. With curve 0.02, a 10-unit segment bows 0.2 units at its midpoint
		// and 0.02 at its ends.
		var offset = Vector3.Cross(currentSegment.to.Position - currentSegment.from.Position, Vector3.back);
		var offsetMagnitude = 0.1f + 0.9f * Mathf.Sin(inSegment * Mathf.PI);
		return basePos + offset * offsetMagnitude * curve;
	}

	private void PlaceAtWorldPos(Vector3 worldPos)
	{
		Vector2 vpPos = _camera.WorldToScreenPoint(worldPos); // get screen point
		Vector2 canvPos = _canvasT.InverseTransformPoint(vpPos); // transform into canvas space
		mainTransform.anchoredPosition = canvPos;
		_lastWorldPos = worldPos;
	}
}
