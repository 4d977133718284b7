// Stand-in for NGUI, the UI kit GameManger uses: sprites, labels and tweens.
// Not NGUI: a sprite holds its name and fill, a label its text; a tween, once played, runs for its
// duration in real time and then disables itself. Only TweenPosition and TweenScale move anything.
using System;
using UnityEngine;

public class UISprite : Component {
	public string spriteName;
	public float fillAmount = 1f;
}

public class UILabel : Component {
	public string text;
}

public class UITweener : MonoBehaviour {
	public float duration = 0.3f;
	float factor;

	public UITweener () {
		enabled = false;
	}

	public void PlayForward () {
		enabled = true;
	}

	public void ResetToBeginning () {
		factor = 0f;
		Sample (0f);
	}

	protected virtual void Sample (float factor) {
	}

	protected void Update () {
		factor = Math.Min (factor + Time.unscaledDeltaTime / duration, 1f);
		Sample (factor);
		if (factor >= 1f) {
			enabled = false;
		}
	}
}

public class TweenAlpha : UITweener {
}

public class TweenRotation : UITweener {
}

public class TweenPosition : UITweener {
	public Vector3 from, to;

	protected override void Sample (float factor) {
		transform.localPosition = Vector3.Lerp (from, to, factor);
	}
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one, to = Vector3.one;

	protected override void Sample (float factor) {
		transform.localScale = Vector3.Lerp (from, to, factor);
	}
}
