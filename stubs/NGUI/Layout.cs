// Stand-in for NGUI: grid layout, scroll views, centering, NGUITools and RealTime.
using System.Collections.Generic;
using UnityEngine;

// Lays out its children in cells, row by row (Horizontal) or column by column (Vertical),
// maxPerLine to a line (0: one line), skipping inactive children.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		for (int i = 0; i < list.Count; i++)
		{
			int line = maxPerLine > 0 ? i / maxPerLine : 0;
			int cell = maxPerLine > 0 ? i % maxPerLine : i;
			float z = list[i].localPosition.z;
			list[i].localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * cell, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * cell, z);
		}
	}
}

// Drag-scrolls its panel; there is no pointer here, so it only holds its enabled flag.
public class UIScrollView : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

// Sits on a grid inside a scroll view: CenterOn moves the scroll view so the child is at its centre.
public class UICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject;

	public void CenterOn(Transform target)
	{
		centeredObject = target.gameObject;
		Transform view = transform.parent;
		if (view != null) view.localPosition = -(transform.localPosition + target.localPosition);
	}
}

public static class NGUITools
{
	// NGUI keeps the sound volume in the player prefs under "Sound".
	public static float soundVolume
	{
		get { return PlayerPrefs.GetFloat("Sound", 1f); }
	}

	// A copy of the prefab (its layer kept) under the parent, at its origin with unit scale.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		return go;
	}
}

// Time that ignores Time.timeScale.
public static class RealTime
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
