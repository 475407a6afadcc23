using System;

namespace Norrivio.Chargers.BackendCommon
{
	/// <summary>
	/// Epochtime values are seconds since 1970-01-01 UTC; DateTime values are local time.
	/// </summary>
	public static class Epochtime
	{
		public static long ToEpochtime(this DateTime dateTime)
		{
			return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
		}

		public static DateTime? ToDateTime(long? epochtime)
		{
			return epochtime == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds((long)epochtime).LocalDateTime;
		}
	}
}
