/*
 * Converts non-negative integers between bases by going through an int. ConvertFromBase reads
 * digits from the shared chars table into a base-10 value, ConvertToBase writes one back out with
 * the same table, and ConvertFromBaseToBase chains the two. Both directions handle digits least
 * significant first, so Reverse flips the string at each end.
 */
using System;
using System.Text;
using System.Globalization;

namespace WelmeRen.Common.Utility
{
    internal static class BaseConvert
    {
        //Characters available (sorted by ascii value) for use on the Y axis
        //- separator for floating point place values
        //$ EOL
        private const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz-$";

        static void Main(string[] args)
        {
            int num = 123;
            int toBase = 5;

            string otherBase = ConvertToBase(num, toBase);
            int myInt = ConvertFromBase(otherBase, toBase);
            // "212210" in base 3 is 642, which prints in base 7 as "1605".
            string myString = ConvertFromBaseToBase("212210", 3, 7);

            Console.WriteLine(otherBase);
            Console.WriteLine(myInt); //123
            Console.WriteLine(myString);
            Console.ReadLine();
        }

        static string ConvertToBase(int b10, int targetBase)
        {
            if (targetBase < 2)
                throw new ArgumentException("Target base must be greater than 2.", "targetBase");

            if (targetBase > 64)
                throw new ArgumentException("Target base must be 64 or less.", "targetBase");

            if (targetBase == 10)
                return b10.ToString(CultureInfo.InvariantCulture);

            StringBuilder sb = new StringBuilder();

            // Repeated division collects remainders lowest digit first. For 123 in base 5 it
            // appends '3' (quotient 24), then '4' (quotient 4), then the final quotient '4',
            // giving "344", which is reversed to "443".
            while (b10 >= targetBase)
            {
                int remainder = b10 % targetBase;
                sb.Append(chars[remainder]);
                b10 = b10 / targetBase;
            }
            sb.Append(chars[b10]);

            return Reverse(sb.ToString());
        }

        static int ConvertFromBase(string bx, int fromBase)
        {
            if (fromBase < 2)
                throw new ArgumentException("Base must be greater than 2.", "fromBase");

            if (fromBase > 36)
                throw new ArgumentException("Base must be less than 36.", "fromBase");

            if (fromBase == 10)
                return int.Parse(bx, CultureInfo.InvariantCulture);

            // After reversing, index i is the place-value exponent, so "443" in base 5 sums 3*1 +
            // 4*5 + 4*25 = 123.
            bx = Reverse(bx);

            int b10 = 0;

            for (int i = 0; i < bx.Length; i++)
            {
                int charPos = chars.IndexOf(bx[i]);
                b10 += (int)Math.Pow(fromBase, i) * charPos;
            }

            return b10;
        }

        public static string ConvertFromBaseToBase(string bx, int fromBase, int toBase)
        {
            return ConvertToBase(ConvertFromBase(bx, fromBase), toBase);
        }

        public static string Reverse(string s)
        {
            char[] charArray = new char[s.Length];
            int len = s.Length - 1;

            for (int i = 0; i <= len; i++)
                charArray[i] = s[len - i];

            return new string(charArray);
        }
    }
}
