/*
 * Keeps a process-wide set of debug switches. In RELEASE app mode every query returns false, and
 * On, Off and Reverse do nothing. AllOff clears the set in any mode.
 */
using System.Collections.Generic;

namespace VelteRo
{
	public static class DebugFlag
	{
		public enum Type
		{
			FPS,
			CLOCK,
			CURSOR,
			DANCE_NO_COST,
			COOK_NO_COST,
			ORDER_NO_COST,
			BUTTON_VISIBLE,
			TUTORIAL_MODE,
		}

		/// <summary>
		/// Holds each enabled flag at most once, because On checks Contains before adding and
		/// Reverse only adds a flag that is absent.
		/// </summary>
		static List<Type> flags = new List<Type>();

		public static bool Value(Type type)
		{
			if(ConstData.appMode == ConstData.APP_MODE.RELEASE)
			{
				return false;
			}
			return flags.Contains(type);
		}
		
		public static void On(Type type)
		{
			if(ConstData.appMode == ConstData.APP_MODE.RELEASE)
			{
				return;
			}
			if (!flags.Contains(type))
			{
				flags.Add(type);
			}
		}
		public static void Off(Type type)
		{
			if(ConstData.appMode == ConstData.APP_MODE.RELEASE)
			{
				return;
			}
			flags.Remove(type);
		}
		public static void Reverse(Type type)
		{
			if(ConstData.appMode == ConstData.APP_MODE.RELEASE)
			{
				return;
			}
			if (flags.Contains(type))
			{
				flags.Remove(type);
			}
			else
			{
				flags.Add(type);
			}
		}

		public static void AllOff()
		{
			flags.Clear();
		}
	}
}
