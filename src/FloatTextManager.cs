/*
 * Spawns short-lived labels that rise and fade above world points or at the mouse, then returns
 * them to object pools. World text requests are culled by view and a cap, queued, and then started
 * a limited number per frame in Update, each after its own delay. Mouse text skips the queue.
 * currentFloats counts text bubbles from the moment their delay starts until their tween finishes,
 * and pendingFloats counts those still waiting on their delay, so OnDisable can subtract them when
 * their coroutines die with the object. Floating models are neither queued nor counted.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class FloatTextManager : UIObject
{
	public ObjectPoolContainer textPool;
	private ObjectPoolContainer modelPool;

	private Color normalColor;
	private Color positiveColor;
	private Color negativeColor;

	private float squareMaxSoundDistance;

	public int currentFloats;
	private int pendingFloats;

	public override void CreateUI()
	{
		Anchor(AnchorPresets.MiddleCenter, false).Pivot(AnchorPresets.MiddleCenter);
		//Pool floating text objects ensures we're not destroying and recreating these constantly. Now we're only reusing the same few.
		Add(out textPool).SetCreateMethod(CreateFloatText).SetHideDontMove().Finish();
		Add(out modelPool).SetCreateMethod(CreateFloatModel).Finish();

		// The distance is stored squared so the later check can compare against sqrMagnitude
		// without taking a square root.
		squareMaxSoundDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance * SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
	}

	public override void Style()
	{
	}

	protected override void OnDisable()
	{
		// Delayed bubbles whose coroutines stop with the object never start, so release their count.
		currentFloats -= pendingFloats;
		// The pending count goes back to zero after it is subtracted, so a later disable does not
		// subtract the same bubbles a second time.
		pendingFloats = 0;
		base.OnDisable();
	}

	private void Update()
	{
		//Dequeue some number (Parameters) per frame
		for (int i = Parameters.values.floatBubblesPerFrame; floatsToCreate.Count > 0 && i > 0; i--)
		{
			// Each frame starts at most floatBubblesPerFrame queued requests, so with a limit of 3
			// and 10 requests queued, the queue takes 4 frames to empty.
			var data = floatsToCreate.Dequeue();

			// A bubble is counted before its delay runs, so bubbles that are still waiting already
			// count toward maxFloatBubbles.
			currentFloats++;
			pendingFloats++;
			StartCoroutine(Utility.DoWithDelay(data.delay, () =>
			{
				pendingFloats--;
				var text = textPool.GetInstance<FloatText>();

				// A null posNeg gives the normal colour, true gives the positive colour and false
				// the negative colour.
				if (data.posNeg == null)
				{
					text.Color(normalColor);
				}
				else
				{
					text.Color((bool)data.posNeg ? positiveColor : negativeColor);
				}

				text.Text(data.text);
				text.transform.position = data.where + new Vector3(0, 1.5f, 0);
				FadeUpText(text, data.speed, data.goLong);
				if(data.soundId is string sid) {
					// Sound plays only when the point lies within the default max distance of the
					// camera's listener, using the squared distance worked out in CreateUI.
					if((data.where - SingletonPrefab<Backbone>.instance.worldCamera.cameraListener.transform.position).sqrMagnitude <= squareMaxSoundDistance) {
						SingletonPrefab<Backbone>.instance.soundManager.PlaySoundAtSource(SoundData.Create(sid).Type("atmosphereVolume"), text.audioSource);
					}
				}
			}));
		}
	}

	public FloatText CreateFloatText()
	{
		UIKit.OpenStyle(StyleSheet.Global);
		UIKit.OpenStyle(StyleSheet.FloatText);
		var text = Add<FloatText>();
		text.Alignment(TextAlignmentOptions.Center).DontScale().Finish();
		// The three colours are read from the FloatText style while it is open, so they are set
		// before the pool hands out its first text.
		normalColor = style.fontColorBlock.normalColor;
		positiveColor = style.fontColorBlock.highlightedColor;
		negativeColor = style.fontColorBlock.pressedColor;
		UIKit.CloseStyle();
		UIKit.CloseStyle();
		return text;
	}

	private ModelWrapper CreateFloatModel()
	{
		var model = modelPool.Add<ModelWrapper>();
		model.Width(1).Height(1, false).Pivot(AnchorPresets.BottomLeft).Finish();
		model.rectTransform.localScale = Vector3.one * 0.6f;
		return model;
	}

	public void FloatText(string text, Vector3 where, float delay = 0, bool? posNeg = null, float speed = 1f, bool goLong = false, string soundId = null)
	{
		// Requests that are out of view or arrive while the manager is inactive are dropped
		// silently.
		if (!gameObject.activeInHierarchy || !SingletonPrefab<Backbone>.instance.worldCamera.IsInView(where)) return;//Its our only line of defence!!!#OBJECTSCULLINGHERE
		// The cap is compared with currentFloats, which only grows once a queued request is
		// started in Update.
		if (currentFloats < Parameters.values.maxFloatBubbles) {
			FloatData floatData = new FloatData{text = text, where = where, delay = delay, posNeg = posNeg, speed = speed, goLong = goLong, soundId = soundId};
			floatsToCreate.Enqueue(floatData);
		}
	}

	internal void FloatModel(string preString, ObjectSpec objectSpec, Vector3 where, float delay = 0, float speed = 1f)
	{
		if (!gameObject.activeInHierarchy || !SingletonPrefab<Backbone>.instance.worldCamera.IsInView(where)) return;//Its our only line of defence!!!#OBJECTSCULLINGHERE
		StartCoroutine(Utility.DoWithDelay(delay, () => {
			var text = modelPool.GetInstance<ModelWrapper>();
			text.Model(objectSpec.id);
			// The pooled model is reparented under this manager each time before it is placed in
			// world space.
			text.GetRectTransform().SetParent(transform, false);
			text.transform.position = where + new Vector3(0, 1.5f, 0);
			FadeUpModel(text, speed);
		}));
	}

	public void FloatTextAtMouse(string text, float delay = 0, bool? posNeg = null, float speed = 1f)
	{
		if (!gameObject.activeInHierarchy) return;
		if (currentFloats >= Parameters.values.maxFloatBubbles) return;

		currentFloats++;
		pendingFloats++;
		StartCoroutine(Utility.DoWithDelay(delay, () =>
		{
			pendingFloats--;
			var textObj = textPool.GetInstance<TextWrapper>();

			if (posNeg == null)
			{
				textObj.Color(normalColor);
			}
			else
			{
				textObj.Color((bool)posNeg ? positiveColor : negativeColor);
			}

			textObj.Text(text);
			Vector2 pos = Input.mousePosition;
			// Mouse y is shifted down by the screen height, so y 200 on a 1080-pixel screen
			// becomes -880.
			pos.y -= UIKit.screenHeight;
			textObj.rectTransform.anchoredPosition = pos;
			// The base size of 24 is scaled by screen height in the same way as the rest of the
			// UI.
			textObj.text.fontSize = UIKit.ScaleYDimension(24);
			FadeUp2D(textObj, speed);
		}));
	}

	/// <summary>
	/// These configs are shared by all labels and move each one relative to where it starts: 1.2
	/// units up, 3.6 for the long version, and 100 UI units for the 2D text. FadeOut lowers alpha
	/// by 1 relative to its start.
	/// </summary>
	private static GoTweenConfig MoveUp = new GoTweenConfig().position(new Vector3(0, 1.2f, 0), true).setEaseType(GoEaseType.QuadIn);
	private static GoTweenConfig MoveUpLong = new GoTweenConfig().position(new Vector3(0, 3.6f, 0), true).setEaseType(GoEaseType.QuadIn);
	private static GoTweenConfig MoveUp2D = new GoTweenConfig().vector2Prop("anchoredPosition", new Vector3(0, 100, 0), true).setEaseType(GoEaseType.QuadIn);
	private static GoTweenConfig FadeOut = new GoTweenConfig().colorProp("color", new Color(0, 0, 0, -1), true).setEaseType(GoEaseType.QuadIn);

	private void FadeUpText(TextWrapper text, float speed, bool goLong = false)
	{
		// MoveTo only supports globalspace so I opted to use localspace to avoid unnecessary updates
		var t = Go.to(text.transform, 0.45f / speed, goLong?MoveUpLong:MoveUp);
		t.setOnUpdateHandler((tw) =>
		{
			// Copying the camera's rotation on every tween step keeps the label facing the viewer
			// while it rises.
			text.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
		});
		t.setOnCompleteHandler((tw) =>
		{
			// The slot is released only when the rise ends. Colour is reset to opaque white
			// because the fade has driven alpha to zero, and a reused text would otherwise stay
			// invisible.
			currentFloats--;
			textPool.ReturnToPool(text);
			text.Color(new Color(1, 1, 1, 1));
		});

		Go.to(text.text, 0.4f / speed, FadeOut);//Faster's better
	}

	private void FadeUpModel(ModelWrapper model, float speed)
	{
		var t = Go.to(model.transform, 0.45f / speed, MoveUp);
		t.setOnUpdateHandler((tw) =>
		{
			model.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
		});
		t.setOnCompleteHandler((tw) =>
		{
			// Models are returned to their pool without touching currentFloats, since they were
			// never counted.
			modelPool.ReturnToPool(model);
		});
	}

	private void FadeUp2D(TextWrapper text, float speed)
	{
		Go.to(text.rectTransform, 0.45f / speed, MoveUp2D).setOnCompleteHandler((tw) => {
			currentFloats--;
			textPool.ReturnToPool(text);
			text.Color(new Color(1, 1, 1, 1));
		});

		Go.to(text.text, 0.4f / speed, FadeOut);//Faster's better
	}

	public class FloatData {
		public string text;
		public Vector3 where;
		public float delay;
		public bool? posNeg;
		public float speed = 1;
		public bool goLong;
		public string soundId;
	}
	/// <summary>
	/// FloatText fills this queue and Update drains it.
	/// </summary>
	private Queue<FloatData> floatsToCreate = new Queue<FloatData>();
}
