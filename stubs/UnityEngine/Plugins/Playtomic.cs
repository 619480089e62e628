// Stand-in for the Playtomic analytics plug-in: Log takes custom metrics and heatmap points and sends nothing.
namespace Playtomic
{
	public static class Log
	{
		public static void CustomMetric(string name) { }
		public static void CustomMetric(string name, string group) { }
		public static void CustomMetric(string name, string group, bool unique) { }

		public static void Heatmap(string metric, string heatmap, long x, long y) { }
	}
}
