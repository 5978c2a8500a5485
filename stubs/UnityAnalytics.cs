// Stand-in for Unity Analytics: custom events are printed instead of sent.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics {
	public static class UnityAnalytics {
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Debug.Log("Analytics event: " + customEventName);
			return AnalyticsResult.Ok;
		}
	}
}
