// Stand-in for Google Analytics V4 (GoogleAnalyticsV4, EventHitBuilder): logs each event hit instead of sending it.
using System;

public class GoogleAnalyticsV4 {
	/// <summary>
	/// This is never null in this stub, while in the plugin it is set only when the scene's
	/// GoogleAnalyticsV4 component awakes.
	/// </summary>
	public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	public void LogEvent(EventHitBuilder builder) {
		Console.WriteLine("[GoogleAnalytics] event " + builder.category + "/" + builder.action + "/" + builder.label + (builder.value.HasValue ? " value " + builder.value : ""));
	}
}

public class EventHitBuilder {
	internal string category, action, label;
	internal long? value;

	public EventHitBuilder SetEventCategory(string eventCategory) {
		category = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction) {
		action = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel) {
		label = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue) {
		value = eventValue;
		return this;
	}
}
