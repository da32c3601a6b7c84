/*
 * Keeps every live BlockLayer in a static list in creation order. Show instantiates a layer prefab
 * by name, and Remove destroys the newest layer, with an optional delay. isAdBlockShow stops a
 * second copy of the prefab called BlockLayer from being shown.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.EventSystems;

public class BlockLayer : MonoBehaviour
{
	static List<BlockLayer> blocks = new List<BlockLayer> ();
	static bool isAdBlockShow = false;
	public bool isAdBlock = false;

	void Awake()
	{
		blocks.Add (this);
	}

	void OnDestroy()
	{
		if (blocks.Remove (this) && isAdBlock)
			isAdBlockShow = false;
	}


	public static void Show(string name = "BlockLayer2")
	{
		if (name == "BlockLayer") 
		{
			if (isAdBlockShow)
				return;
			isAdBlockShow = true;
		}
		BlockLayer.Instantiate (Resources.Load<BlockLayer> (name));
	}


    public static void Remove(float delay = 0f)
    {
		if (blocks.Count > 0) {
			BlockLayer cur = blocks[blocks.Count-1];
			blocks.RemoveAt (blocks.Count - 1);
			if (cur.isAdBlock) 
			{
				isAdBlockShow = false;
			}
			if (delay > 0f) {
				Destroy (cur.gameObject, delay);
			} else {
				Destroy (cur.gameObject);
			}
		}
    }
}
