using System;
using System.Threading;

namespace TaldeLia.ThreadSafe
{
	public class Epoch
	{
		/// <summary>
		/// Thread-safe setter with timeout for updating the epoch seconds.
		/// </summary>
		public bool TrySetEpochSeconds(long seconds)
		{
			// Gives up after timeoutMilliseconds instead of blocking; the caller must check the
			// result.
			if (lockSlim.TryEnterWriteLock(timeoutMilliseconds))
			{
				try
				{
					lastEpochSeconds = seconds;
					return true;
				}
				finally
				{
					lockSlim.ExitWriteLock();
				}
			}
			else
			{
				Console.WriteLine("Failed to set epoch: Timed out acquiring write lock.");
				return false;
			}
		}

		/// <summary>
		/// Thread-safe method to update the epoch to the current time (in seconds since the Unix epoch).
		/// </summary>
		public void UpdateEpochToCurrentTime()
		{
			// The time is read before the lock is taken, so waiting for the lock does not shift
			// the value.
			var currentEpoch = (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
			lockSlim.EnterWriteLock(); // Acquire write lock to update the value
			try
			{
				lastEpochSeconds = currentEpoch;
			}
			finally
			{
				lockSlim.ExitWriteLock();
			}
		}

		/// <summary>
		/// Thread-safe method to retrieve the duration in seconds from the last epoch.
		/// </summary>
		public long GetDurationSinceLastEpoch()
		{
			lockSlim.EnterReadLock(); // Acquire read lock to ensure consistency when reading
			try
			{
				var currentEpoch = (DateTime.UtcNow - UnixEpoch).TotalSeconds;
				// Fractions are truncated before subtracting, so the result is whole seconds and
				// is zero or more after an update.
				return (long)currentEpoch - lastEpochSeconds;
			}
			finally
			{
				lockSlim.ExitReadLock();
			}
		}

		/// <summary>
		/// Get duration time from provided epoch time, e.g. time since something started
		/// </summary>
		/// <param name="epochSeconds"></param>
		/// <returns>Duration formatted as hh:mm:ss, or an empty string</returns>
		public string GetDurationFromEpoch(long epochSeconds)
		{
			string timeDisplay = "";
			// Zero or a negative value means no start time, so an empty string is returned.
			if (epochSeconds > 0)
			{
				lockSlim.EnterReadLock();
				try
				{
					long currentEpochSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					// Whole hours are shown, days included: 90061 seconds shows as 25:01:01. A start
					// time in the future gives negative parts.
					TimeSpan duration = TimeSpan.FromSeconds(currentEpochSeconds - epochSeconds);
					timeDisplay = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)duration.TotalHours, duration.Minutes, duration.Seconds);
				}
				finally
				{
					lockSlim.ExitReadLock();
				}
			}
			return timeDisplay;
		}

		#region Private Variables
		private readonly ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim();
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private long lastEpochSeconds = 0;
		private static int timeoutMilliseconds = 5000;  // 5 seconds timeout for lock acquisition
		#endregion
	}
}
