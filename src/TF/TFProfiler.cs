/*
 * Times named code sections and shows the results on screen. Begin and End add time and a call
 * count to a per-name Block, created on its first Begin. Update rolls each block's totals into its
 * last fields about once a second and clears them. OnGUI prints one line per block from those last
 * values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace TF
{
[ExecuteInEditMode]
public class TFProfiler : Singleton<TFProfiler>
{
	public class Block
	{
        public string name;
        public int iterations;
        public float startTime = 0;
        public float totalTime = 0;

        public float lastTotalTime = 0;
        public int lastIterations = 0;
        private bool begun;

        public Block(string name)
        {
        	this.name = name;
        }

        public void Begin()
        {
        	startTime = Time.realtimeSinceStartup;
        	begun = true;
        }

        public void End()
        {
        	// Each Begin overwrites startTime, so a second Begin before End counts only the later
        	// span.
        	totalTime += Time.realtimeSinceStartup - startTime;
        	++iterations;
        	begun = false;
        }

        public void Update()
        {
        	lastTotalTime = this.totalTime;
        	lastIterations = this.iterations;
        	totalTime = 0;
        	iterations = 0;
        }

		public void BuildString(StringBuilder strBuilder)
		{
			// Clearing first lets the one shared builder be reused for every block.
			strBuilder.Length = 0;
			// Average ms is 1000*total/iterations and percent is 100*total, i.e. share of the
			// one-second window: 0.05 s over 10 calls prints "5.000ms 5.00% (10)".
			if (lastIterations > 0)
				strBuilder.AppendFormat("{0}: {1:f3}ms {3:f2}% ({2})", name, 1000.0f * lastTotalTime / lastIterations, lastIterations, 100.0f*lastTotalTime);
			else
				strBuilder.AppendFormat("{0}: ({1})", name, lastIterations);
		}
	}

    Dictionary<string, Block> blocks = new Dictionary<string, Block>();

    /// <summary>
    /// Calls, argument evaluation included, are dropped at compile time unless the caller defines
    /// TFPROFILING.
    /// </summary>
    [Conditional("TFPROFILING")]
    public void Begin(string name)
	{
		Block block;
		blocks.TryGetValue(name, out block);
		if (block == null)
		{
			block = new Block(name);
			blocks.Add(name, block);
		}
		block.Begin();
	}

    [Conditional("TFPROFILING")]
    public void End(string name)
	{
		Block block;
		blocks.TryGetValue(name, out block);
		// A name must have had a Begin first; otherwise block is null and End throws
		// NullReferenceException.
		block.End();
    }

	float lastUpdateTime;
	StringBuilder strBuilder = new StringBuilder();

	void Update()
	{
		// Blocks roll over once a second, so BuildString's percent is of one second.
		if (Time.realtimeSinceStartup - lastUpdateTime < 1)
			return;
		lastUpdateTime = Time.realtimeSinceStartup;
		foreach (Block block in blocks.Values)
			block.Update();
	}

	void OnGUI()
	{
		Rect rect = new Rect(20, 20, 1000, 100);
		foreach (Block block in blocks.Values)
		{
			block.BuildString(strBuilder);
			GUI.Label(rect, strBuilder.ToString());
			rect.y += 15;
		}
	}
}
}
