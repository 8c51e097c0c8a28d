/*
 * Wraps a DateTime with parsing, second-based arithmetic, comparisons and fixed-format text. The
 * parameterless constructor builds "now" from the shared static baseDateTime plus
 * Util.StartupTime() seconds. baseDateTime starts as UTC shifted by TIMEZONE_JP, and SetBaseTime
 * re-anchors it to a server time string. The + and - operators return new instances and leave
 * their operand unchanged.
 */
using System;

namespace VelteRo
{
	public class Date
	{
		// 一分あたりの秒数
		public static readonly int MINUTE = 60;
		// 一時間あたりの秒数
		public static readonly int HOUR = MINUTE * 60;
		// 一日あたりの秒数
		public static readonly int DAY = HOUR * 24;
		// 一ヶ月あたりの秒数
		public static readonly int MONTH = DAY * 30;
		// 一年あたりの秒数
		public static readonly int YEAR = DAY * 365;
		// 1 秒
		public static readonly int NANO_SEC = 10000000;
		// 日本のタイムスタンプ
		public static readonly int TIMEZONE_JP = HOUR * 9;

		public static DateTime baseDateTime = DateTime.UtcNow.AddSeconds(TIMEZONE_JP);
		public DateTime datetime;

		public Date()
		{
			datetime = baseDateTime.AddSeconds(Util.StartupTime());
		}
		
		public Date(string str)
		{
			Parse(str);
		}
		
		public Date(DateTime _dateTime)
		{
			datetime = _dateTime;
		}
		
		/// <summary>
		/// Sets the base time.
		/// </summary>
		/// <param name='server_time'>
		/// サーバータイム 2014/06/07 12:07:24
		/// </param>
		public static void SetBaseTime(string server_time)
		{
			// Subtracting the current Util.StartupTime() means a later new Date() gives the parsed
			// server time moved on by however much Util.StartupTime() has grown since this call.
			baseDateTime = new Date(server_time).datetime.AddSeconds(-Util.StartupTime());
		}
		
		/// <summary>
		/// ストリングの日付から生成
		/// 与えられたdateがnullの場合はもちろん、"" や "0"であってもnullを返す
		/// </summary>
		/// <returns>The or null.</returns>
		/// <param name="date">Date.</param>
		public static Date DateOrNull(string date)
		{
			// 日付でなければnullを返す
			if (date == null || string.Empty == date || "0" == date) {
				return null;
			}
			return new Date(date);
		}
		
		public Date Copy(Date date)
		{
			// The current time computed by new Date() is overwritten at once, and Copy reads only
			// its argument, never its own instance.
			Date ret = new Date();       
			ret.datetime = date.datetime;
			return ret;
		}
		
		public Date Parse(string str)
		{
			int y = 2000;
			int m = 1;
			int d = 1;
			int h = 0;
			int min = 0;
			int s = 0;
			
			// Fields are read at fixed offsets without checking separators: year 0–3, month 5–6,
			// day 8–9, hour 11–12, minute 14–15 and second 17–18. A 16-character string sets hour
			// and minute but leaves seconds at 0. Anything shorter than 10 characters gives
			// midnight on 1 January 2000.
			if (10 <= str.Length) {
				y = Util.ParseInt(str.Substring(0, 4));
				m = Util.ParseInt(str.Substring(5, 2));
				d = Util.ParseInt(str.Substring(8, 2));
			}
			if (16 <= str.Length) {
				h = Util.ParseInt(str.Substring(11, 2));
				min = Util.ParseInt(str.Substring(14, 2));
			}
			if (19 <= str.Length) {
				s = Util.ParseInt(str.Substring(17, 2));
			}
			// Out-of-range parts such as month 13 make the DateTime constructor throw
			// ArgumentOutOfRangeException.
			datetime = new DateTime(y, m, d, h, min, s);
			return this;
		}
		
		/// <summary>
		/// 日の最後に設定。
		/// </summary>
		/// <returns>The day.</returns>
		public Date EndDay()
		{
			// Tick zero of DateTime is a midnight, so removing the remainder modulo DAY lands on
			// the start of the day. Adding DAY - 1 then gives 23:59:59, so 10:30:15 becomes
			// 23:59:59 on the same day, and any fraction of a second is dropped.
			Int64 total_sec = datetime.Ticks / NANO_SEC;
			total_sec -= total_sec % DAY;
			total_sec += DAY - 1;
			datetime = new DateTime(total_sec * NANO_SEC);
			return this;
		}
		
