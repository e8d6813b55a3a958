// Stand-in for 2D Toolkit (tk2d): only the members the game's scripts call. Nothing is drawn; a text mesh keeps the
// text it last committed, which is what the host prints as the screen.
using System;
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color;
	/// <summary>The text shown since the last Commit.</summary>
	public string shown { get; private set; } = "";
	public void Commit() => shown = text;
}

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color;
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite { }

public class tk2dSpriteAnimator : MonoBehaviour
{
	public string clipName;
	public void Play(string name) => clipName = name;
}

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName;

	/// <summary>A click: sends the message only while the item is active and its collider, where it has one, enabled.</summary>
	public void Click()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (gameObject.activeInHierarchy && (box == null || box.enabled) && sendMessageTarget != null)
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName);
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	public GameObject SendMessageTarget;
	public string SendMessageOnTextChangeMethodName;
	string text = "";

	public string Text
	{
		get => text;
		set
		{
			text = value;
			if (SendMessageTarget != null) SendMessageTarget.SendMessage(SendMessageOnTextChangeMethodName);
		}
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public float ContentLength;

	/// <summary>The extent of the rows under the child "Content", downwards from its top, plus the padding.</summary>
	public void CalculateContentLength(float padding)
	{
		float extent = 0;
		foreach (Transform row in transform.FindChild("Content")) extent = Math.Max(extent, -row.localPosition.y);
		ContentLength = extent + padding;
	}
}
