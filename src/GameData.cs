using System;

public class GameData {

	/// <summary>
	/// How long ago the time was, in its largest whole unit: "just now", "1 minute ago",
	/// "3 hours ago", "2 days ago", "5 months ago", "1 year ago".
	/// </summary>
	public static string RelativeDateTimeCount(DateTime dateTime) {
		TimeSpan ago = DateTime.Now - dateTime;
		if (ago.TotalMinutes < 1) {
			return "just now";
		}
		if (ago.TotalHours < 1) {
			return Count((int)ago.TotalMinutes, "minute");
		}
		if (ago.TotalDays < 1) {
			return Count((int)ago.TotalHours, "hour");
		}
		if (ago.TotalDays < 30) {
			return Count((int)ago.TotalDays, "day");
		}
		if (ago.TotalDays < 365) {
			return Count((int)(ago.TotalDays / 30), "month");
		}
		return Count((int)(ago.TotalDays / 365), "year");
	}

	private static string Count(int count, string unit) {
		return count + " " + unit + (count == 1 ? "" : "s") + " ago";
	}
}
