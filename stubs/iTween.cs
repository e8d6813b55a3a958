// Stand-in for iTween: Hash and MoveTo only. Every caller moves local positions, so MoveTo moves localPosition; it moves
// in a straight line over the time (the ease type is accepted, not drawn) and ends exactly at the target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInQuad, easeOutQuad, easeOutCirc, easeInBack, easeOutBounce }

	/// <summary>Pairs of key and value; keys are read case-insensitively.</summary>
	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.StartCoroutine(tween.Move(args));
	}

	IEnumerator Move(Hashtable args)
	{
		Vector3 from = transform.localPosition;
		float Target(string key, float current) => args.ContainsKey(key) ? Convert.ToSingle(args[key]) : current;
		var to = new Vector3(Target("x", from.x), Target("y", from.y), Target("z", from.z));
		float time = Target("time", 1f);
		for (float elapsed = 0; elapsed < time; elapsed += Time.deltaTime)
		{
			float k = elapsed / time;
			transform.localPosition = new Vector3(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, from.z + (to.z - from.z) * k);
			yield return null;
		}
		transform.localPosition = to;
		Destroy(this);
	}
}
