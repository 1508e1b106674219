// Touch gestures: the camera's TouchInputController turns the frames' touches into clicks, drags and pinches.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The frame loop and Input are statics: run with the other tests that use them.
	[Collection("Game")]
	public class TouchInputTests
	{
		static void Frame(params Vector2[] fingers)
		{
			var touches = new List<Touch>();
			foreach (var p in fingers) touches.Add(new Touch { fingerId = touches.Count, position = p });
			Input.SetTouches(touches.ToArray());
			EngineLoop.Step();
		}

		[Fact]
		public void TapsClickAndDoubleClickWhileDragAndPinchDoNot()
		{
			var go = new GameObject("TouchInputTests");
			var touch = go.AddComponent<SyvoTra.TouchInputController>();
			var events = new List<string>();
			touch.OnInputClick += (p, dbl) => events.Add(dbl ? "double" : "click");
			touch.OnDragStart += p => events.Add("drag");
			touch.OnDragStop += (p, m) => events.Add("dragstop");
			touch.OnPinchStart += (c, d) => events.Add("pinch");
			touch.OnPinchUpdate += (c, d, d0) => events.Add("zoom " + d / d0);
			touch.OnPinchStop += () => events.Add("pinchstop");
			var a = new Vector2(500, 500);

			Frame(a); Frame(); Frame(a); Frame();
			Frame(a); Frame(a + new Vector2(100, 0)); Frame();
			Frame(a, a + new Vector2(100, 0)); Frame(a, a + new Vector2(200, 0)); Frame();

			Assert.Equal(new[] { "click", "double", "drag", "dragstop", "pinch", "zoom 2", "pinchstop" }, events);
			Object.Destroy(go);
		}
	}
}
