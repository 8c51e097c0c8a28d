/*
 * Runs a one-time check of wrapper types from the imported namespace when Unity calls Start on
 * this component. For each of sbyte, short, int, long and string there is an SO type and a DO
 * type. Each one is built with a starting value, read, set to a new value, read, set to another
 * value, and read again. The numeric cases use the type's maximum and then its minimum, and the
 * string cases use fixed sentences. Every read goes only to the Unity console.
 */
using UnityEngine;

using Norterix.YT.Obfuscation;

namespace Norterix.Test06
{
	public class Manager : MonoBehaviour
	{
		/// <summary>
		/// Unity calls Start once, and an exception from any wrapper ends this method there, so the
		/// cases after it are not logged.
		/// </summary>
		void Start ()
		{
			// Securityクラスサンプル

			// SOSbyte
			SOSbyte sosbyte = new SOSbyte (1);
			// In every block below, tag 100 marks the starting value, and tags 101 and 102 mark
			// the first and second assignment.
			Debug.Log ("[Start] 100 SOSbyte Value = " + sosbyte.Value);
			// 127 and -128 are the two ends of the sbyte range, so both limits go through the
			// setter and the getter.
			sosbyte.Value = 127;
			Debug.Log ("[Start] 101 SOSbyte Value = " + sosbyte.Value);
			sosbyte.Value = -128;
			Debug.Log ("[Start] 102 SOSbyte Value = " + sosbyte.Value);

			// SOShort
			SOShort sosrt = new SOShort (1);
			Debug.Log ("[Start] 100 SOShort Value = " + sosrt.Value);
			sosrt.Value = short.MaxValue;
			Debug.Log ("[Start] 101 SOShort Value = " + sosrt.Value);
			sosrt.Value = short.MinValue;
			Debug.Log ("[Start] 102 SOShort Value = " + sosrt.Value);

			// SOInt
			SOInt sonte = new SOInt (1);
			Debug.Log ("[Start] 100 SOInt Value = " + sonte.Value);
			sonte.Value = int.MaxValue;
			Debug.Log ("[Start] 101 SOInt Value = " + sonte.Value);
			sonte.Value = int.MinValue;
			Debug.Log ("[Start] 102 SOInt Value = " + sonte.Value);

			// SOLong
			SOLong solog = new SOLong (1);
			Debug.Log ("[Start] 100 SOLong Value = " + solog.Value);
			solog.Value = long.MaxValue;
			Debug.Log ("[Start] 101 SOLong Value = " + solog.Value);
			solog.Value = long.MinValue;
			Debug.Log ("[Start] 102 SOLong Value = " + solog.Value);

			// SOString
			SOString sostr = new SOString ("おはようございます。こんにちは。こんばんは。");
			Debug.Log ("[Start] 100 SOString Value = " + sostr.Value);
			sostr.Value = "初めましてよろしくお願いいたします。";
			Debug.Log ("[Start] 101 SOString Value = " + sostr.Value);
			sostr.Value = "お久しぶりです。ご機嫌いかがでしょうか？";
			Debug.Log ("[Start] 102 SOString Value = " + sostr.Value);

			// DOSbyte
			DOSbyte dosbyte0 = new DOSbyte (1);
			// Each DO line reads Value twice in the same message, so two reads of unchanged state
			// can be compared side by side.
			Debug.Log ("[Start] 100 DOSbyte Value = " + dosbyte0.Value + ", Value = " + dosbyte0.Value);
			dosbyte0.Value = 127;
			Debug.Log ("[Start] 101 DOSbyte Value = " + dosbyte0.Value + ", Value = " + dosbyte0.Value);
			dosbyte0.Value = -128;
			Debug.Log ("[Start] 102 DOSbyte Value = " + dosbyte0.Value + ", Value = " + dosbyte0.Value);

			// DOShort
			DOShort dosrt = new DOShort (1);
			Debug.Log ("[Start] 100 DOShort Value = " + dosrt.Value + ", Value = " + dosrt.Value);
			dosrt.Value = short.MaxValue;
			Debug.Log ("[Start] 101 DOShort Value = " + dosrt.Value + ", Value = " + dosrt.Value);
			dosrt.Value = short.MinValue;
			Debug.Log ("[Start] 102 DOShort Value = " + dosrt.Value + ", Value = " + dosrt.Value);

			// DOInt
			DOInt donte = new DOInt (1);
			Debug.Log ("[Start] 100 DOInt Value = " + donte.Value + ", Value = " + donte.Value);
			donte.Value = int.MaxValue;
			Debug.Log ("[Start] 101 DOInt Value = " + donte.Value + ", Value = " + donte.Value);
			donte.Value = int.MinValue;
			Debug.Log ("[Start] 102 DOInt Value = " + donte.Value + ", Value = " + donte.Value);

			// DOLong
			DOLong dolog = new DOLong (1);
			Debug.Log ("[Start] 100 DOLong Value = " + dolog.Value + ", Value = " + dolog.Value);
			dolog.Value = long.MaxValue;
			Debug.Log ("[Start] 101 DOLong Value = " + dolog.Value + ", Value = " + dolog.Value);
			dolog.Value = long.MinValue;
			Debug.Log ("[Start] 102 DOLong Value = " + dolog.Value + ", Value = " + dolog.Value);

			// DOString
			DOString dostr = new DOString ("おはようございます。こんにちは。こんばんは。");
			Debug.Log ("[Start] 100 DOString Value = " + dostr.Value + ", Value = " + dostr.Value);
			dostr.Value = "初めましてよろしくお願いいたします。";
			Debug.Log ("[Start] 101 DOString Value = " + dostr.Value + ", Value = " + dostr.Value);
			dostr.Value = "お久しぶりです。ご機嫌いかがでしょうか？";
			Debug.Log ("[Start] 102 DOString Value = " + dostr.Value + ", Value = " + dostr.Value);
		}
	}
}
