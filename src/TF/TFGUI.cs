/*
 * Shows colored, timed text lines through a singleton. AddTextU and AddTextE each start a
 * coroutine that adds a block to one of two lists and removes it after the duration. OnGUI draws
 * the update list first and the event list after it, 15 pixels apart.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace TF
{
[ExecuteInEditMode]
public class TFGUI : Singleton<TFGUI>
{
	public struct BlockOfText
	{
		public string text;
		public Color color;
	}
	List<BlockOfText> blockOfTextUpdates = new List<BlockOfText>();
	List<BlockOfText> blockOfTextEvents = new List<BlockOfText>();

	protected override void Awake()
	{
		base.Awake();
	}

	IEnumerator AddTextCoroutine(List<BlockOfText> texts, string text, Color color, float duration)
	{	
		BlockOfText block;
		block.text = text;
		block.color = color;
		texts.Add(block);
		// Real time since startup is used, so Time.timeScale and pausing don't change how long a
		// line stays up.
		float endTime = Time.realtimeSinceStartup + duration;
		while (Time.realtimeSinceStartup < endTime)
			yield return new WaitForEndOfFrame();
		// This extra frame wait keeps even a zero-duration line in the list for at least one OnGUI
		// pass.
		yield return new WaitForEndOfFrame();
		// Struct equality compares text and color, so of two identical lines the first match goes,
		// which looks the same on screen.
		texts.Remove(block);
	}

	public void AddTextU(string text, Color color, float duration = 0)
	{
		StartCoroutine(AddTextCoroutine(blockOfTextUpdates, text, color, duration));
	}

	public void AddTextE(string text, Color color, float duration = 0)
	{
		StartCoroutine(AddTextCoroutine(blockOfTextEvents, text, color, duration));
	}

    void OnGUI() 
    {
    	Rect rect = new Rect(20, 200, 1000, 100);

	    foreach (BlockOfText bot in blockOfTextUpdates)
	    {
	    	GUI.color = bot.color;
	    	GUI.Label(rect, bot.text);
	    	rect.y += 15;
		}

		foreach (BlockOfText bot in blockOfTextEvents)
	    {
	    	GUI.color = bot.color;
	    	GUI.Label(rect, bot.text);
			rect.y += 15;
		}
    }
}
}
