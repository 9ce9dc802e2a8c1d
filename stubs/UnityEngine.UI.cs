// Stand-in for Unity's UI (UnityEngine.UI): only the members the project's code and the example call.
// Nothing is drawn; a cross-fade sets the alpha at once.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Image : Behaviour
	{
		public CanvasRenderer canvasRenderer = new CanvasRenderer();
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		internal override void Cloned() { onClick = new ButtonClickedEvent(); }

		public class ButtonClickedEvent
		{
			System.Action calls;
			public void AddListener(System.Action call) { calls += call; }
			public void Invoke() { calls?.Invoke(); }
		}
	}

	public class ScrollRect : Behaviour { }
}