		public long Tick()
		{
			return datetime.Ticks;
		}
		
		public long TickSecond()
		{
			return datetime.Ticks / NANO_SEC;
		}
		
		public static bool operator <(Date lhs, Date rhs)
		{
			// Both operands must be non-null here, since only Equal checks for null.
			return lhs.datetime.Ticks < rhs.datetime.Ticks;
		}
		
		public static bool operator >(Date lhs, Date rhs)
		{
			return lhs.datetime.Ticks > rhs.datetime.Ticks;
		}
		
		public static bool operator <=(Date lhs, Date rhs)
		{
			return (lhs < rhs) || Equal(lhs, rhs);
		}
		
		public static bool operator >=(Date lhs, Date rhs)
		{
			return (lhs > rhs) || Equal(lhs, rhs);
		}
		
		public static bool Equal(Date lhs, Date rhs)
		{
			if (lhs == null) {
				return (null == rhs);
			}
			if (rhs == null) {
				return false;
			}
			return (lhs.datetime.Ticks == rhs.datetime.Ticks);
		}
		
		/// <summary>
		/// 足したDate。クロス防止にnewしてる
		/// </summary>
		/// <param name="lhs">Lhs.</param>
		/// <param name="sec">Sec.</param>
		public static Date operator +(Date lhs, int sec)
		{
			Date ret = lhs.Copy(lhs);
			ret.datetime = ret.datetime.AddSeconds(sec);
			return ret;
		}
		
		/// <summary>
		/// 引いたDate。クロス防止にnewしてる
		/// </summary>
		/// <param name="lhs">Lhs.</param>
		/// <param name="sec">Sec.</param>
		public static Date operator -(Date lhs, int sec)
		{
			Date ret = lhs.Copy(lhs);
			ret.datetime = ret.datetime.AddSeconds(-sec);
			return ret;
		}
		
		/// <summary>
		/// 秒数を返却 this（left）- value(right)
		/// </summary>
		/// <returns>The second.</returns>
		public int SubSecond(Date value)
		{
			// The tick difference is truncated toward zero, so 1.5 s gives 1 and -1.5 s gives -1.
			long sub = this.datetime.Ticks - value.datetime.Ticks;
			return (int)(sub / NANO_SEC);
		}
		
		public override string ToString()
		{
			// The hour is space-padded to two characters by {3,2}, unlike the zero-padded fields.
			return string.Format("{0:0000}/{1:00}/{2:00} {3,2}:{4:00}:{5:00}",
			                     datetime.Year, datetime.Month, datetime.Day,
			                     datetime.Hour, datetime.Minute, datetime.Second);
		}
		
		public string ToDayString()
		{
			return string.Format("{0:0000}/{1:00}/{2:00}",
			                     datetime.Year, datetime.Month, datetime.Day);
		}
		
		public string ToHourString()
		{
			return string.Format("{0}:{1:00}:{2:00}",
			                     datetime.Hour, datetime.Minute, datetime.Second);
		}
		
		public string ToMDhmString()
		{
			return string.Format("{0:00}/{1:00} {2,2}:{3:00}",
			                     datetime.Month, datetime.Day,
			                     datetime.Hour, datetime.Minute);
		}
		
		public int ToDayInt()
		{
			// Packs the date as decimal digits, so year 2000, month 3 and day 4 give 20000304.
			return datetime.Year * 10000 + datetime.Month * 100 + datetime.Day;
		}
		
		public int ToHourInt()
		{
			return datetime.Hour * 10000 + datetime.Minute * 100 + datetime.Second;
		}

		public int Year { get{ return datetime.Year; } }

		public int Month { get{ return datetime.Month; } }

		public int Day { get{ return datetime.Day; } }

		public int Hour { get{ return datetime.Hour; } }

		public int Minute { get{ return datetime.Minute; } }
		
		public int Second { get{ return datetime.Second; } }
		
		/// <summary>
		/// 曜日 1:月〜7:日
		/// </summary>
		/// <value>The week.</value>
		public int Week { 
			get{ 
				switch(datetime.DayOfWeek) {
				case DayOfWeek.Sunday: return 7;
				case DayOfWeek.Monday: return 1;
				case DayOfWeek.Tuesday: return 2;
				case DayOfWeek.Wednesday: return 3;
				case DayOfWeek.Thursday: return 4;
				case DayOfWeek.Friday: return 5;
				case DayOfWeek.Saturday: return 6;
				}
				// Not reached for any of the seven defined DayOfWeek values.
				return 0;
			} }
	}
}
