/*
 * Builds random digit codes and arithmetic puzzles whose answer is the code, returned as answer,
 * question text, then one hint per variable.
 */
using UnityEngine;
public class GeneraterMath {
	public static string MakeRandomCode(IRandomizer random, int digits, string decimalchars = "0123456789",bool zeroAccept = false) {
		string str = string.Empty;
		for (int i = 0; i < digits; i++) {
			// Index 0 of decimalchars is skipped for the first character unless zeroAccept is set,
			// so the default digits yield no leading zero.
			str += decimalchars[random.Range ((i==0 && !zeroAccept)?1:0, decimalchars.Length)];
		}
		return str;
	}
	public static string[] MakeMath (IRandomizer random,int digits,float level,System.Func<string> variable) {
		string a = MakeRandomCode (random, digits);
		double b = random.Range(0d,level);
		// b picks the puzzle kind: up to 0.5 the code is shown as is, below 0.75 an addition,
		// below 0.9 a subtraction, else a three-term sum.
		if (b > 0.5) {
			int aNum = int.Parse (a);
			if (b < 0.75) {
				string v = variable();
				int amari = random.Range(0,aNum);
				int mimi = aNum - amari;
				string q = amari.ToString() + "+"+ v + "=" + string.Empty.PadLeft(digits,'?');
				string hint = v + "=" + mimi.ToString();
				return new string[]{a,q,hint};
			}
			if (b < 0.9) {
				string v = variable();
				int amari = random.Range(0,(int)System.Math.Pow(10,digits) - 1 - aNum);
				int mimi = aNum + amari;
				string q = mimi.ToString() + "-"+ v + "=" + string.Empty.PadLeft(digits,'?');
				string hint = v + "=" + amari.ToString();
				return new string[]{a,q,hint};
			}
			string v1 = variable();
			string v2 = variable();
			int amari1 = random.Range(0,aNum/2);
			int amari2 = random.Range(0,aNum/2);
			int mimi3 = aNum - amari1 - amari2;
			string q3 = v1 + "+"+ v2 + "+" + mimi3.ToString() + "=" + string.Empty.PadLeft(digits,'?');
			string hint1 = v1 + "=" + amari1.ToString();
			string hint2 = v2 + "=" + amari2.ToString();
			return new string[]{a,q3,hint1,hint2};
		} else { 
			return new string[]{a,a};
		}
	}
}
