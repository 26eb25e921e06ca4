using System;
using TMPro;
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using DG.Tweening;
using Slipways.General.Templates;

namespace Slipways.General.UI.Views;

/// <summary>
/// A text that animates its changes if they are numeric.
/// </summary>
public class VPropValue: View<IModel>
{
	/// <summary>
	/// Events about the view.
	/// </summary>
	public static class Events
	{
		/// <summary>
		/// Raised when the content of the displayed string are updated.
		/// </summary>
		public static readonly Event<VPropValue> DisplayedValueChanged = new("DisplayedValueChanged");
	}
	
	/// <summary>
	/// In which direction the text should move 
	/// </summary>
	public Vector2 animationDirection = Vector2.zero;
	
	/// <summary>
	/// The length of the animation.
	/// </summary>
	public float animationTime = 0.1f;
	
	/// <summary>
	/// The text object in which to display the results.
	/// </summary>
	public TextMeshProUGUI text;

	private Func<object> _getterFn;
	private Func<object, string> _displayFn;
	private Latch<object> _lastValue = (object)null;
	private Latch<string> _lastString = (string)null;
	private Vector2 _neutralPosition;
	private Templater _templater;


	///<inheritdoc/>
	protected override void OnInitialize()
	{
		Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		_templater = Services.Get<Templating>().Templater();
		_neutralPosition = text.GetComponent<RectTransform>().anchoredPosition;
		UpdateView();
	}
	
	/// <summary>
	/// Configures the display logic from outside.
	/// </summary>
	/// <param name="getterFn">The function that takes the relevant object from World,
	/// such as <c>() => World.Only&lt;Time&gt;().MonthsUntilEndOfTurn</c></param>
	/// <param name="displayFn">The function that converts the result of the previous function into a String to display,
	/// such as <c>count => $"{count} Months"</c></param>
	public void Configure(Func<object> getterFn, Func<object, string> displayFn)
	{
		_getterFn = getterFn;
		_displayFn = displayFn;
		// Seeds both latches so the first UpdateView after configuring does not treat the current
		// value as a change.
		_lastValue.Value = _getterFn();
		_lastString.Value = _displayFn(_getterFn());
		ChangeText();
	}
	
	private static string DefaultConversion(object obj)
	{
		return obj.ToString();
	}

	private void UpdateView()
	{
		// Until Configure runs there is nothing to display, so model changes before that are
		// ignored.
		if (_getterFn is null) return;
		
		var prevValue = _lastValue.Value;
		object currentValue = _getterFn();
		var currentString = _displayFn(currentValue);
		bool shouldAnimate = _lastValue.WasNot(currentValue);
		// A changed display string also animates even when the raw value compares equal.
		if(_lastString.WasNot(currentString)) shouldAnimate = true;
		
		if(!shouldAnimate) return;

		// Gives -1, 0 or 1 for the slide direction; values that are not comparable to each other
		// make Compare throw.
		int direction = System.Collections.Comparer.Default.Compare(currentValue, prevValue);
		AnimateChange(direction);
	}

	private void ChangeText()
	{
		string displayed;
		try
		{
			displayed = _displayFn(_getterFn());
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
			displayed = "[ERROR]";
		}
		_templater.InjectValues(text, displayed);
		
		Trigger(Events.DisplayedValueChanged, this);
	}

	private void AnimateChange(int direction)
	{
		// A near-zero direction means no movement, so the text is swapped instantly.
		if (animationDirection.sqrMagnitude < .01f)
		{
			ChangeText();
			return;
		}
		var textTR = text.GetComponent<RectTransform>();
		
		// The text leaves toward the change direction and re-enters from the opposite side.
		// Example: direction (0,10) with an increase leaves up 10 and comes back from 10 below.
		Vector2 to = _neutralPosition + animationDirection * direction;
		Vector2 inPosition = _neutralPosition - animationDirection * direction;
		var quicklyGoAway = DOTween.To(() => textTR.anchoredPosition, v => textTR.anchoredPosition = v, to,
				animationTime)
			.SetEase(Ease.OutCirc);
		var goBackSmoothly = DOTween.To(() => textTR.anchoredPosition, v => textTR.anchoredPosition = v, _neutralPosition,
				animationTime)
			.SetEase(Tweening.OutOvershoot(0.2f));

		DOTween.Sequence()
			.Append(quicklyGoAway)
			.AppendCallback(() =>
			{
				// The text is swapped at the midpoint, when the old value has moved out of its
				// neutral spot.
				ChangeText();
				textTR.anchoredPosition = inPosition;
			})
			.Append(goBackSmoothly);
	}
}
