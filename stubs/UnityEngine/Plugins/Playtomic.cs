// Stand-in for the Playtomic analytics plug-in: Log records custom metrics and heatmap points in memory and sends nothing.
using System.Collections.Generic;

namespace Playtomic
{
	public static class Log
	{
		public static readonly List<string> Recorded = new List<string>();

		public static void CustomMetric(string name) { CustomMetric(name, null, false); }
		public static void CustomMetric(string name, string group) { CustomMetric(name, group, false); }

		public static void CustomMetric(string name, string group, bool unique)
		{
			string metric = "CustomMetric " + (group ?? string.Empty) + ": " + name;
			if (!unique || !Recorded.Contains(metric)) Recorded.Add(metric);
		}

		public static void Heatmap(string metric, string heatmap, long x, long y)
		{
			Recorded.Add("Heatmap " + heatmap + ": " + metric + " (" + x + ", " + y + ")");
		}
	}
}
